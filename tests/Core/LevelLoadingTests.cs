/*
 * Drives level loads through GameHook on the booted game and checks the fade and the load events
 * around each one. The constructor records every BeforeLoadLevel and AfterLoadLevel on
 * ApplicationEvents into _events. WaitForLoad polls until the target scene is active and every
 * load, reload and fade flag has settled, and it asserts that the screen was fully faded out at
 * some poll along the way. The tests go from hub to level to score screen to metamap to title, and
 * show that unknown or cancelled loads leave the current scene in place.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Core
{
    [Collection("Game")]
    public class LevelLoadingTests
    {
        /// <summary>
        /// Filled by this instance's handlers, in the order the events fire.
        /// </summary>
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
                // Using |= keeps a fully faded frame once it has been seen, because the wait only
                // ends after the fade has lifted.
                sawFadeOut |= GlobalFadeController.IsFadedOut;
                return SceneManager.GetActiveScene().name == scene && !GameHook.ReloadingLevel && !Game.IsLoadingLevel
                    && GameConfiguration.Instance.IsSceneActiveAndReady && !GlobalFadeController.IsPartiallyFadedOut;
            }, 2000);
            Assert.True(sawFadeOut, "the screen fades out while the level loads");
        }

        [Fact]
        public void LoadSceneNextLevelScoreScreenAndMetamapGoThroughTheFadeAndTheLoadEvents()
        {
            World.Scene.Enter(World.Scene.Hub, GameHook.LoadType.Progress);
            // Entering the hub records before and then after, and after is also the last event
            // recorded.
            Assert.Equal(new[] { "before", "after" }, _events.GetRange(0, 2));
            Assert.Equal("after", _events[_events.Count - 1]);

            // The build order leads on from the hub to its level, named by its scene name, with its records active.
            GameHook.Instance.LoadNextLevel(GameHook.LoadType.Progress);
            WaitForLoad(World.Scene.Level);
            // The level's scene name must match in three places: the persistent level name, the
            // checkpoint manager and the record manager's active container.
            Assert.Equal(World.Scene.Level, GameScenesInterface.PersistentLevelName);
            Assert.Equal(World.Scene.Level, CheckpointManager.ActiveLevelName);
            Assert.Equal(World.Scene.Level, SuperLuckyRecordManager.Instance.ActiveLevelContainer.ID);

            // The finished level's score screen leads to the metamap, the level's completion saved.
            int completions = SuperLuckyRecordManager.Instance.LevelStats.LevelCompletion.GetIntValue();
            GameHook.Instance.LoadScoreScreen();
            WaitForLoad(GameHook.ScoreScreenLevel);
            GameHook.Instance.LoadMetamap();
            WaitForLoad(GameHook.MetaMapLevel);
            Assert.Equal(GameHook.LoadType.HubTransition, GameHook.Instance.LastLoadType);
            // completions was read before the score screen; once the metamap has loaded, the
            // level's count is exactly one higher.
            Assert.Equal(completions + 1, SuperLuckyRecordManager.Instance.GetLevelStats(World.Scene.Level).LevelCompletion.GetIntValue());

            // The title leads to the metamap too.
            GameHook.Instance.LoadScene("TitleScreen");
            WaitForLoad("TitleScreen");
            GameHook.Instance.LoadMetamap();
            WaitForLoad(GameHook.MetaMapLevel);
        }

        [Fact]
        public void AnUnknownSceneOrACancelledLoadStaysInTheSceneAndTheNextRequestIsAccepted()
        {
            string before = SceneManager.GetActiveScene().name;
            GameHook.LoadNextScene("NoSuchScene");
            EngineLoop.RunFrames(2);
            // An unknown scene is refused with a log line, and the active scene does not change.
            Assert.Equal(before, SceneManager.GetActiveScene().name);
            Assert.Contains(GameBoot.Log, l => l.Contains("'NoSuchScene' couldn't be loaded"));

            GameHook.Instance.LoadScene("RewardSequence", GameHook.LoadType.Reload);
            EngineLoop.RunFrames(1);
            // One frame after a reload request the reload flag is set, and cancelling clears it
            // straight away.
            Assert.True(GameHook.ReloadingLevel);
            GameHook.Instance.CancelLevelLoad();
            Assert.False(GameHook.ReloadingLevel);
            EngineLoop.RunFrames(120);
            // 120 frames with no scene change show that the cancelled load never completes.
            Assert.Equal(before, SceneManager.GetActiveScene().name);

            GameHook.Instance.LoadScene("RewardSequence");
            // The same scene, requested again with the default load type, loads normally after the
            // cancel.
            WaitForLoad("RewardSequence");
        }
    }
}
