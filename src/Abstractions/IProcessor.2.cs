using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime.Abstractions
{
    /// <summary>
    /// Runs a set of processables, reporting progress and raising start, completion and error
    /// events.
    /// </summary>
    public interface IProcessor
    {
        IProgress Progress { get; }
        event Action OnStart;
        event Action OnComplete;
        event Action<Exception> OnError;

        UniTask ProcessAsync(
            IEnumerable<IProcessable> processables,
            CancellationToken cancellationToken = default);
    }
}
