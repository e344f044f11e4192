using System.Collections.Generic;
using Mosaic.Assets.Runtime.Abstractions;

namespace Mosaic.Processing.Runtime.Abstractions
{
    /// <summary>
    /// Supplies a read-only list of asset references to whoever asks for them.
    /// </summary>
    public interface IAssetReferenceProvider
    {
        IReadOnlyList<IAssetReference> GetAssetReferences();
    }
}
