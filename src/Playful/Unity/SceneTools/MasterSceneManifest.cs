/*
 * Loads a master scene's sub-scenes additively at runtime, from two name lists. Awake records the
 * component as the static CurrentManifest, and OnDestroy clears it only if it is still this
 * instance. Init runs from Awake only when SuppressAutomaticLoading is false. Because that flag
 * starts true, Init is normally called from elsewhere.
 */
using Playful.Unity.Debug;

namespace Playful.Unity.SceneTools
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class MasterSceneManifest : MonoBehaviour
    {
        static MasterSceneManifest _currentManifest;
        public static MasterSceneManifest CurrentManifest => _currentManifest;

        [Tooltip("Name of the Master scene.  No file extension needed.")]
        public string MasterSceneName;

        [Tooltip("Names of all the sub scenes that are used during Lightmap baking.  No file extension needed.")]
        public List<string> LightmapCriticalSubSceneNames = new List<string>();

        [Tooltip("Names of all the rest of the non-Lightmap sub scenes that make up a final scene.  No file extension needed.")]
        public List<string> AuxSubSceneNames = new List<string>();

        public Scene MasterScene { get; private set; }

        public int NumSubScenesLoaded = 0;
        public static bool SuppressAutomaticLoading = true;

        bool _isLoading = false;

        void Awake()
        {
            _currentManifest = this;

            if (!SuppressAutomaticLoading)
            {
                Init();
            }
        }

        void OnDestroy()
        {
            if (_currentManifest == this)
            {
                _currentManifest = null;
            }
        }

        public void Init()
        {
            // In edit mode nothing is loaded or counted.
            if (!Application.isPlaying)
                return;

            NumSubScenesLoaded = 0;
            MasterScene = SceneManager.GetSceneByName(MasterSceneName);

            _isLoading = true;
            // Lightmap-critical scenes are requested before auxiliary ones.
            LoadSubScenesRuntime(LightmapCriticalSubSceneNames);
            LoadSubScenesRuntime(AuxSubSceneNames);
        }

        protected virtual void LoadSubScenesRuntime(List<string> sceneNameList)
        {
            for (int i = 0; i < sceneNameList.Count; i++)
            {
                if (!string.IsNullOrEmpty(sceneNameList[i]))
                {
                    var scene = SceneManager.GetSceneByName(sceneNameList[i]);
                    if (!scene.IsValid())
                    {
                        // An additive LoadScene finishes in a later frame, so the scene is only
                        // requested here and is not yet ready.
                        SceneManager.LoadScene(sceneNameList[i], LoadSceneMode.Additive);
                    }

                    // Counts scenes that were already loaded and scenes just requested alike, so
                    // it does not measure completed loading.
                    NumSubScenesLoaded++;
                    continue;
                }

                // Reached only for a null or empty name, which is skipped.
                DebugPlayful.LogError("MasterSceneManifest failed to load scene: " + sceneNameList[i] + " at index: " + i);
            }
        }
    }
}
