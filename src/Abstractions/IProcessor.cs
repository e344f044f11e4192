using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime.Abstractions
{
    /// <summary>
    /// Executes an ordered collection of processables.
    /// </summary>
    public interface IProcessor
    {
        /// <summary>
        /// Raised immediately before sequential processing begins.
        /// </summary>
        event System.Action OnStart;

        /// <summary>
        /// Raised after every processable completes successfully.
        /// </summary>
        event System.Action OnComplete;

        /// <summary>
        /// Raised when sequential processing fails.
        /// </summary>
        event System.Action<System.Exception> OnError;

        /// <summary>
        /// Gets aggregate progress for the current or most recent sequential execution.
        /// </summary>
        IProgress Progress { get; }

        /// <summary>
        /// Processes the supplied collection in order.
        /// </summary>
        /// <param name="processables">Ordered processables to execute.</param>
        /// <param name="cancellationToken">Cancellation signal for sequential execution.</param>
        /// <returns>UniTask for completion.</returns>
        UniTask ProcessAsync(IEnumerable<IProcessable> processables, CancellationToken cancellationToken = default);
    }
}
