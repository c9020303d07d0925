using InControl;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Startup;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests.UiMenus
{
    // Plays the engine's part: the boot scene's objects, frames, and the player's keyboard.
    static class Game
    {
        // Starts the game as the host does and runs frames until the saves are read and the title screen is shown.
        public static void Boot()
        {
            EngineLoop.Reset();
            // Every level scene holds its GameHook; the scenes are not written, so it is added as each one loads.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (mode == LoadSceneMode.Single) new GameObject("GameHook").AddComponent<GameHook>();
            };
            var boot = new GameObject("GameHook");
            boot.AddComponent<GameHook>();
            boot.AddComponent<LoadNextLevelAfterInitialization>();
            for (int i = 0; i < 600; i++)
            {
                EngineLoop.RunFrames(1);
                if (SuperLuckyRecordManager.GetState() == Playful.SuperLucky.Storage.InitializationState.Initialized
                    && SceneManager.GetActiveScene().name == "TitleScreen"
                    && !UiLoadingScreen.Instance.gameObject.activeSelf && !GlobalFadeController.IsPartiallyFadedOut) break;
            }
        }

        // An object as a loaded scene holds it: inactive until its components have their fields.
        public static GameObject Object(string name, Transform parent = null, params System.Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        public static T Set<T>(T target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return target; }
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }

        // Frames until the loading screen and the fade are gone, or the limit.
        public static void Wait(int maxFrames)
        {
            EngineLoop.RunFrames(5);
            for (int i = 0; i < maxFrames && (UiLoadingScreen.Instance.gameObject.activeSelf || GlobalFadeController.IsPartiallyFadedOut); i++)
                EngineLoop.RunFrames(1);
        }

        // A key press as the player makes it: down for a few frames, then up, and a pause before the next.
        public static void Press(Key key)
        {
            Keyboard.Press(key);
            EngineLoop.RunFrames(2);
            Keyboard.Release(key);
            EngineLoop.RunFrames(15);
        }
    }
}
