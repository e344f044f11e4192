using System.Threading;
using Cysharp.Threading.Tasks;

namespace Mosaic.Processing.Runtime.Abstractions
{
    /// <summary>
    /// A unit of work exposing its progress so composites can aggregate it while it runs.
    /// </summary>
    public interface IProcessable
    {
        Progress.IProgress Progress { get; }
        UniTask ProcessAsync(CancellationToken cancellationToken = default);
    }
}
