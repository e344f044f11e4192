// Stand-in for the asset-reference package's interface (served nowhere); callers hand references in
// through their IAssetReferenceProvider.
using System.Threading.Tasks;

namespace Mosaic.Assets.Runtime.Abstractions
{
    public interface IAssetReference
    {
        Task LoadAsync();
    }
}
