/*
 * Runs a fixed list of processables at the same time and finishes once every one has finished. Its
 * progress is the mean of the items' clamped progress values. The list is copied and checked for
 * nulls in the constructor, so every ProcessAsync call uses the same items. One shared handler is
 * attached to each item for the length of a run and removed in a finally block, whether the run
 * succeeds, fails or is cancelled.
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
    /// Decorator that starts all wrapped processables concurrently.
    /// </summary>
    public sealed partial class ParallelProcessable : IProcessable
    {
        private readonly IReadOnlyList<IProcessable> _items;

        /// <summary>
        /// Gets processable progress.
        /// </summary>
        public IProgress Progress { get; } = new Mosaic.Processing.Runtime.Progress.Progress();

        /// <summary>
        /// Creates a parallel group decorator.
        /// </summary>
        /// <param name="processables">Processables to start together.</param>
        public ParallelProcessable(IEnumerable<IProcessable> processables)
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
        /// Starts every wrapped processable with the same cancellation token.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>UniTask for completion.</returns>
        public async UniTask ProcessAsync(CancellationToken cancellationToken = default)
        {
            Progress.Value = 0f;
            cancellationToken.ThrowIfCancellationRequested();

            // An empty list completes at once with progress 1, and no handlers are attached.
            if (_items.Count == 0)
            {
                Progress.Value = 1f;
                return;
            }

            void OnItemProgress(float _)
            {
                // Ignores the passed value and recomputes from all items on each change. For
                // example, three items at 1, 0.5 and 0 give (1 + 0.5 + 0) / 3 = 0.5.
                var completed = _items.Sum(item => Math.Clamp(item.Progress.Value, 0f, 1f));
                Progress.Value = completed / _items.Count;
            }

            foreach (var item in _items)
            {
                // Subscribing before any item starts means values reported as soon as an item
                // begins are not lost.
                item.Progress.OnValueChanged += OnItemProgress;
            }

            try
            {
                // Select is lazy, so the ProcessAsync calls start only when WhenAll enumerates the
                // sequence, all sharing this token.
                var tasks = _items.Select(item => item.ProcessAsync(cancellationToken));
                await UniTask.WhenAll(tasks);
            }
            finally
            {
                foreach (var item in _items)
                {
                    item.Progress.OnValueChanged -= OnItemProgress;
                }
            }

            // Progress reaches 1 only when all items completed and the token was not cancelled
            // meanwhile.
            cancellationToken.ThrowIfCancellationRequested();
            Progress.Value = 1f;
        }
    }
}
