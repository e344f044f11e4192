using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Mosaic.Assets.Runtime.Abstractions;
using Mosaic.Processing.Runtime.Abstractions;
using Mosaic.Processing.Runtime.Progress;

namespace Mosaic.Processing.Runtime
{
    /// <summary>
    /// Generic processable that loads references produced by an <see cref="IAssetReferenceProvider"/>.
    /// </summary>
    public sealed class AssetReferenceLoadProcessable : IProcessable
    {
        private readonly IAssetReferenceProvider _provider;

        /// <summary>
        /// Gets processable progress.
        /// </summary>
        public IProgress Progress { get; } = new Mosaic.Processing.Runtime.Progress.Progress();

        /// <summary>
        /// Creates a processable from a provider.
        /// </summary>
        /// <param name="provider">Provider for references to load.</param>
        public AssetReferenceLoadProcessable(IAssetReferenceProvider provider)
        {
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <summary>
        /// Concurrently loads provider references and reports completion after all finish.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>UniTask for completion.</returns>
        public async UniTask ProcessAsync(CancellationToken cancellationToken = default)
        {
            Progress.Value = 0f;

            cancellationToken.ThrowIfCancellationRequested();

            // The provider is queried on every run, so the list may differ between runs.
            var references = _provider.GetAssetReferences();
            // A null list is treated as a provider failure rather than as nothing to load.
            if (references == null)
            {
                throw new InvalidOperationException("The asset-reference provider returned null.");
            }

            // Null entries are rejected before any load starts, so a bad list never leaves a
            // partial set of loads running.
            if (references.Any(reference => reference == null))
            {
                throw new InvalidOperationException("The asset-reference provider returned a null reference.");
            }

            // All references are started together and awaited as one; the token is not passed to
            // LoadAsync, so cancellation is only checked after every load finishes.
            await UniTask.WhenAll(references.Select(reference => reference.LoadAsync().AsUniTask()));
            cancellationToken.ThrowIfCancellationRequested();

            // Progress jumps from 0 to 1 with no intermediate values, whatever the number of
            // references.
            Progress.Value = 1f;
        }
    }
}
