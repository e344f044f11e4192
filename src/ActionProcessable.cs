using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Abstractions;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime
{
    /// <summary>
    /// Processable wrapper for synchronous work.
    /// </summary>
    public sealed class ActionProcessable : IProcessable
    {
        private readonly Action<CancellationToken> _action;

        /// <summary>
        /// Gets processable progress.
        /// </summary>
        public IProgress Progress { get; } = new Mosaic.Processing.Runtime.Progress.Progress();

        /// <summary>
        /// Creates a cancellation-agnostic synchronous processable.
        /// </summary>
        /// <param name="action">Synchronous work to execute.</param>
        public ActionProcessable(Action action)
            : this(action == null ? null : _ => action())
        {
        }

        /// <summary>
        /// Creates a cancellable synchronous processable.
        /// </summary>
        /// <param name="action">Synchronous work to execute.</param>
        public ActionProcessable(Action<CancellationToken> action)
        {
            // The Action overload passes null through so that both overloads share this
            // single null check.
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        /// <summary>
        /// Executes the synchronous work.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Completed UniTask.</returns>
        public UniTask ProcessAsync(CancellationToken cancellationToken = default)
        {
            // Progress is reset first so a rerun starts from zero even after an earlier run
            // reached 1.
            Progress.Value = 0f;

            // Checking before the action means a token that is already cancelled skips the work
            // entirely.
            cancellationToken.ThrowIfCancellationRequested();
            _action(cancellationToken);
            // The work is synchronous, so a cancellation raised during it is only observed here,
            // after it has finished.
            cancellationToken.ThrowIfCancellationRequested();

            Progress.Value = 1f;
            return UniTask.CompletedTask;
        }
    }
}
