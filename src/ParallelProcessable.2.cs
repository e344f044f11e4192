using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Abstractions;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime
{
    /// <summary>
    /// Runs every child at once and reports the mean of their clamped progress values as its own
    /// progress.
    /// </summary>
    public sealed class ParallelProcessable : IProcessable
    {
        private readonly IReadOnlyList<IProcessable> _processables;

        public IProgress Progress { get; } = new Progress.Progress();

        public ParallelProcessable(IEnumerable<IProcessable> processables)
        {
            // Copies the input once so later changes to the caller's sequence do not affect the
            // run; null entries are rejected here.
            _processables = SequentialProcessable.Materialize(processables, nameof(processables));
        }

        public ParallelProcessable(IEnumerable<IProcess> processes)
        {
            if (processes == null)
            {
                throw new ArgumentNullException(nameof(processes));
            }

            // Materialized first so the null check and the flattening below enumerate the caller's
            // sequence only once.
            List<IProcess> materialized = processes.ToList();
            if (materialized.Any(item => item == null))
            {
                throw new ArgumentException(
                    "The process collection cannot contain null entries.",
                    nameof(processes));
            }

            _processables = SequentialProcessable.Materialize(
                materialized.SelectMany(item => item.GetProcessables()),
                nameof(processes));
        }

        public async UniTask ProcessAsync(CancellationToken cancellationToken = default)
        {
            Progress.Value = 0f;

            // With no children the run still honours cancellation, then reports full progress.
            if (_processables.Count == 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                Progress.Value = 1f;
                return;
            }

            float[] values = new float[_processables.Count];
            List<(IProgress Progress, Action<float> Handler)> subscriptions =
                new List<(IProgress Progress, Action<float> Handler)>(_processables.Count);

            for (int capturedIndex = 0; capturedIndex < _processables.Count; capturedIndex++)
            {
                // Per-iteration copy so each handler writes to its own slot of the values array.
                int index = capturedIndex;
                IProgress childProgress = _processables[index].Progress;

                void Handler(float value)
                {
                    // Example with three children at 1, 0.5 and 0: overall progress is 1.5 / 3 =
                    // 0.5.
                    values[index] = Math.Max(0f, Math.Min(1f, value));
                    Progress.Value = values.Sum() / values.Length;
                }

                // Seeds the slot with the child's current value before subscribing, so progress a
                // child already had is counted.
                Handler(childProgress.Value);
                childProgress.OnValueChanged += Handler;
                subscriptions.Add((childProgress, Handler));
            }

            try
            {
                await UniTask.WhenAll(_processables.Select(item => item.ProcessAsync(cancellationToken)));
                // Full progress is only reported when the token was not cancelled after all
                // children returned.
                cancellationToken.ThrowIfCancellationRequested();
                Progress.Value = 1f;
            }
            finally
            {
                // Unsubscribes even on failure or cancellation, so children do not keep updating
                // this instance afterwards.
                foreach ((IProgress childProgress, Action<float> handler) in subscriptions)
                {
                    childProgress.OnValueChanged -= handler;
                }
            }
        }
    }
}
