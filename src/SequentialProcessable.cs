/*
 * Runs a fixed list of processables one at a time as a single processable and scales each item's
 * progress into its equal slice of this Progress. Unlike DefaultProcessor it raises no events and
 * catches nothing. An exception from any item ends the run, propagates to the caller, and leaves
 * the later items unstarted.
 */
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
    /// Decorator that runs wrapped processables one at a time.
    /// </summary>
    public sealed partial class SequentialProcessable : IProcessable
    {
        private readonly IReadOnlyList<IProcessable> _items;

        /// <summary>
        /// Gets processable progress.
        /// </summary>
        public IProgress Progress { get; } = new Mosaic.Processing.Runtime.Progress.Progress();

        /// <summary>
        /// Creates a sequential group decorator.
        /// </summary>
        /// <param name="processables">Processables to run in order.</param>
        public SequentialProcessable(IEnumerable<IProcessable> processables)
        {
            if (processables == null)
            {
                throw new ArgumentNullException(nameof(processables));
            }

            _items = processables.ToList();
            if (_items.Any(item => item == null))
            {
                throw new ArgumentException(
                    "The processable collection cannot contain null entries.",
                    nameof(processables)
                );
            }
        }

        /// <summary>
        /// Processes wrapped processables sequentially.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>UniTask for completion.</returns>
        public async UniTask ProcessAsync(CancellationToken cancellationToken = default)
        {
            Progress.Value = 0f;
            cancellationToken.ThrowIfCancellationRequested();

            // An empty list completes at once with progress 1.
            if (_items.Count == 0)
            {
                Progress.Value = 1f;
                return;
            }

            for (var currentIndex = 0; currentIndex < _items.Count; currentIndex++)
            {
                var item = _items[currentIndex];
                void OnItemProgress(float value)
                {
                    // With 5 items, the third item (index 2) at 0.25 gives (2 + 0.25) / 5 = 0.45.
                    Progress.Value = (currentIndex + value) / _items.Count;
                }

                item.Progress.OnValueChanged += OnItemProgress;

                try
                {
                    await item.ProcessAsync(cancellationToken);
                }
                finally
                {
                    // Detaching in finally keeps a failed or cancelled item from driving this
                    // progress later. It also removes the handler before currentIndex moves on.
                    item.Progress.OnValueChanged -= OnItemProgress;
                }

                cancellationToken.ThrowIfCancellationRequested();
                // Closes the item's slice even if the item never reported 1. This tracker ignores
                // an equal assignment, so an item that did report 1 causes no duplicate event.
                Progress.Value = (currentIndex + 1f) / _items.Count;
            }
        }
    }
}
