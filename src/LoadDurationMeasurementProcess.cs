using System;
using System.Diagnostics;
using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Abstractions;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime
{
    /// <summary>
    /// Processable decorator that measures elapsed loading time.
    /// </summary>
    public sealed class LoadDurationMeasurementProcess : IProcessable
    {
        private readonly IProcessable _inner;

        /// <summary>
        /// Gets the measured elapsed loading time.
        /// </summary>
        public TimeSpan Elapsed { get; private set; }

        /// <summary>
        /// Gets processable progress.
        /// </summary>
        public IProgress Progress { get; } = new Mosaic.Processing.Runtime.Progress.Progress();

        /// <summary>
        /// Creates a timing decorator.
        /// </summary>
        /// <param name="inner">Processable to measure.</param>
        public LoadDurationMeasurementProcess(IProcessable inner)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        /// <summary>
        /// Executes the wrapped processable while measuring elapsed time.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>UniTask for completion.</returns>
        public async UniTask ProcessAsync(CancellationToken cancellationToken = default)
        {
            // The timer starts before subscribing, so Elapsed covers the whole run, including
            // failure or cancellation.
            var stopwatch = Stopwatch.StartNew();
            Progress.Value = 0f;
            _inner.Progress.OnValueChanged += OnInnerProgressChanged;

            try
            {
                await _inner.ProcessAsync(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                Progress.Value = 1f;
            }
            finally
            {
                stopwatch.Stop();
                // Elapsed is set even when the inner processable throws; it holds the time until
                // the failure.
                Elapsed = stopwatch.Elapsed;
                // Unsubscribing in finally stops the inner tracker, which lives on, from driving
                // this one after the run.
                _inner.Progress.OnValueChanged -= OnInnerProgressChanged;
            }
        }

        private void OnInnerProgressChanged(float value)
        {
            // Inner progress is mirrored one to one; this wrapper adds no weighting.
            Progress.Value = value;
        }
    }
}
