/*
 * Runs a book-reading sequence. When the configured shared trigger fires, the player is frozen,
 * hidden and stripped of input, the HUD and camera manager are switched off, and the book animator
 * is enabled. Pressing Action2 while the book is open reverses these steps. Every lock is added
 * and removed with this component as its owner, so DoSequence and DoEndSequence are meant to run
 * in pairs. The bookOpen flag gates Update so the end sequence runs only after a start.
 */
using UnityEngine;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.Unity.Config;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Camera;


namespace Playful.SuperLucky.Ui
{
    public class BookInteractHandler : PlayerControlOverride
    {
        [Tooltip("The trigger which is received to start the cutscene")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)]
        string _startSequenceListener;

        private bool enable;
        private bool bookOpen = false;

        [SerializeField]
        private UiBookAnimator _bookAnimatorScript;

        [SerializeField]
        private bool _teleportPlayer;
        [SerializeField]
        private Transform _teleportPlayerTransform;

        /// <summary>
        /// Applies or lifts, together, the position lock, the control override and the visual hide
        /// lock owned by this component. On disable it also forces the default state with no jump.
        /// Horizontal velocity and its target are zeroed in both directions so the player does not
        /// keep drifting after the switch.
        /// </summary>
        void EnablePlayer(bool enable)
        {
            PlayerController player = PlayerController.Instance;
            if (enable == false)
            {
                player.AddPositionLock(this);
            }
            else
            {
                player.RemovePositionLock(this);
            }

            if (enable)
            {
                ReleaseControl();
            }
            else
            {
                TakeControl();
            }

            if (enable)
            {
                player.VisualController.RemoveVisualHideLock(this);
            }
            else
            {
                player.VisualController.AddVisualHideLock(this);
            }

            if (!enable)
            {
                player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            }
            player.SetXZVelocity(Vector3.zero);
            player.SetTargetXZVelocity(Vector3.zero);
        }

        void DoSequence()
        {
            // The input lock is taken here rather than in EnablePlayer and is released in
            // DoEndSequence.
            PlayerController.Instance.AddInputLock(this);


            this.EnablePlayer(false);



            if (FlatscreenHUDCamera.Instance != null)
            {
                FlatscreenHUDCamera.Instance.AddHideHudLock(this);
            }

            //Teleport player
            if (_teleportPlayer && _teleportPlayerTransform != null)
            {
                PlayerController.Instance.Warp(_teleportPlayerTransform);
            }

            // First reset camera in case it is rotated
            if (!GameConfiguration.InVrCameraMode())
            {
                CameraManager.Instance.GetFlatScreenCamera().RemoveAllInputRotation(false);
            }

            var camManager = CameraManager.Instance;
            var mainCam = camManager.GetCameraComponent();

            // Disable camera manager
            camManager.CameraEnabled = false;
            // Deactivating the whole camera manager object stops its components from updating
            // while the book is shown; DoEndSequence reactivates it.
            camManager.gameObject.SetActive(false);

            // Make BookOpen bool true so EndSequence can run
            bookOpen = true;

            // The book animator is enabled only while the sequence runs; DoEndSequence hides and
            // disables it.
            _bookAnimatorScript.enabled = true;
        }

        void DoEndSequence()
        {
            bookOpen = false;

            this.EnablePlayer(true);

            PlayerController.Instance.RemovePositionLock(this);
            PlayerController.Instance.RemoveInputLock(this);



            CameraManager camManager = CameraManager.Instance;
            var mainCam = camManager.GetCameraComponent();
            CameraMotor cameraMotor = CameraMotor.Instance;



            // Re-enable camera manager
            camManager.CameraEnabled = true;
            // The object is reactivated before the FramingCamera warp below, which is fetched from
            // this same object.
            camManager.gameObject.SetActive(true);

            //Warp camera to ensure it does not override players position with interp
            camManager.GetComponent<FramingCamera>().Warp(true, true);

            if (FlatscreenHUDCamera.Instance != null)
            {
                FlatscreenHUDCamera.Instance.RemoveHideHudLock(this);
            }

            _bookAnimatorScript.Hide();
            _bookAnimatorScript.enabled = false;
        }

        void Start()
        {
            this.Initialize();
        }

        private void StartSequenceTriggerListener()
        {
            DoSequence();
        }

        private void EndSequenceTriggerListener()
        {
            DoEndSequence();
        }

        private void Initialize()
        {
            bookOpen = false;

            if (!string.IsNullOrEmpty(_startSequenceListener))
            {
                SharedTrigger.Listen(this, () => StartSequenceTriggerListener(), _startSequenceListener);
            }
        }

        /// <summary>
        /// Polls Action2 every frame. The bookOpen check keeps the press from running the end
        /// sequence when no book is open.
        /// </summary>
        void Update()
        {
            if(InControl.InputManager.ActiveDevice.Action2.WasPressed && bookOpen == true)
            {
                DoEndSequence();
            }
        }
    }
}
