/*
 * Runs a list of processables one after another and folds each item's own progress into an equal
 * share of one aggregate Progress, raising OnStart, OnComplete and OnError around the run. The
 * input is copied once and null entries are rejected before any event fires. Each item gets a
 * local handler on its Progress only while that item runs. If an OperationCanceledException
 * surfaces while this token is cancelled, it is rethrown without OnError. Any other exception
 * raises OnError and is then rethrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Abstractions;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime
{
    /// <summary>
    /// Executes processables in insertion order and weights each item equally.
    /// </summary>
    public sealed class DefaultProcessor : IProcessor
    {
        /// <summary>
        /// Raised immediately before sequential processing begins.
        /// </summary>
        public event System.Action OnStart;

        /// <summary>
        /// Raised after every processable completes successfully.
        /// </summary>
        public event System.Action OnComplete;

        /// <summary>
        /// Raised when sequential processing fails.
        /// </summary>
        public event System.Action<System.Exception> OnError;

        /// <summary>
        /// Gets aggregate processing progress.
        /// </summary>
        public IProgress Progress { get; } = new Mosaic.Processing.Runtime.Progress.Progress();

        /// <summary>
        /// Processes processables sequentially without skipping or reordering them.
        /// </summary>
        /// <param name="processables">Processables to execute.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>UniTask for completion.</returns>
        public async UniTask ProcessAsync(
            IEnumerable<IProcessable> processables,
            CancellationToken cancellationToken = default
        )
        {
            if (processables == null)
            {
                throw new System.ArgumentNullException(nameof(processables));
            }

            // Copying once means a lazy sequence is enumerated only a single time, and Count stays
            // fixed for the weighting below.
            var items = processables.ToList();
            if (items.Any(item => item == null))
            {
                throw new System.ArgumentException(
                    "The processable collection cannot contain null entries.",
                    nameof(processables)
                );
            }

            Progress.Value = 0f;
            cancellationToken.ThrowIfCancellationRequested();
            // OnStart fires after the cancellation check, so a token that is already cancelled
            // throws without raising OnStart.
            OnStart?.Invoke();

            // An empty list still raises both OnStart and OnComplete, and progress goes straight
            // to 1.
            if (items.Count == 0)
            {
                Progress.Value = 1f;
                OnComplete?.Invoke();
                return;
            }

            try
            {
                for (var currentIndex = 0; currentIndex < items.Count; currentIndex++)
                {
                    var processable = items[currentIndex];
                    // Maps the item's 0..1 value into its slice. With 4 items, the second item
                    // (index 1) at 0.5 gives (1 + 0.5) / 4 = 0.375.
                    void OnItemProgress(float value)
                    {
                        Progress.Value = (currentIndex + value) / items.Count;
                    }

                    processable.Progress.OnValueChanged += OnItemProgress;

                    try
                    {
                        await processable.ProcessAsync(cancellationToken);
                    }
                    finally
                    {
                        // Detaching in finally stops a failed or cancelled item from writing into
                        // this aggregate. It also drops the handler before currentIndex advances,
                        // since the handler reads that shared loop variable.
                        processable.Progress.OnValueChanged -= OnItemProgress;
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    // Closes the item's slice even if the item never reported 1. This tracker
                    // ignores an equal assignment, so an item that did report 1 causes no second
                    // event.
                    Progress.Value = (currentIndex + 1f) / items.Count;
                }

                OnComplete?.Invoke();
            }
            catch (System.OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // An OperationCanceledException thrown while this token is not cancelled, for
                // example one from an item's own token, falls through to the general handler and
                // is reported through OnError.
                throw;
            }
            catch (System.Exception exception)
            {
                OnError?.Invoke(exception);
                throw;
            }
        }
    }
}
