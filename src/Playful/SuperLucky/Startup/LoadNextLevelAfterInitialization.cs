/*
 * Waits until the record manager has either initialized or failed, then asks GameHook to load the
 * scene at the next build index.
 */
namespace Playful.SuperLucky.Startup
{
    using Records;
    using Storage;
    using System.Collections;
    using Playful.SuperLucky.Global;
    using UnityEngine;

    public class LoadNextLevelAfterInitialization : MonoBehaviour
    {
        IEnumerator Start()
        {
            // Polls once per frame. Error also ends the wait, so loading proceeds even when
            // records fail.
            while (SuperLuckyRecordManager.GetState() != InitializationState.Initialized && SuperLuckyRecordManager.GetState() != InitializationState.Error)
            {
                yield return null;
            }

            // Example: when build index 0 is loaded, the scene path at index 1 is resolved and its
            // name is loaded.
            string sceneToLoad = GameScenesInterface.GetSceneNameFromScenePath(GameScenesInterface.GetScenePathByBuildIndex(GameScenesInterface.LoadedLevelIndex + 1));

            GameHook.Instance.LoadScene(sceneToLoad, GameHook.LoadType.Start);
        }
    }
}
