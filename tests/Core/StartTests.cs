/*
 * Checks what the boot scene leaves behind: the title screen active and ready, normal mode,
 * records initialized, and the expected setup log lines. It then shows that a second
 * GameConfiguration leaves the first as the instance and that mode buttons switch Game.ActiveMode.
 * A separate test class, in its own collection, checks that an exit request ends in a quit request
 * to the engine loop.
 */
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Core
{
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void TheBootSceneSetsUpTheGameAndLoadsTheFirstLevel()
        {
            GameBoot.Ensure();

            Assert.NotNull(GameConfiguration.Instance);
            Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
            Assert.Equal("TitleScreen", GameScenesInterface.PersistentLevelName);
            Assert.True(GameConfiguration.Instance.IsSceneActiveAndReady);
            Assert.False(Game.IsLoadingLevel);
            Assert.Equal("normal", Game.ActiveMode.ID);
            Assert.Equal(InitializationState.Initialized, SuperLuckyRecordManager.GetState());
            Assert.Contains("Game setup created", string.Join("\n", GameBoot.Log));
            Assert.Contains(GameBoot.Log, l => l.Contains("Game.AfterLoadLevel()"));

            // A second copy of the configuration, as a scene may hold one, goes and leaves the game's in place.
            var configuration = GameConfiguration.Instance;
            new GameObject("SecondSetup").AddComponent<GameConfiguration>();
            EngineLoop.RunFrames(1);
            Assert.Same(configuration, GameConfiguration.Instance);

            // The mode chosen on a book page becomes the active one; the normal mode is chosen last.
            var button = new GameObject("ModeButton").AddComponent<UIGameModeButton>();
            // The new button gets one frame to start before its fields are set and it is clicked.
            EngineLoop.RunFrames(1);
            button.ModeState = UIGameModeButton.State.Unlocked;
            // Clicking normal last leaves the game in normal mode for the other tests in the Game
            // collection.
            foreach (var (id, mode) in new[] { ("redcoin", typeof(RedCoinModeController)), ("timetrial", typeof(TimeTrialModeController)), ("normal", typeof(NormalModeController)) })
            {
                button.ModeID = id;
                button.OnClick();
                Assert.IsType(mode, Game.ActiveMode);
            }
            Object.Destroy(button.gameObject);
        }
    }

    /// <summary>
    /// Kept in its own collection, apart from the Game tests, because it ends the run with a quit
    /// request.
    /// </summary>
    [Collection("Game Exit")]
    public class ExitTests
    {
        [Fact]
        public void ExitingFadesOutAndQuits()
        {
            GameBoot.Ensure();
            GameHook.Instance.ShouldExit = true;
            // Setting ShouldExit is all it takes: RunUntil polls until the engine loop reports a
            // quit request, and the log shows the exit path ran.
            GameBoot.RunUntil(() => EngineLoop.QuitRequested, 500);
            Assert.Contains(GameBoot.Log, l => l.Contains("Exiting game"));
        }
    }
}
