// Stand-in for UnityEngine.SceneManagement.Scene: a handle to a loaded (empty, named) scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int _handle;

        internal Scene(int handle) { _handle = handle; }

        public int handle { get { return _handle; } }

        public string name { get { return SceneManager.Info(this)?.Name; } }

        public string path { get { return SceneManager.Info(this)?.Path; } }

        public int buildIndex { get { var info = SceneManager.Info(this); return info != null ? info.BuildIndex : -1; } }

        public bool isLoaded { get { var info = SceneManager.Info(this); return info != null && info.Loaded; } }

        public int rootCount { get { return GetRootGameObjects().Length; } }

        public bool IsValid() { return SceneManager.Info(this) != null; }

        public GameObject[] GetRootGameObjects()
        {
            // An unloaded or invalid scene gives its matching roots or none here; Unity throws for
            // a scene that is not loaded.
            var roots = new List<GameObject>();
            foreach (var go in EngineLoop.AllGameObjects())
                if (!go._destroyed && go.transform.parent == null && go._scene._handle == _handle) roots.Add(go);
            return roots.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene a, Scene b) { return a._handle == b._handle; }

        public static bool operator !=(Scene a, Scene b) { return a._handle != b._handle; }

        public override bool Equals(object other) { return other is Scene s && s._handle == _handle; }

        public override int GetHashCode() { return _handle; }

        public override string ToString() { return name; }
    }
}
