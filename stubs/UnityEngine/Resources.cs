// Stand-in for UnityEngine.Resources: loads the assets kept under Data/Resources (see AssetFiles). Art that is
// not there (materials, textures) comes back as a blank placeholder.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = AssetFiles.Load(path);
            if (asset != null) return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
            // Unity returns null for a path with no asset; here a material or art type gets a
            // blank object named after the file.
            return Placeholder(path, systemTypeInstance);
        }

        static Object Placeholder(string path, Type type)
        {
            Object blank = null;
            if (type == typeof(Material)) blank = new Material(Shader.Find("Standard"));
            else if (IsArt(type)) blank = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            if (blank != null) blank.name = System.IO.Path.GetFileName(path);
            return blank;
        }

        // Textures, fonts, sprites, sounds, meshes and clips are art; the player's data is not.
        static bool IsArt(Type type)
        {
            if (type.IsAbstract) return false;
            if (typeof(Texture).IsAssignableFrom(type) || typeof(Motion).IsAssignableFrom(type)) return true;
            foreach (var name in new[] { "UnityEngine.Font", "UnityEngine.Sprite", "UnityEngine.AudioClip", "UnityEngine.Mesh", "TMPro.TMP_FontAsset", "TMPro.TMP_SpriteAsset" })
                if (type.FullName == name) return true;
            return false;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (var asset in LoadAll(path, typeof(T))) list.Add((T)asset);
            return list.ToArray();
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var list = new List<Object>();
            foreach (var assetPath in AssetFiles.AssetPathsIn(path))
            {
                var asset = AssetFiles.Load(assetPath);
                if (asset != null && systemTypeInstance.IsInstanceOfType(asset)) list.Add(asset);
            }
            return list.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in EngineLoop.FindObjects(typeof(T), true)) list.Add((T)o);
            foreach (var asset in AssetFiles.Loaded)
            {
                if (asset is T t) list.Add(t);
                if (asset is GameObject go)
                    foreach (var c in go.GetComponentsInChildren<T>(true)) list.Add(c);
            }
            return list.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            // Completes at once and frees nothing; Unity's operation finishes on a later frame.
            op.Complete();
            return op;
        }
    }
}
