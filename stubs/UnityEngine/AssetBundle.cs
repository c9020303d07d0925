// Stand-in for UnityEngine.AssetBundle: a bundle file opens, but the stand-in engine reads no assets or scenes out of it.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private AssetBundle(string path)
        {
            name = System.IO.Path.GetFileName(path);
        }

        /// <summary>Null when the file does not exist, as Unity answers for a bundle it cannot open.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            return System.IO.File.Exists(path) ? new AssetBundle(path) : null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(LoadFromFile(path));
        }

        public string[] GetAllAssetNames() { return new string[0]; }

        public string[] GetAllScenePaths() { return new string[0]; }

        public T LoadAsset<T>(string name) where T : Object { return null; }

        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest(new Object[0]); }

        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
