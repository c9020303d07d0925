// Stand-in for UnityEngine.AssetBundleRequest: loading a bundle's assets, done at once.
namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] assets)
        {
            allAssets = assets;
            Complete();
        }

        public Object[] allAssets { get; private set; }

        public Object asset { get { return allAssets.Length > 0 ? allAssets[0] : null; } }
    }
}
