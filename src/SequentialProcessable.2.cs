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
    /// Runs children one after another; each child covers an equal share of the overall 0–1
    /// progress.
    /// </summary>
    public sealed class SequentialProcessable : IProcessable
    {
        private readonly IReadOnlyList<IProcessable> _processables;

        public IProgress Progress { get; } = new Progress.Progress();

        public SequentialProcessable(IEnumerable<IProcessable> processables)
        {
            _processables = Materialize(processables, nameof(processables));
        }

        /// <summary>
        /// Flattens each process's processables in order; a null process is rejected before
        /// flattening.
        /// </summary>
        public SequentialProcessable(IEnumerable<IProcess> processes)
        {
            if (processes == null)
            {
                throw new ArgumentNullException(nameof(processes));
            }

            List<IProcess> materialized = processes.ToList();
            if (materialized.Any(item => item == null))
            {
                throw new ArgumentException(
                    "The process collection cannot contain null entries.",
                    nameof(processes));
            }

            _processables = Materialize(
                materialized.SelectMany(item => item.GetProcessables()),
                nameof(processes));
        }

        public async UniTask ProcessAsync(CancellationToken cancellationToken = default)
        {
            Progress.Value = 0f;

            if (_processables.Count == 0)
            {
                // An empty list still honours cancellation and then reports completion.
                cancellationToken.ThrowIfCancellationRequested();
                Progress.Value = 1f;
                return;
            }

            for (int currentIndex = 0; currentIndex < _processables.Count; currentIndex++)
            {
                int capturedIndex = currentIndex;
                void Handler(float value)
                {
                    // Example with four children: the third child (index 2) at 0.5 gives (2 + 0.5)
                    // / 4 = 0.625.
                    Progress.Value = (capturedIndex + value) / _processables.Count;
                }

                IProcessable processable = _processables[currentIndex];
                processable.Progress.OnValueChanged += Handler;
                try
                {
                    await processable.ProcessAsync(cancellationToken);
                }
                finally
                {
                    // Unsubscribes before moving on, so a finished or failed child can no longer
                    // change this progress.
                    processable.Progress.OnValueChanged -= Handler;
                }

                // Stops between children once cancellation is requested, even if the child ignored
                // the token.
                cancellationToken.ThrowIfCancellationRequested();
                // Sets the exact step boundary in case the child never reported 1.
                Progress.Value = (currentIndex + 1f) / _processables.Count;
            }
        }

        /// <summary>
        /// Copies the input into a list and rejects null collections and null entries; shared by
        /// both composite types.
        /// </summary>
        internal static IReadOnlyList<IProcessable> Materialize(
            IEnumerable<IProcessable> processables,
            string parameterName)
        {
            if (processables == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            List<IProcessable> materialized = processables.ToList();
            if (materialized.Any(item => item == null))
            {
                throw new ArgumentException(
                    "The processable collection cannot contain null entries.",
                    parameterName);
            }

            return materialized;
        }
    }
}
