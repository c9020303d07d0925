/*
 * Applies optional camera effects while the player is inside a zone: raising a Cinemachine virtual
 * camera's priority, sending a camera hint to the free-look modifier, changing the auto-orbit home
 * direction, and forcing the virtual camera's enabled state. StartCameraEffects runs when the
 * player enters the inner trigger volume or when the begin shared trigger fires. StopCameraEffects
 * runs when the player leaves the outer volume, when an end trigger fires, or on disable if
 * configured. Each effect records what it changed (previous priority, previous enabled state, set
 * flags). Stopping can therefore restore it once, and stopping without a prior start changes
 * nothing.
 */
using Cinemachine;
using Playful.SuperLucky.EditorHelpers;
using Playful.Events;
using Playful.SuperLucky.Events;
using Playful.Unity.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace Playful.SuperLucky.Camera.Cinemachine
{
    public class CinemachineCameraZone : MonoBehaviour
    {
        /// <summary>
        /// Bit flags for _zoneEffects, each turning on the matching per-effect bool in Start.
        /// Example: _zoneEffects = 5 (1 | 4) enables the priority and home direction effects.
        /// </summary>
        public static readonly int ZoneEffectsVirtualCameraPriority = 1 << 0;
        public static readonly int ZoneEffectsCameraHint = 1 << 1;
        public static readonly int ZoneEffectsSetHomeDirection = 1 << 2;
        public static readonly int ZoneEffectsModifyEnabledState = 1 << 3;

        /// <summary>
        /// When this is 0 or less, only the inspector bools decide the effects. Set bits can only
        /// switch bools on, never clear one already ticked.
        /// </summary>
        [SerializeField] private int _zoneEffects;

        // Virtual Camera Zone Parameters
        [Header("Virtual Camera Settings")]
        [SerializeField] private CinemachineVirtualCamera _virtualCamera;
        /// <summary>
        /// Priority held by _virtualCamera while the zone is active; the value it had before is
        /// kept in _previousPriority and put back on stop.
        /// </summary>
        [SerializeField] private int _zoneActivePriority;
        [Space]
        [SerializeField] private CameraHint _cameraHint;
        /// <summary>
        /// When true, disabling this component runs the whole StopCameraEffects, undoing every
        /// enabled effect and not just the hint.
        /// </summary>
        [SerializeField] private bool _invalidateHintOnDisable;
        // Free Look Camera Opinion Parameters
        [Space]
        [Header("Change Home Direction")]
        [SerializeField] [Tooltip("Deflection in from z forward, CW is positive")] private float _enterHomeHeading;
        [Space]
        [SerializeField] [Tooltip("Time in seconds that the transition will last (if player moving full speed)")]
        private bool _overrideAutoOrbitDuration;
        [SerializeField] [Tooltip("smaller duration = faster orbit, bigger duration = slower orbit")] private float _autoOrbitDuration = 4.5f;
        [Space]
        [SerializeField] [Tooltip("Regardless of what direction player moves, auto orbit in specified home direction")]
        private bool _autoOrbitIndependentOfPlayerDirection;
        [SerializeField] [Tooltip("Regardless of whether player is moving or how fast, auto orbit in specified home direction at fixed rate")]
        private bool _autoOrbitIndependentOfPlayerSpeed;

        [SerializeField] [Tooltip("On entering volume, camera will begin oribiting to always stay behind player")]
        private bool _onEnterHeadingFollowsPlayerDirection;

        // Boolean MonoBehaviour Enabled Parameters
        public enum EnableType
        {
            Enable,
            Disable
        };
        [Header("Modify Enabled State")]
        [SerializeField] private EnableType _enableType;
        [SerializeField] private bool _resetEnabledStateOnExit = true;
        /// <summary>
        /// Captured only on the first modification, so a repeated enter does not overwrite the
        /// original state with the forced one.
        /// </summary>
        private bool _wasEnabledBeforeZone;
        private bool _isEnabledStateModified;
        private bool _isHomeDirectionSet;

        // Volume Parameters
        [Header("Trigger Volumes")]
        [SerializeField] private CinemachineCameraZoneTriggerVolume _outerVolume;
        [SerializeField] private CinemachineCameraZoneTriggerVolume _innerVolume;

        [Header("Shared Trigger Recievers")]
        [SerializeField] [SharedTrigger(VisualLinkType.Trigger, false)] private string _beginBehaviorShared;
        [SerializeField] [SharedTrigger(VisualLinkType.Trigger, false)] private string _endBehaviorShared;
        [SerializeField] private bool _virtualCameraZoneEffect;
        [SerializeField] private bool _cameraHintZoneEffect;
        [SerializeField] private bool _setHomeDirectionZoneEffect;
        [SerializeField] private bool _modifyEnabledStateZoneEffect;

        /// <summary>
        /// Guards the priority effect so a second start cannot overwrite _previousPriority with
        /// _zoneActivePriority.
        /// </summary>
        private bool _isActive;
        private int _previousPriority;
        private bool _foundTrackingTarget;
        private bool _isCameraHintValid;

        private const string _pathToHackPriority = "2dCameras/Background_01/CinemachineCameraZone";
        public static readonly string PiratesPriorityHackTrigger = "GIHACKTRIGGER";

        private void Start()
        {
            if (_innerVolume != null)
            {
                _innerVolume.ZoneEnter += StartCameraEffects;
            }

            if (_outerVolume != null)
            {
                _outerVolume.ZoneExit += StopCameraEffects;
            }

            if (!string.IsNullOrEmpty(_beginBehaviorShared))
            {
                SharedTrigger.Listen(this, StartCameraEffects, _beginBehaviorShared, -1);
            }

            if (!string.IsNullOrEmpty(_endBehaviorShared))
            {
                SharedTrigger.Listen(this, StopCameraEffects, _endBehaviorShared, -1);
            }

            // For now enable ones from one zone effect
            if (_zoneEffects > 0)
            {
                // Each set bit switches its effect on in addition to whatever the inspector bools
                // already enable.
                if ((_zoneEffects & ZoneEffectsVirtualCameraPriority) != 0)
                {
                    _virtualCameraZoneEffect = true;
                }

                if ((_zoneEffects & ZoneEffectsCameraHint) != 0)
                {
                    _cameraHintZoneEffect = true;
                }

                if ((_zoneEffects & ZoneEffectsSetHomeDirection) != 0)
                {
                    _setHomeDirectionZoneEffect = true;
                }

                if ((_zoneEffects & ZoneEffectsModifyEnabledState) != 0)
                {
                    _modifyEnabledStateZoneEffect = true;
                }
            }

			// Adds a third stop trigger, but only for the object at this exact transform path
			// (compared ignoring case) in a scene whose name contains the given text.
			if (SceneManager.GetActiveScene().name.Contains("GI_PiratesAbound") && string.Compare(SceneUtility.GetTransformPath(gameObject), _pathToHackPriority, System.StringComparison.OrdinalIgnoreCase) == 0)
			{
                SharedTrigger.Listen(this, StopCameraEffects, PiratesPriorityHackTrigger, -1);
			}
        }

        private void OnDisable()
        {
            if (_invalidateHintOnDisable)
            {
                StopCameraEffects();
            }
        }

        /// <summary>
        /// Effects are independent; each one runs only if its bool is set, and StopCameraEffects
        /// undoes them in the same order.
        /// </summary>
        private void StartCameraEffects()
        {
            if (_cameraHintZoneEffect)
            {
                SendCameraHint();
            }

            if (_virtualCameraZoneEffect)
            {
                TryPrioritizeZone();
            }

            if (_setHomeDirectionZoneEffect)
            {
                SetHomeDirection();
            }

            if (_modifyEnabledStateZoneEffect)
            {
                ModifyEnabledState();
            }
        }

        private void StopCameraEffects()
        {
            if (_cameraHintZoneEffect)
            {
                InvalidateCameraHint();
            }

            if (_virtualCameraZoneEffect)
            {
                TryDeprioritizeZone();
            }

            if (_setHomeDirectionZoneEffect)
            {
                ResetHomeDirection();
            }

            if (_modifyEnabledStateZoneEffect)
            {
                ReplaceEnabledState();
            }
        }

        /// <summary>
        /// Handed to the hint receiver as a delegate so it can poll whether this zone's hint still
        /// applies.
        /// </summary>
        public bool IsCameraHintValid()
        {
            return _isCameraHintValid;
        }

        private void SendCameraHint()
        {
            if (_cameraHint == null)
            {
                return;
            }

            _isCameraHintValid = true;
            // Invalidation sends no second event; clearing _isCameraHintValid is seen by the
            // receiver through the IsCameraHintValid delegate passed here.
            CameraManager.Instance.FreeLookCameraModifier.transform.SendEvent(new CameraHintEvent(this, _cameraHint, IsCameraHintValid));
        }

        private void InvalidateCameraHint()
        {
            _isCameraHintValid = false;
        }

        /// <summary>
        /// Retries every frame until both the virtual camera and CameraManager exist, then points
        /// Follow and LookAt at the tracking target once and stops.
        /// </summary>
        private void Update()
        {
            if (_foundTrackingTarget)
            {
                return;
            }

            if (_virtualCamera == null)
            {
                return;
            }

            if (CameraManager.Instance == null)
            {
                return;
            }

            _foundTrackingTarget = true;
            _virtualCamera.Follow = CameraManager.Instance.TrackingTarget.transform;
            _virtualCamera.LookAt = CameraManager.Instance.TrackingTarget.transform;
        }

        private void TryPrioritizeZone()
        {
            if (_isActive || _virtualCamera == null)
            {
                return;
            }

            _isActive = true;
            // Example: a camera at priority 10 with _zoneActivePriority 20 is raised to 20 and
            // restored to 10 on stop; a second enter while active returns early, so 10 is kept.
            _previousPriority = _virtualCamera.Priority;

            _virtualCamera.Priority = _zoneActivePriority;
        }

        private void TryDeprioritizeZone()
        {
            if (!_isActive || _virtualCamera == null)
            {
                return;
            }

            _isActive = false;
            _virtualCamera.Priority = _previousPriority;
        }

        private void SetHomeDirection()
        {
            // Tracked apart from _isActive so the priority effect does not affect the reset.
            _isHomeDirectionSet = true;
            // _enterHomeHeading is an angle converted to a direction by the modifier; the same
            // angle is drawn by the gizmo below.
            var homeDirection = DefaultFreeLookCameraModifier.GetHomeDirectionFromAngle(_enterHomeHeading);

            CameraManager.Instance.FreeLookCameraModifier.SetAutoOrbitParameters(homeDirection, _autoOrbitIndependentOfPlayerDirection,
                _overrideAutoOrbitDuration, _autoOrbitDuration, _onEnterHeadingFollowsPlayerDirection, _autoOrbitIndependentOfPlayerSpeed);
        }
        private void ResetHomeDirection()
        {
            // Skips the reset when no home direction was set, so exiting without entering leaves
            // the modifier untouched.
            if (!_isHomeDirectionSet)
            {
                return;
            }

            // Cleared before the reset, so a second exit returns early and does not reset
            // parameters a later zone may have set.
            _isHomeDirectionSet = false;
            CameraManager.Instance.FreeLookCameraModifier.ResetAutoOrbitParameters();
        }

        private void ModifyEnabledState()
        {
            if (!_isEnabledStateModified)
            {
                // A missing virtual camera is recorded as having been disabled.
                _wasEnabledBeforeZone = _virtualCamera != null && _virtualCamera.enabled;
                _isEnabledStateModified = true;
            }
            switch (_enableType)
            {
                case EnableType.Enable: {
                    _virtualCamera.enabled = true;
                    break;
                }

                case EnableType.Disable: {
                    _virtualCamera.enabled = false;
                    break;
                }
            }
        }

        /// <summary>
        /// The flag is cleared even when _resetEnabledStateOnExit is false; the forced state then
        /// stays, and the next entry captures the enabled state afresh.
        /// </summary>
        private void ReplaceEnabledState()
        {
            if (!_isEnabledStateModified)
            {
                return;
            }

            _isEnabledStateModified = false;
            if (_resetEnabledStateOnExit)
            {
                switch (_enableType)
                {
                    case EnableType.Enable: {
                        _virtualCamera.enabled = _wasEnabledBeforeZone;
                        break;
                    }

                    case EnableType.Disable: {
                        _virtualCamera.enabled = _wasEnabledBeforeZone;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only drawn while the object is selected in the editor and the home direction effect is
        /// on in its inspector bool.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (_setHomeDirectionZoneEffect)
            {
                DefaultFreeLookCameraModifier.DrawHomeDirectionGizmo(gameObject.transform.position, _enterHomeHeading);
            }
        }
    }
}
