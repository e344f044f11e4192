using System.Collections.Generic;
using Mosaic.Assets.Runtime.Abstractions;

namespace Mosaic.Processing.Runtime.Abstractions
{
    /// <summary>
    /// Higher-level provider for the asset references a processable group is responsible for loading.
    /// </summary>
    public interface IAssetReferenceProvider
    {
        /// <summary>
        /// Gets references that should exist once the provider itself has completed successfully.
        /// </summary>
        /// <returns>References produced by the provider.</returns>
        IReadOnlyList<IAssetReference> GetAssetReferences();
    }
}
