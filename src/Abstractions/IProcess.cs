using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime.Abstractions
{
    /// <summary>
    /// Working unit responsible for a specific startup concern.
    /// </summary>
    public partial interface IProcess
    {
        /// <summary>
        /// Gets progress reported by the unit.
        /// </summary>
        IProgress Progress { get; }

        /// <summary>
        /// Processes the unit.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token observed by the unit.</param>
        /// <returns>UniTask for completion.</returns>
        UniTask ProcessAsync(CancellationToken cancellationToken = default);
    }
}
