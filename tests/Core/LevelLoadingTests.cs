using System.Collections.Generic;
using Playful.SuperLucky.Global;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Core
{
    [Collection("Game")]
    public class LevelLoadingTests
    {
        readonly List<string> _events = new List<string>();

        public LevelLoadingTests()
        {
            GameBoot.Ensure();
            ApplicationEvents.Node.RegisterEventHandler(Game.BeforeLoadLevelEvent, () => _events.Add("before"));
            ApplicationEvents.Node.RegisterEventHandler(Game.AfterLoadLevelEvent, () => _events.Add("after"));
        }

        static void WaitForLoad(string scene)
        {
            bool sawFadeOut = false;
            GameBoot.RunUntil(() =>
            {
                sawFadeOut |= GlobalFadeController.IsFadedOut;
                return SceneManager.GetActiveScene().name == scene && !GameHook.ReloadingLevel && !Game.IsLoadingLevel
                    && GameConfiguration.Instance.IsSceneActiveAndReady && !GlobalFadeController.IsPartiallyFadedOut;
            }, 2000);
            Assert.True(sawFadeOut, "the screen fades out while the level loads");
        }

        [Fact]
        public void LoadSceneNextLevelAndMetamapGoThroughTheFadeAndTheLoadEvents()
        {
            GameHook.Instance.LoadScene("Chapter01_Hub_Skyworld");
            WaitForLoad("Chapter01_Hub_Skyworld");
            Assert.Equal("Chapter01_Hub_Skyworld", GameScenesInterface.PersistentLevelName);
            Assert.Equal(new[] { "before", "after" }, _events.GetRange(0, 2));
            Assert.Equal("after", _events[_events.Count - 1]);

            int index = GameScenesInterface.LoadedLevelIndex;
            GameHook.Instance.LoadNextLevel(GameHook.LoadType.Progress);
            WaitForLoad(System.IO.Path.GetFileNameWithoutExtension(GameScenesInterface.GetScenePathByBuildIndex(index + 1)));

            GameHook.Instance.LoadMetamap();
            WaitForLoad(GameHook.MetaMapLevel);
            Assert.Equal(GameHook.LoadType.HubTransition, GameHook.Instance.LastLoadType);
        }

        [Fact]
        public void ACancelledLoadStaysInTheSceneAndAcceptsTheNextRequest()
        {
            string before = SceneManager.GetActiveScene().name;
            GameHook.Instance.LoadScene("RewardSequence", GameHook.LoadType.Reload);
            EngineLoop.RunFrames(1);
            Assert.True(GameHook.ReloadingLevel);
            GameHook.Instance.CancelLevelLoad();
            Assert.False(GameHook.ReloadingLevel);
            EngineLoop.RunFrames(120);
            Assert.Equal(before, SceneManager.GetActiveScene().name);

            GameHook.Instance.LoadScene("RewardSequence");
            WaitForLoad("RewardSequence");
        }
    }
}
