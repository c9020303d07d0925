using System.Collections;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Minigames.BalloonDash
{
    public partial class BalloonDashController
    {
        /// <summary>
        /// Puts the camera in the balloon's zone once the camera is ready, then hands the wind to
        /// the player after _movementDelayAfterSpawn.
        /// </summary>
        private IEnumerator SetupCameraMotor()
        {
            while (CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo)
            {
                yield return null;
            }
            if (_balloonCameraZone != null)
            {
                CameraMotor.AddZone(_balloonCameraZone);
            }
            yield return new WaitForSeconds(_movementDelayAfterSpawn);
            _miniGameActive = true;
        }

        /// <summary>
        /// Ends the flight once: the balloon stops, the player is let out of the basket, and the
        /// run counts as won; the minigame manager (or, without one, the disembark zone) leaves
        /// for the next scene.
        /// </summary>
        private IEnumerator EndBalloonDashTransition()
        {
            if (!_luckyLockedToBasket)
            {
                yield break;
            }
            _miniGameActive = false;
            _luckyLockedToBasket = false;

            PlayerController player = PlayerController.Instance;
            if (player != null)
            {
                player.transform.parent = null;
                player.RemovePositionLock(this);
                player.GetComponent<Rigidbody>().useGravity = true;
                player.VisualController.UseExternalLookDirection = false;
                player.MovementEnabled = true;
            }
            ReleaseControl();

            if (_timer != null)
            {
                _timer.EndMinigame(MinigameManager.MinigameEndResult.Win);
            }
            else if (_disembarkZone != null)
            {
                yield return GlobalFadeController.RequestFadeOut(this);
                _disembarkZone.ChangeScene();
            }
        }

        /// <summary>
        /// Lets the death play out for a second, then reloads the level.
        /// </summary>
        private IEnumerator ReloadLevel()
        {
            yield return new WaitForSeconds(1f);
            PlayfulAudio.PostEvent(_respawnAudioEffect);
            GameHook.Instance.LoadScene(GameScenesInterface.PersistentLevelName, GameHook.LoadType.Reload);
        }
    }
}
