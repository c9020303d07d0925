// Stand-in for UnityEngine.SceneManagement.SceneManager: loading a scene of the build settings makes an empty scene of that name.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal class SceneInfo
        {
            public int Handle;
            public string Name;
            public string Path;
            public int BuildIndex;
            public bool Loaded;
        }

        static readonly List<SceneInfo> _scenes = new List<SceneInfo>();
        static int _nextHandle = 1;
        static SceneInfo _active;
        static SceneInfo _dontDestroyOnLoad;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// Until a call creates the active scene this gives 0; Unity always reports at least one
        /// loaded scene.
        /// </summary>
        public static int sceneCount { get { return _scenes.Count; } }

        public static int sceneCountInBuildSettings { get { return SceneUtility.BuildScenes.Count; } }

        internal static Scene DontDestroyOnLoadScene
        {
            get
            {
                if (_dontDestroyOnLoad == null) _dontDestroyOnLoad = new SceneInfo { Handle = _nextHandle++, Name = "DontDestroyOnLoad", Path = "", BuildIndex = -1, Loaded = true };
                return new Scene(_dontDestroyOnLoad.Handle);
            }
        }

        internal static SceneInfo Info(Scene scene)
        {
            if (_dontDestroyOnLoad != null && scene._handle == _dontDestroyOnLoad.Handle) return _dontDestroyOnLoad;
            foreach (var s in _scenes) if (s.Handle == scene._handle) return s;
            return null;
        }

        static SceneInfo EnsureActive()
        {
            if (_active == null)
            {
                string path = SceneUtility.GetScenePathByBuildIndex(0);
                _active = NewScene(path.Length > 0 ? path : "Untitled", true);
            }
            return _active;
        }

        static SceneInfo NewScene(string nameOrPath, bool loaded)
        {
            int index = SceneUtility.GetBuildIndexByScenePath(nameOrPath);
            string path = index >= 0 ? SceneUtility.GetScenePathByBuildIndex(index) : nameOrPath;
            var info = new SceneInfo
            {
                Handle = _nextHandle++,
                Name = System.IO.Path.GetFileNameWithoutExtension(nameOrPath),
                Path = path,
                BuildIndex = index,
                Loaded = loaded
            };
            _scenes.Add(info);
            return info;
        }

        public static Scene GetActiveScene() { return new Scene(EnsureActive().Handle); }

        public static bool SetActiveScene(Scene scene)
        {
            var info = Info(scene);
            if (info == null || !info.Loaded || info == _dontDestroyOnLoad) return false;
            Scene previous = GetActiveScene();
            _active = info;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) { EnsureActive(); return new Scene(_scenes[index].Handle); }

        public static Scene GetSceneByName(string name)
        {
            EnsureActive();
            foreach (var s in _scenes)
                if (string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(s.Path, name, StringComparison.OrdinalIgnoreCase))
                    return new Scene(s.Handle);
            return default(Scene);
        }

        public static Scene GetSceneByPath(string scenePath) { return GetSceneByName(scenePath); }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            EnsureActive();
            foreach (var s in _scenes) if (s.BuildIndex == buildIndex) return new Scene(s.Handle);
            return default(Scene);
        }

        static string NameOf(int buildIndex)
        {
            string path = SceneUtility.GetScenePathByBuildIndex(buildIndex);
            if (path.Length == 0) throw new ArgumentException("Scene with build index " + buildIndex + " couldn't be loaded because it is not in the build settings.");
            return path;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }

        // As in Unity, a synchronous load completes on the next frame.
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            EnsureActive();
            if (SceneUtility.GetBuildIndexByScenePath(sceneName) < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            int framesLeft = 1;
            Action step = null;
            step = () =>
            {
                op.progress = 0.9f;
                if (framesLeft-- > 0 || !op.allowSceneActivation) return;
                EngineLoop.RemoveFrameAction(step);
                FinishLoad(sceneName, mode);
                op.Complete();
            };
            EngineLoop.AddFrameAction(step);
            return op;
        }

        static void FinishLoad(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in _scenes.ToArray()) Unload(s);
            }
            var info = NewScene(sceneName, true);
            var scene = new Scene(info.Handle);
            if (mode == LoadSceneMode.Single)
            {
                Scene previous = _active != null ? new Scene(_active.Handle) : default(Scene);
                _active = info;
                Time.MarkLevelLoaded();
                activeSceneChanged?.Invoke(previous, scene);
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        static void Unload(SceneInfo info)
        {
            var scene = new Scene(info.Handle);
            foreach (var root in scene.GetRootGameObjects()) root.DestroyNow();
            info.Loaded = false;
            _scenes.Remove(info);
            if (_active == info) _active = null;
            sceneUnloaded?.Invoke(scene);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var info = Info(scene);
            if (info == null || info == _dontDestroyOnLoad || _scenes.Count <= 1) return null;
            var op = new AsyncOperation();
            Action step = null;
            step = () =>
            {
                EngineLoop.RemoveFrameAction(step);
                Unload(info);
                if (_active == null && _scenes.Count > 0) _active = _scenes[0];
                op.Complete();
            };
            EngineLoop.AddFrameAction(step);
            return op;
        }

        public static Scene CreateScene(string sceneName)
        {
            EnsureActive();
            // A name already in use just makes a second scene here; Unity throws ArgumentException
            // for a duplicate name.
            return new Scene(NewScene(sceneName, true).Handle);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // A child object is quietly left where it is; Unity reports an error for an object
            // that is not a root.
            if (go.transform.parent == null) go.MoveToScene(scene);
        }

        internal static void RemoveEmptyUnloadedScenes() { }

        internal static void ResetScenes()
        {
            _scenes.Clear();
            _active = null;
            _dontDestroyOnLoad = null;
        }
    }
}
