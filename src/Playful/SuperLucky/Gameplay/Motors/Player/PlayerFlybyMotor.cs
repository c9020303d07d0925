/*
 * Runs a free camera flyby mode. While it is active and the game is unpaused, the player is pinned
 * to the camera position with zero velocity. Entering while paused hides the pause menu; entering
 * unpaused hides the player model. The player is invulnerable throughout and can take screenshots.
 * The static BeginFlybyMode and EndFlybyMode switch controller state and the noclip camera,
 * turning Cinemachine off on entry and back on at exit only if it was on.
 */
using UnityEngine;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{


    public class PlayerFlybyMotor : PlayerMotor 
	{
        private UIPause _uiPause;
        /// <summary>
        /// Static because it is set and read by the static begin and end methods.
        /// </summary>
        private static bool _wasCinemachineActive = false;

		[SerializeField] private float _sprintSpeedMultiplier = 10.0f;

        private void TryHidePauseMenu()
        {
            // Cached so TryShowPauseMenu reactivates the same object. That call does nothing if no
            // menu was hidden.
            _uiPause = FindObjectOfType<UIPause>();

            if (_uiPause != null)
            {
                _uiPause.gameObject.SetActive(false);
            }
        }

        private void TryShowPauseMenu()
        {
            if (_uiPause != null)
            {
                _uiPause.gameObject.SetActive(true);
                _uiPause = null;
            }
        }


        public override bool ApplyMotor()
        {
            if (!TimeController.IsGamePaused())
            {
                Controller.Position = CameraMotor.Instance.transform.position;
                Controller.Velocity = Vector3.zero;
            }

			return true;
		}

		public override void OnMotorEnabled()
		{
			base.OnMotorEnabled();

            // The hide lock is added only when entered unpaused, but OnMotorDisabled removes it in
            // both cases.
            if (TimeController.IsGamePaused())
            {
                TryHidePauseMenu();
            }
            else
            {
                Controller.VisualController.AddVisualHideLock(this);
            }

			Controller.Health.Invulnerable = true;
		}

		public override void OnMotorDisabled()
		{
			base.OnMotorDisabled();
			Controller.VisualController.RemoveVisualHideLock(this);
			// Places the player at the final camera-pinned position.
			Controller.Warp(Controller.Position, true, false);

			Controller.Health.Invulnerable = false;

            TryShowPauseMenu();
        }

        public override void EvaluateInput()
        {
            // Fires when the right trigger is pressed without the left held, or when left Control
            // is released.
            if ((GlobalInputManager.RightTrigger.WasPressed && 
                !GlobalInputManager.LeftTrigger.IsPressed) || 
                UnityEngine.Input.GetKeyUp(KeyCode.LeftControl))
            {
                GameHook.TakeScreenshot();
            }
        }

        public static void BeginFlybyMode()
        {
            _wasCinemachineActive = CameraManager.Instance.IsCinemachineActive;
            if (_wasCinemachineActive)
            {
                CameraManager.Instance.ToggleCinemachine();
            }

            PlayerController.Instance.SetDesiredControllerState(PlayerControllerState.Flyby);
            NoclipCamera.EnableNoclip();
        }

        public static void EndFlybyMode()
        {
            PlayerController.Instance.SetDesiredControllerState(PlayerControllerState.Default);
            NoclipCamera.DisableNoclip();
            
            // prevent switching to cinemachine camera mid game when flyby was entered elsewhere
            if (_wasCinemachineActive)
            {
                CameraManager.Instance.ToggleCinemachine();
            }
        }
    }
}
