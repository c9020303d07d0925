// Stand-in for the AssetBundle manager's Utility: where the player's asset bundles lie.
namespace UnityEngine.AssetBundles
{
    public static class Utility
    {
        public static string GetAssetBundlesPath()
        {
            return System.IO.Path.Combine(Application.streamingAssetsPath, "AssetBundles");
        }
    }
}
