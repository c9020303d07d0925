using InControl;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Startup;
using UnityEngine;

namespace Tests.UiMenus
{
    // Plays the engine's part: the boot scene's objects, frames, and the player's keyboard.
    static class Game
    {
        // Starts the game as the host does and runs frames until the saves are read and the title screen is loaded.
        public static void Boot()
        {
            EngineLoop.Reset();
            var boot = new GameObject("GameHook");
            boot.AddComponent<GameHook>();
            boot.AddComponent<LoadNextLevelAfterInitialization>();
            for (int i = 0; i < 600; i++)
            {
                EngineLoop.RunFrames(1);
                if (SuperLuckyRecordManager.GetState() == Playful.SuperLucky.Storage.InitializationState.Initialized
                    && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "TitleScreen" && i > 60) break;
            }
        }

        // A key press as the player makes it: down for a few frames, then up.
        public static void Press(Key key)
        {
            Keyboard.Press(key);
            EngineLoop.RunFrames(2);
            Keyboard.Release(key);
            EngineLoop.RunFrames(2);
        }
    }
}
