// Stand-in for UnityEngine.AssetBundleCreateRequest: an asset bundle open that is done at once.
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
            Complete();
        }

        public AssetBundle assetBundle { get; private set; }
    }
}
