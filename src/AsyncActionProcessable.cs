using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Abstractions;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime
{
    /// <summary>
    /// Processable wrapper for non-progress asynchronous work.
    /// </summary>
    public sealed class AsyncActionProcessable : IProcessable
    {
        private readonly Func<CancellationToken, UniTask> _action;

        /// <summary>
        /// Gets processable progress.
        /// </summary>
        public IProgress Progress { get; } = new Mosaic.Processing.Runtime.Progress.Progress();

        /// <summary>
        /// Creates a cancellation-agnostic asynchronous processable.
        /// </summary>
        /// <param name="action">Asynchronous work to execute.</param>
        public AsyncActionProcessable(Func<UniTask> action)
            : this(action == null ? null : _ => action())
        {
        }

        /// <summary>
        /// Creates a cancellable asynchronous processable.
        /// </summary>
        /// <param name="action">Asynchronous work to execute.</param>
        public AsyncActionProcessable(Func<CancellationToken, UniTask> action)
        {
            // Both constructors arrive here, so a null delegate is rejected once, whichever
            // overload was used.
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        /// <summary>
        /// Executes the asynchronous work.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>UniTask for completion.</returns>
        public async UniTask ProcessAsync(CancellationToken cancellationToken = default)
        {
            // Reset so that a rerun reports from zero and the outer owner sees a fresh start.
            Progress.Value = 0f;

            cancellationToken.ThrowIfCancellationRequested();
            // The delegate gets the token and may stop early; the check after it turns a quiet
            // early return into a cancellation.
            await _action(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Only 0 and 1 are reported; the delegate has no way to publish intermediate progress.
            Progress.Value = 1f;
        }
    }
}
