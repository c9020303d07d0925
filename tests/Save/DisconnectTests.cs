/*
 * Sends a controller-disconnect event the thread-safe way and checks that the game pauses behind a
 * dialogue until Return confirms it. A second disconnect sent while a level reload is still
 * loading is held until loading ends, and only then raises the dialogue. Confirm is the shared
 * sequence of press, wait and settle.
 */
using InControl;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.UserManagement;
using UnityEngine;
using Xunit;

namespace Tests.Save
{
    // The controller-disconnect event a platform's user manager sends (from its own thread) and GameHook listens to.
    [Collection("Game Save")]
    public class DisconnectTests
    {
        /// <summary>
        /// Holds Return for two frames so the dialogue sees the press. It then waits for the
        /// dialogue to close and runs two more frames before the test reads the time scale.
        /// </summary>
        static void Confirm()
        {
            Keyboard.Press(Key.Return);
            EngineLoop.RunFrames(2);
            Keyboard.Release(Key.Return);
            GameBoot.RunUntil(() => !UiDialogueBox.IsDialogueActive(), 200);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void ALostControllerStopsTheGameBehindADialogueUntilConfirmedAndWaitsForALoadToEnd()
        {
            using (var scene = new Tests.Player.PlayerScene())
            {
                ApplicationEvents.SendEventThreadSafe(new UserControllerDisconnected());
                EngineLoop.RunFrames(2);
                Assert.True(UiDialogueBox.IsDialogueActive());
                Assert.Equal(0f, Time.timeScale);
                Confirm();
                Assert.False(UiDialogueBox.IsDialogueActive());
                Assert.Equal(1f, Time.timeScale);

                GameHook.Instance.LoadScene(Tests.Player.PlayerScene.Level, GameHook.LoadType.Reload);
                GameBoot.RunUntil(() => Game.IsLoadingLevel, 500);
                ApplicationEvents.SendEventThreadSafe(new UserControllerDisconnected());
                EngineLoop.RunFrames(2);
                Assert.False(UiDialogueBox.IsDialogueActive(), "not while the level loads");
                GameBoot.RunUntil(() => UiDialogueBox.IsDialogueActive(), 2000);
                Assert.False(Game.IsLoadingLevel);
                Confirm();
                Assert.Equal(1f, Time.timeScale);
            }
        }
    }
}
