using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime.Abstractions
{
    /// <summary>
    /// Represents a unit of work.
    /// </summary>
    public interface IProcessable
    {
        /// <summary>
        /// Gets progress reported by the processable.
        /// </summary>
        IProgress Progress { get; }

        /// <summary>
        /// Processes the processable.
        /// </summary>
        /// <param name="cancellationToken">Cancellation signal for the current processable.</param>
        /// <returns>UniTask for completion.</returns>
        UniTask ProcessAsync(CancellationToken cancellationToken = default);
    }
}
