/*
 * Drives a Cinemachine FreeLook camera every frame from player input, collision state and gameplay
 * overrides. Start records the authored rig values and installs AxisInput as Cinemachine's global
 * axis callback. Update and AxisInput do nothing until the all-scenes-loaded event hands over the
 * brain. Each Update picks desired rig shape, damping and composer zones, eases the live rig
 * toward them, may send a pitch-correction hint, auto-orbits the heading bias toward a home
 * direction, then eases the field of view. LateUpdate reads the pin flag that AxisInput set,
 * raises or clears the shared interpenetration lock on CinemachineTransposer, and sends a
 * collision hint when a rig is displaced while the player moves. Other components change behaviour
 * only by calling the public setters, whose stored values the next Update applies.
 */
using System;
using Cinemachine;
using Playful;
using Playful.Events;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Extensions;
using Cinemachine.Utility;

namespace Playful.SuperLucky.Camera.Cinemachine
{
    /// <summary>
    /// Start and LateUpdate fetch CinemachineCollider with GetComponent, so this attribute makes
    /// Unity add one to the object.
    /// </summary>
    [RequireComponent(typeof(CinemachineCollider))]
    public class DefaultFreeLookCameraModifier : Element
    {
        [SerializeField] private CinemachineFreeLook _freeLook;
        /// <summary>
        /// Stick magnitudes below this count as no input; AxisInput rescales larger ones so the
        /// dead-zone edge maps to 0 and full tilt to 1.
        /// </summary>
        [SerializeField] private float _inputDeadZone = 0.25f;
        /// <summary>
        /// Evaluated at the Y axis value divided by its maximum; the result multiplies _baseFov to
        /// give the target field of view.
        /// </summary>
        [SerializeField] private AnimationCurve _fovCurve;
        /// <summary>
        /// Copied from the latest override; the Out value is the smooth time used to ease back to
        /// the authored rig once the override is removed.
        /// </summary>
        private float _smoothDampSpeedIn;
        private float _smoothDampSpeedOut;
        /// <summary>
        /// Smooth time for rig heights, radii and spline curvature in SmoothAdjustSettings, chosen
        /// each frame by HandleFreeLookSettingsOverride.
        /// </summary>
        private float _currentSmoothDampSpeed;
        /// <summary>
        /// Set when a collision hint is sent; IsCollisionAvoidancePitchValid treats the hint as
        /// valid for _cameraCollisionOrbitHintDuration seconds after it.
        /// </summary>
        private float _lastCameraCollisionTime;
        private CinemachineBasicMultiChannelPerlin _topNoise;
        private CinemachineBasicMultiChannelPerlin _midNoise;
        private CinemachineBasicMultiChannelPerlin _botNoise;
        /// <summary>
        /// Matched case-insensitively against the axis names Cinemachine passes to AxisInput; any
        /// other name gets 0.
        /// </summary>
        private const string _xAxisName = "X_Camera_Axis";
        private const string _yAxisName = "Y_Camera_Axis";
        private NoiseSettings _baseNoiseProfile;
        [SerializeField] private CameraHintController _cameraHintController;

        public CinemachineCollider CinemachineCollider { get; set; }
        /// <summary>
        /// Stamped whenever view input passes the dead zone; LateUpdate sends no collision hint
        /// until _cooldownForCollisionAutoOrbitAfterInput seconds after it.
        /// </summary>
        private float _lastInputTime;
        /// <summary>
        /// Stays null until InitializeCameraModifier runs on the all-scenes-loaded event; Update
        /// and AxisInput return early while it is null.
        /// </summary>
        private CinemachineBrain _brain;
        private CinemachineVirtualCamera _topRig;
        private CinemachineVirtualCamera _middleRig;
        private CinemachineVirtualCamera _bottomRig;
        private CinemachineComposer _topComposer;
        private CinemachineComposer _middleComposer;
        private CinemachineComposer _bottomComposer;
        /// <summary>
        /// Pitch target for the Y recentering check in Update; a Y value more than _yHomeDeadZone
        /// away from it can trigger the low-pitch correction hint.
        /// </summary>
        public float CurrentYAxisHome { get; set; }
        private float _idleLookYAxisSplineValue = 0.2f;
        [SerializeField]
        [TagField]
        private string _playerTag;
        /// <summary>
        /// LayerMask.GetMask reads the tag string as a layer name, so the fade check in
        /// HandleCollidingCamera only finds colliders on a layer with that name.
        /// </summary>
        private LayerMask _playerCollisionMask;
        /// <summary>
        /// Radius of the sphere around the camera used to detect player colliders when deciding
        /// whether to fade the player out.
        /// </summary>
        [SerializeField] private float _disablePlayerMeshRadius;
        /// <summary>
        /// Smooth time used by HandleTranslationalDampingOverride for all three axes; set by
        /// whichever apply or remove call ran last.
        /// </summary>
        private float _translationalDampingOverrideTime;
        private const float _translationalDampingResetTime = 0.25f;
        /// <summary>
        /// SmoothDamp velocity state for the translational damping easing.
        /// </summary>
        private float _curXTranslationalDampSpeed;
        private float _curYTranslationalDampSpeed;
        private float _curZTranslationalDampSpeed;
        /// <summary>
        /// Hint sent from LateUpdate when the collider displaces a rig while the player moves
        /// without camera input.
        /// </summary>
        [SerializeField] private CameraHint _collisionHint;
        [SerializeField] private LookAroundController _lookAroundController;

        [Header("Auto Orbit")] 
        private const float _autoOrbitDefaultDuration = 2.1f;
        [Tooltip("How long it takes to center behind character, lower values result in faster cam orbit/rotation")]
        private const float _autoOrbitFollowPlayerDefaultDuration = 2.1f;
        /// <summary>
        /// Seconds after the last view input during which collisions send no hint.
        /// </summary>
        [SerializeField] private float _cooldownForCollisionAutoOrbitAfterInput = 2f;
        [Tooltip("We want to orbit slower / not at all the closer we get to topdown")]
        [SerializeField] private AnimationCurve _orbitHeightMultiplier;
        [SerializeField] private float _defaultYAxisHome = .4f;
        /// <summary>
        /// World direction the heading bias is steered toward; AutoOrbit turns it into a yaw angle
        /// with SignedAngle from world forward around world up.
        /// </summary>
        private Vector3 _autoOrbitHomeDirection;
        /// <summary>
        /// Degrees; a player facing within this angle of the direction back toward the camera
        /// counts as moving toward it.
        /// </summary>
        private float _movingTowardCameraOrbitDampingRange = 45f;
        private float _biasAngleSmoothDampVelocity;
        private bool _autoOrbitIndependentOfPlayerDirection;
        private bool _autoOrbitIndependentOfPlayerSpeed;
        [SerializeField] private bool _shouldFixHighY;
        [SerializeField] private bool _shouldFixLowY = true;
        [SerializeField] private float _yHomeDeadZone = 0.1f;
        [SerializeField] private float _yRecenterAfterInputDelay = 3f;
        /// <summary>
        /// For this many seconds after a jump, AutoOrbit skips scaling the orbit velocity by player
        /// speed.
        /// </summary>
        private const float _lastJumpSpeedDampCheckDelay = 0.2f;
        /// <summary>
        /// Within this many degrees of the target, AutoOrbit multiplies the orbit time by
        /// _almostOnTargetExtraSmoothTimeFactor to ease the final approach.
        /// </summary>
        private const float _almostOnTargetHeadingOffset = 5f;
        private const float _almostOnTargetExtraSmoothTimeFactor = 2f;
        [SerializeField] private CameraHint _lowPitchCorrectionHint;
        private const float _autoOrbitAfterInputDelayFollowBehind = 4f;
        private const float _autoOrbitAfterInputDelayDefault = 4f;
        /// <summary>
        /// In follow mode, AutoOrbit overwrites the home direction every frame with the player's
        /// movement or facing direction.
        /// </summary>
        private bool _autoOrbitFollowingPlayerDirection;
        private float _lastPlayerFollowDirectionSuccessfullyTargeted;
        private bool _lastPlayerFollowDirectionStillValid;
        /// <summary>
        /// Degrees the follow target may drift from the last reached heading before auto-orbit
        /// resumes.
        /// </summary>
        private float _playerFollowDirectionBufferBeforeAutoOrbitResumes = 27f;
        private const float _playerMovingTowardsCameraDampingFactor = 9f;
        private const float _maxPlayerMovingTowardsCameraDampTime = 15f;
        private const float _playerMovingTowardsCameraExtraDampAngleRange = 10f;
        private const float _playerMovingTowardsCameraDampVelocityFactorMinimum = 0.97f;
        private const float _playerMovingAwayFromHomeDirectionMinimum = 0.7f;
        private float _currentAutoOrbitDuration;
        /// <summary>
        /// Degrees; a heading error below this counts as on target in AutoOrbit.
        /// </summary>
        private const float _onTargetForgiveness = 1f;
        /// <summary>
        /// The default damping values are read from the middle rig in Start; the desired values are
        /// what HandleTranslationalDampingOverride eases toward.
        /// </summary>
        private float _defaultTranslationalXDamping = 1.0f;
        private float _defaultTranslationalYDamping = 1.0f;
        private float _defaultTranslationalZDamping = 1.0f;
        private float _desiredTranslationalXDamping = 1.0f;
        private float _desiredTranslationalYDamping = 1.0f;
        private float _desiredTranslationalZDamping = 1.0f;
        /// <summary>
        /// Upper bound, in degrees per second, on how fast _biasToAdd changes; it drops to 5 * 0.85
        /// = 4.25 while auto-orbit is not adjusting.
        /// </summary>
        private const float _biasAdjustmentAcceleration = 5f;
        private const float _biasAdjustmentDecelerationFactor = 0.85f;
        private float _lastXInputTime;
        private float _lastYInputTime;
        /// <summary>
        /// Yaw added to the heading bias each frame; it eases toward the auto-orbit step instead of
        /// jumping to it.
        /// </summary>
        private float _biasToAdd;
        private bool _adjustBias;
        /// <summary>
        /// Null means the authored rig values apply; read every Update by
        /// HandleFreeLookSettingsOverride.
        /// </summary>
        private RigSettingsOverride _rigSettingsOverride;

        private float _freeLookSettingsOverrideStartTime;
        public RigSettingsOverride RigSettingsOverride => _rigSettingsOverride;
        private float _yAxisRecenterSmoothSpeed;
        /// <summary>
        /// Each rig parameter has a default captured in Start, a desired value written every frame
        /// by HandleFreeLookSettingsOverride or HandleCollidingCamera, and its own SmoothDamp
        /// velocity.
        /// </summary>
        private float _defaultTopRigHeight;
        private float _topRigHeightSmoothVelocity;
        private float _desiredTopRigHeight;
        private float _defaultTopRigRadius;
        private float _topRigRadiusSmoothVelocity;
        private float _desiredTopRigRadius;
        private float _defaultTopRigSoftWidth;
        private float _desiredTopRigSoftWidth;
        private float _topRigSoftWidthSmoothVelocity;
        private float _defaultTopRigSoftHeight;
        private float _desiredTopRigSoftHeight;
        private float _topRigSoftHeightSmoothVelocity;
        private float _defaultTopRigDeadWidth;
        private float _desiredTopRigDeadWidth;
        private float _topRigDeadWidthSmoothVelocity;
        private float _defaultTopRigDeadHeight;
        private float _desiredTopRigDeadHeight;
        private float _topRigDeadHeightSmoothVelocity;
        private float _defaultMiddleRigHeight;
        private float _middleRigHeightSmoothVelocity;
        private float _desiredMiddleRigHeight;
        private float _defaultMiddleRigRadius;
        private float _middleRigRadiusSmoothVelocity;
        private float _desiredMiddleRigRadius;
        private float _defaultMiddleRigSoftWidth;
        private float _desiredMiddleRigSoftWidth;
        private float _middleRigSoftWidthSmoothVelocity;
        private float _defaultMiddleRigSoftHeight;
        private float _desiredMiddleRigSoftHeight;
        private float _middleRigSoftHeightSmoothVelocity;
        private float _defaultMiddleRigDeadWidth;
        private float _desiredMiddleRigDeadWidth;
        private float _middleRigDeadWidthSmoothVelocity;
        private float _defaultMiddleRigDeadHeight;
        private float _desiredMiddleRigDeadHeight;
        private float _middleRigDeadHeightSmoothVelocity;
        private float _defaultBottomRigHeight;
        private float _bottomRigHeightSmoothVelocity;
        private float _desiredBottomRigHeight;
        private float _defaultBottomRigRadius;
        private float _bottomRigRadiusSmoothVelocity;
        private float _desiredBottomRigRadius;
        private float _defaultBottomRigSoftWidth;
        private float _desiredBottomRigSoftWidth;
        private float _bottomRigSoftWidthSmoothVelocity;
        private float _defaultBottomRigSoftHeight;
        private float _desiredBottomRigSoftHeight;
        private float _bottomRigSoftHeightSmoothVelocity;
        private float _defaultBottomRigDeadWidth;
        private float _desiredBottomRigDeadWidth;
        private float _bottomRigDeadWidthSmoothVelocity;
        private float _defaultBottomRigDeadHeight;
        private float _desiredBottomRigDeadHeight;
        private float _bottomRigDeadHeightSmoothVelocity;
        private float _defaultSplineCurvature;
        private float _splineCurvatureSmoothVelocity;
        private float _desiredSplineCurvature;
        /// <summary>
        /// Set to -1 or 1 from the sign of horizontal input when the interpenetration lock engages
        /// with input, or to the bidirectional constant 0 when there is none.
        /// </summary>
        private int _collisionInputLockDirection;
        private const int _collisionBidirectionalInputLock = 0;
        private CameraBounceReaction _cameraBounceReaction;
        /// <summary>
        /// Mirrored to CinemachineTransposer.IsPenetrating at the end of each LateUpdate check.
        /// </summary>
        private bool _isCollisionInputLocked;
        /// <summary>
        /// Kept after AxisInput returns so LateUpdate can read the sign of the horizontal input
        /// when the lock engages.
        /// </summary>
        private Vector2 _viewInput;
        /// <summary>
        /// Below the min distance the composer zones shrink to 0 and above the max they return to
        /// their defaults; between the two they scale linearly.
        /// </summary>
        [SerializeField] private float _deadZoneMinDistance = 3f;
        [SerializeField] private float _deadZoneMaxDistance = 8f;
        [SerializeField] private float _deadZoneSmoothness = 1f;
        /// <summary>
        /// Degrees of field of view changed per second while easing toward the curve target.
        /// </summary>
        private const float _fovZoomSpeed = 40f;
        /// <summary>
        /// Added to the body capsule radius to get the horizontal distance at which the camera
        /// counts as inside the player.
        /// </summary>
        private const float _playerInterpenetrationBuffer = 0.8f;
        /// <summary>
        /// Base vertical field of view; the locked level uses 54 * 1.2 = 64.8.
        /// </summary>
        private const float _baseFov = 54f;
        private float _playerVeryCloseDistance = 0.4f;
        private float _cameraCollisionOrbitHintDuration = 0.85f;
        /// <summary>
        /// Distance from camera to look-at target below which CinemachineTransposer.IsPinned is
        /// set.
        /// </summary>
        private float _playerOffsetToConsiderPinned = 2.5f;
        /// <summary>
        /// Compared with squared velocity, so the player must move faster than 1 unit per second
        /// before a collision hint is sent.
        /// </summary>
        private const float _playerVelSqMagAutoOrbitThreshhold = 1f;
        /// <summary>
        /// Maximum speed, in degrees per second, passed to SmoothDampAngle in AutoOrbit.
        /// </summary>
        private const float _maxAutoOrbitAngularSmoothDampSpeed = 50f;
        private bool _lockFovAtHighEnd;
        private bool _isIdleOverride;
        /// <summary>
        /// Makes an idle override reset the lead offset once; RemoveFreeLookOverride clears it so
        /// the next idle override resets it again.
        /// </summary>
        private bool _resetLead;
        private bool _justExitedIdle;

        /// <summary>
        /// Combined yaw of the heading bias and the player-driven X axis, passed through
        /// CameraManager.GetHeading; auto-orbit compares it with the home angle.
        /// </summary>
        private float _absoluteHeading
        {
            get { return CameraManager.GetHeading(_freeLook.m_Heading.m_Bias + _freeLook.m_XAxis.Value); }
        }

        public void ResetYAxisHome()
        {
            CurrentYAxisHome = _defaultYAxisHome;
        }

        public void SetYAxisHome(float newY)
        {
            CurrentYAxisHome = newY;
        }

        /// <summary>
        /// zeroAxis becomes the home direction. The duration argument is used only when
        /// overrideAutoOrbitDuration is true; otherwise the default for the chosen follow mode
        /// applies. In follow mode, AutoOrbit replaces zeroAxis with the player's direction on its
        /// next run.
        /// </summary>
        public void SetAutoOrbitParameters(Vector3 zeroAxis,
            bool autoOrbitIndependentOfPlayerDirection,
            bool overrideAutoOrbitDuration,
            float autoOrbitDurationOverride = 2.25f,
            bool autoOrbitFollowingPlayerDirection = false,
            bool autoOrbitIndependentOfPlayerSpeed = false)
        {
            // zeroAxis is the axis we want to adjust towards
            _autoOrbitHomeDirection = zeroAxis;
            _currentAutoOrbitDuration = autoOrbitDurationOverride;
            // If the duration override, is overridden with a specified default, revert to default duration.
            if (!overrideAutoOrbitDuration)
            {
                _currentAutoOrbitDuration =
                    autoOrbitFollowingPlayerDirection ? _autoOrbitFollowPlayerDefaultDuration : _autoOrbitDefaultDuration;
            }
            _autoOrbitIndependentOfPlayerDirection = autoOrbitIndependentOfPlayerDirection;
            _autoOrbitFollowingPlayerDirection = autoOrbitFollowingPlayerDirection;
            _autoOrbitIndependentOfPlayerSpeed = autoOrbitIndependentOfPlayerSpeed;
        }

        /// <summary>
        /// Restores world-forward home and player-dependent orbiting; follow mode comes from the
        /// active level settings and is off when no configuration is loaded.
        /// </summary>
        public void ResetAutoOrbitParameters()
        {
            _autoOrbitHomeDirection = Vector3.forward;
            _autoOrbitIndependentOfPlayerDirection = false;
            _autoOrbitIndependentOfPlayerSpeed = false;
            var shouldFollowPlayerDirection = false;
            if (GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null)
            {
                shouldFollowPlayerDirection =
                    GameConfiguration.Instance.ActiveLevelSettings.AutoOrbitFollowsPlayerDirection;
            }

            _autoOrbitFollowingPlayerDirection = shouldFollowPlayerDirection;
            _currentAutoOrbitDuration =
                shouldFollowPlayerDirection ? _autoOrbitFollowPlayerDefaultDuration : _autoOrbitDefaultDuration;
        }

        /// <summary>
        /// ResetPositionOnSpline clears the bias, so it must run before the new heading is written
        /// or the heading would be lost.
        /// </summary>
        public void SnapOrbitToHeading(float absoluteHeading)
        {
            ResetPositionOnSpline();
            _freeLook.m_Heading.m_Bias = absoluteHeading;
        }

        public float GetMaxTargetTrackerZPos()
        {
            return _cameraHintController.GetMaxTargetTrackerZPos();
        }

        /// <summary>
        /// Subscribes before the scenes finish loading so the brain reference arrives as soon as
        /// the event fires.
        /// </summary>
        private void Awake()
        {
            GameConfiguration.OnAllScenesLoaded += InitializeCameraModifier;
        }

        /// <summary>
        /// Unsubscribes so the static event does not keep calling a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= InitializeCameraModifier;
        }

        private void Start()
        {
            // Locks the field of view at its high end when the internal level name equals this
            // string.
            _lockFovAtHighEnd = GameScenesInterface.InternalLevelName == "GI_SunburnMaze_01";
            // Replaces Cinemachine's global input delegate, so every Cinemachine axis read now
            // goes through AxisInput.
            CinemachineCore.GetInputAxis = AxisInput;
            _cameraBounceReaction = GetComponent<CameraBounceReaction>();

            // The bounce handler is registered only when CameraBounceReaction exists, because
            // OnBounceInteraction calls it without a null check.
            if (_cameraBounceReaction != null)
            {
                Events.RegisterEventHandler<BounceInteractionEvent>(OnBounceInteraction);
            }

            // FreeLook orbit 0 is the top rig, 1 the middle and 2 the bottom. These authored
            // values are the defaults HandleFreeLookSettingsOverride eases back to.
            _defaultTopRigHeight = _freeLook.m_Orbits[0].m_Height;
            _defaultMiddleRigHeight = _freeLook.m_Orbits[1].m_Height;
            _defaultBottomRigHeight = _freeLook.m_Orbits[2].m_Height;

            _defaultTopRigRadius = _freeLook.m_Orbits[0].m_Radius;
            _defaultMiddleRigRadius = _freeLook.m_Orbits[1].m_Radius;
            _defaultBottomRigRadius = _freeLook.m_Orbits[2].m_Radius;
            _defaultSplineCurvature = _freeLook.m_SplineCurvature;
            // Damping defaults come from the middle rig only, yet
            // HandleTranslationalDampingOverride writes them to both the middle and top rigs.
            _defaultTranslationalXDamping = _freeLook.GetRig(1).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_XDamping;
            _defaultTranslationalYDamping = _freeLook.GetRig(1).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_YDamping;
            _defaultTranslationalZDamping = _freeLook.GetRig(1).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_ZDamping;       
                                         
            _topRig = _freeLook.GetRig(0);
                                          
            _middleRig = _freeLook.GetRig(1);
            _bottomRig = _freeLook.GetRig(2);
            _topComposer = _topRig.GetCinemachineComponent<CinemachineComposer>();
            _middleComposer = _middleRig.GetCinemachineComponent<CinemachineComposer>();
            _bottomComposer = _bottomRig.GetCinemachineComponent<CinemachineComposer>();
                                          
            _topNoise = _topRig.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            _midNoise = _middleRig.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            _botNoise = _bottomRig.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            // These authored zone sizes are the full-size values that HandleCollidingCamera scales
            // down near the player.
            _defaultTopRigSoftWidth = _topComposer.m_SoftZoneWidth;
            _defaultTopRigSoftHeight = _topComposer.m_SoftZoneHeight;
            _defaultTopRigDeadWidth = _topComposer.m_DeadZoneWidth;
            _defaultTopRigDeadHeight = _topComposer.m_DeadZoneHeight;
                                          
            _defaultMiddleRigSoftWidth = _middleComposer.m_SoftZoneWidth;
            _defaultMiddleRigSoftHeight = _middleComposer.m_SoftZoneHeight;
            _defaultMiddleRigDeadWidth = _middleComposer.m_DeadZoneWidth;
            _defaultMiddleRigDeadHeight = _middleComposer.m_DeadZoneHeight;
                                          
            _defaultBottomRigSoftWidth = _bottomComposer.m_SoftZoneWidth;
            _defaultBottomRigSoftHeight = _bottomComposer.m_SoftZoneHeight;
            _defaultBottomRigDeadWidth = _bottomComposer.m_DeadZoneWidth;
            _defaultBottomRigDeadHeight = _bottomComposer.m_DeadZoneHeight;
            CinemachineCollider = GetComponent<CinemachineCollider>();

            // Adds or removes the layer named "Default" from the collider's collision mask, as the
            // level setting decides; nothing changes without level settings.
            if (GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null)
            {
                if (!GameConfiguration.Instance.ActiveLevelSettings.CameraCollidesWithDefault)
                {
                    CinemachineCollider.m_CollideAgainst &= ~(1 << LayerMask.NameToLayer("Default"));
                } 
                else
                {
                    CinemachineCollider.m_CollideAgainst |= 1 << LayerMask.NameToLayer("Default");
                }
            }

            _playerCollisionMask = LayerMask.GetMask(_playerTag);

            ResetAutoOrbitParameters();
            // Stores the top rig's noise profile as the base profile.
            _baseNoiseProfile = _topNoise.m_NoiseProfile;
            CurrentYAxisHome = _defaultYAxisHome;
            _autoOrbitHomeDirection = Vector3.forward;
            _biasAngleSmoothDampVelocity = 0f;
            var shouldFollowPlayerDirection = false;
            if (GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null)
            {
                shouldFollowPlayerDirection =
                    GameConfiguration.Instance.ActiveLevelSettings.AutoOrbitFollowsPlayerDirection;
                _autoOrbitFollowingPlayerDirection = shouldFollowPlayerDirection;
                _currentAutoOrbitDuration =
                    shouldFollowPlayerDirection ? _autoOrbitFollowPlayerDefaultDuration : _autoOrbitDefaultDuration;
            }
        }

        /// <summary>
        /// Only bounces stronger than the reaction's threshold move the camera.
        /// </summary>
        private void OnBounceInteraction(BounceInteractionEvent e)
        {
            if (e.Force.magnitude > CameraBounceReaction.StrongBounceForceThreshold)
            {
                _cameraBounceReaction.DoBounceReaction(e);
            }
        }

        /// <summary>
        /// Cinemachine calls this once per axis name. In order, it returns 0 when there is no
        /// player, no brain, the player is dead, the level disables input, or look-around is
        /// active; look-around rotates the camera itself. Otherwise it returns the dead-zoned,
        /// inverted and rescaled stick value for the matching axis.
        /// </summary>
        public float AxisInput(string axisName)
        {
            var playerController = PlayerController.Instance;

            // Cleared before any early return, so the flag is true only when a matching axis
            // returned input on this call.
            CinemachineTransposer.HasInput = false;

            if (playerController == null)
            {
                return 0f;
            }

            if (_brain == null)
            {
                return 0f;
            }

            if (playerController.IsDead)
            {
                return 0f;
            }

            if (GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null && GameConfiguration.Instance.ActiveLevelSettings.NoInputCinemachine)
            {
                return 0f;
            }

            if (_lookAroundController.IsActive)
            {
                _lookAroundController.HandleRotation();
                return 0f;
            }

            // Computed before the dead-zone check so IsPinned stays current even on frames without
            // input.
            var distanceToPlayer = (_freeLook.LookAt.position - _brain.transform.position).magnitude;
            // Prevent camera roll from getting diverged by its distance from the player when very close to him
            CinemachineTransposer.IsPinned = distanceToPlayer < _playerOffsetToConsiderPinned;

            _viewInput = new Vector2(playerController.Input.ViewInput.x, playerController.Input.ViewInput.y);

            // Idle sticks return here, leaving _lastInputTime and heading recentering untouched.
            if (_viewInput.magnitude < _inputDeadZone)
            {
                _viewInput = Vector2.zero;
                return 0.0f;
            }

            if (PersistentSettings.Instance.HorizontalCameraInputInverted) _viewInput.x *= -1;
            if (PersistentSettings.Instance.VerticalCameraInputInverted) _viewInput.y *= -1;

            // Any real input switches off Cinemachine's heading recentering; nothing in this
            // method turns it back on.
            _freeLook.m_RecenterToTargetHeading.m_enabled = false;
            _lastInputTime = Time.time;

            if (_viewInput.magnitude < _inputDeadZone)
            {
                _viewInput = Vector2.zero;
            } else
            {
                // Keeps the direction and removes the dead zone from the length; with a dead zone
                // of 0.25, a magnitude of 0.625 becomes (0.625 - 0.25) / 0.75 = 0.5, and a full 1
                // stays 1.
                _viewInput = _viewInput.normalized * ((_viewInput.magnitude - _inputDeadZone) / (1 - _inputDeadZone));
            }

            if (String.Compare(axisName, _xAxisName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                _lastXInputTime = Time.time;
                CinemachineTransposer.HasInput = true;
                // Yaw input is scaled by the camera's horizontal distance from the player, clamped
                // to 0..1: at 0.5 units the player turns at half speed, and at 1 unit or more at
                // full speed.
                var distanceMultiplierOnInput = Mathf.Clamp01(Vector3.Magnitude(Vector3.ProjectOnPlane(_brain.transform.position - playerController.transform.position, Vector3.up)));
                return _viewInput.x * distanceMultiplierOnInput;
            }

            if (String.Compare(axisName, _yAxisName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                _lastYInputTime = Time.time;
                CinemachineTransposer.HasInput = true;
                return _viewInput.y;
            }

            return 0;
        }

        /// <summary>
        /// A null argument is ignored. The settings are stored here and applied by
        /// HandleFreeLookSettingsOverride on the next Update.
        /// </summary>
        public void OverrideFreeLookSettings(RigSettingsOverride settings, bool isIdleOverride = false)
        {
            if (settings == null)
            {
                return;
            }

            if (!_resetLead && isIdleOverride)
            {
                _resetLead = true;
                CameraManager.Instance.GetFlatScreenCamera().ResetLeadOffset(true);
            }

            _rigSettingsOverride = settings;
            _freeLookSettingsOverrideStartTime = Time.time;
            _isIdleOverride = isIdleOverride;
            // The Out smoothing time is kept after RemoveFreeLookOverride and governs the return
            // to defaults.
            _smoothDampSpeedIn = settings.SmoothDampSpeedIn;
            _smoothDampSpeedOut = settings.SmoothDampSpeedOut;
        }

        /// <summary>
        /// Clearing the override makes the next Update ease every rig value back to its authored
        /// default.
        /// </summary>
        public void RemoveFreeLookOverride()
        {
            _resetLead = false;
            _rigSettingsOverride = null;
            if (_isIdleOverride)
            {
                _justExitedIdle = true;
            }
            _isIdleOverride = false;
        }

        /// <summary>
        /// Chooses each frame's desired rig shape and smoothing time. With an override, spline
        /// curvature changes only when the override asks for it and otherwise keeps its previous
        /// desired value. Without one, everything targets the defaults at the last override's Out
        /// speed. Before any override that speed is 0, which Mathf.SmoothDamp raises to its tiny
        /// minimum, so values sit at their defaults.
        /// </summary>
        private void HandleFreeLookSettingsOverride()
        {
            if (_rigSettingsOverride != null)
            {
                _desiredTopRigHeight = _rigSettingsOverride.TopRigHeight;
                _desiredMiddleRigHeight = _rigSettingsOverride.MiddleRigHeight;
                _desiredBottomRigHeight = _rigSettingsOverride.BottomRigHeight;
                _desiredTopRigRadius = _rigSettingsOverride.TopRigRadius;
                _desiredMiddleRigRadius = _rigSettingsOverride.MiddleRigRadius;
                _desiredBottomRigRadius = _rigSettingsOverride.BottomRigRadius;
                _currentSmoothDampSpeed = _rigSettingsOverride.SmoothDampSpeedIn;

                if (_rigSettingsOverride.OverrideSplineCurvature)
                {
                    _desiredSplineCurvature = _rigSettingsOverride.SplineCurvature;
                }            
            }
            else
            {
                if (_justExitedIdle)
                {
                    _justExitedIdle = false;
                }

                _desiredTopRigHeight = _defaultTopRigHeight;
                _desiredMiddleRigHeight = _defaultMiddleRigHeight;
                _desiredBottomRigHeight = _defaultBottomRigHeight;      
                                              
                _desiredTopRigRadius = _defaultTopRigRadius;
                _desiredMiddleRigRadius = _defaultMiddleRigRadius;
                _desiredBottomRigRadius = _defaultBottomRigRadius;
                _currentSmoothDampSpeed = _smoothDampSpeedOut;
                _desiredSplineCurvature = _defaultSplineCurvature;
            }
        }

        /// <summary>
        /// Only axes whose mask component is positive change, to damping times that component. For
        /// example, damping 2 with mask (1, 0, 0.5) gives X 2 and Z 1 and leaves Y as it was. The
        /// smoothing time applies to all three axes.
        /// </summary>
        public void ApplyTranslationalDampingOverride(float damping, float smoothDampTime, Vector3 directionMask)
        {
            _translationalDampingOverrideTime = smoothDampTime;
            if (directionMask.x > 0)
            {
                _desiredTranslationalXDamping = damping * directionMask.x;
            }
            if (directionMask.y > 0)
            {
                _desiredTranslationalYDamping = damping * directionMask.y;
            }
            if (directionMask.z > 0)
            {
                _desiredTranslationalZDamping = damping * directionMask.z;
            }
        }

        /// <summary>
        /// Returns all three axes to the middle rig's authored damping over 0.25 seconds.
        /// </summary>
        public void RemoveTranslationalDampingOverride()
        {
            _translationalDampingOverrideTime = _translationalDampingResetTime;
            _desiredTranslationalXDamping = _defaultTranslationalXDamping;
            _desiredTranslationalYDamping = _defaultTranslationalYDamping;
            _desiredTranslationalZDamping = _defaultTranslationalZDamping;
        }

        /// <summary>
        /// Yaw goes back to zero bias and zero axis value, and pitch to the default home, not to
        /// CurrentYAxisHome.
        /// </summary>
        public void ResetPositionOnSpline()
        {
            _freeLook.m_Heading.m_Bias = 0f;
            _freeLook.m_XAxis.Value = 0f;
            _freeLook.m_YAxis.Value = _defaultYAxisHome;
        }

        /// <summary>
        /// Eases the middle and top rigs' orbital transposer damping toward the desired values;
        /// Max(…, 0) keeps any SmoothDamp overshoot from going negative. The bottom rig is not
        /// touched.
        /// </summary>
        private void HandleTranslationalDampingOverride()
        {
            // Middle
            _freeLook.GetRig(1).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_XDamping = Mathf.Max(
                Mathf.SmoothDamp(_freeLook.GetRig(1).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_XDamping,
                    _desiredTranslationalXDamping, ref _curXTranslationalDampSpeed, _translationalDampingOverrideTime), 0);

            _freeLook.GetRig(1).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_YDamping = Mathf.Max(
                Mathf.SmoothDamp(_freeLook.GetRig(1).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_YDamping,
                    _desiredTranslationalYDamping, ref _curYTranslationalDampSpeed, _translationalDampingOverrideTime), 0);

            _freeLook.GetRig(1).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_ZDamping = Mathf.Max(
                Mathf.SmoothDamp(_freeLook.GetRig(1).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_ZDamping,
                    _desiredTranslationalZDamping, ref _curZTranslationalDampSpeed, _translationalDampingOverrideTime), 0);

            // Top
            _freeLook.GetRig(0).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_XDamping = Mathf.Max(
                Mathf.SmoothDamp(_freeLook.GetRig(0).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_XDamping,
                    _desiredTranslationalXDamping, ref _curXTranslationalDampSpeed, _translationalDampingOverrideTime), 0);

            _freeLook.GetRig(0).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_YDamping = Mathf.Max(
                Mathf.SmoothDamp(_freeLook.GetRig(0).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_YDamping,
                    _desiredTranslationalYDamping, ref _curYTranslationalDampSpeed, _translationalDampingOverrideTime), 0);

            _freeLook.GetRig(0).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_ZDamping = Mathf.Max(
                Mathf.SmoothDamp(_freeLook.GetRig(0).GetCinemachineComponent<CinemachineOrbitalTransposer>().m_ZDamping,
                    _desiredTranslationalZDamping, ref _curZTranslationalDampSpeed, _translationalDampingOverrideTime), 0);
        }

        /// <summary>
        /// True when the collider pushed any of the three rigs this frame.
        /// </summary>
        private bool CameraColliding
        {
            get
            {
                return CinemachineCollider.CameraWasDisplaced(_bottomRig)
                       || CinemachineCollider.CameraWasDisplaced(_middleRig)
                       || CinemachineCollider.CameraWasDisplaced(_topRig);
            }
        }

        /// <summary>
        /// Scales every composer soft and dead zone by the camera's horizontal distance to the
        /// player. With min 3 and max 8, a distance of 5.5 gives 0.5 and so half-size zones, while
        /// 3 or less gives 0, so the composer tracks the target tightly. It then fades the player
        /// out when a displaced camera overlaps player colliders, and releases the fade on every
        /// other frame.
        /// </summary>
        private void HandleCollidingCamera()
        {
            var distToPlayer = Vector3.Magnitude(Vector3.ProjectOnPlane(_brain.transform.position - PlayerController.Instance.transform.position, Vector3.up));
            var lerpValue = Mathf.Clamp01((distToPlayer - _deadZoneMinDistance) 
                            / (_deadZoneMaxDistance - _deadZoneMinDistance));
            _desiredTopRigSoftWidth = Mathf.Lerp(0, _defaultTopRigSoftWidth, lerpValue);
            _desiredTopRigSoftHeight = Mathf.Lerp(0, _defaultTopRigSoftHeight, lerpValue);
            _desiredTopRigDeadWidth = Mathf.Lerp(0, _defaultTopRigDeadWidth, lerpValue);
            _desiredTopRigDeadHeight = Mathf.Lerp(0, _defaultTopRigDeadHeight, lerpValue);
                                      
            _desiredMiddleRigSoftWidth = Mathf.Lerp(0, _defaultMiddleRigSoftWidth, lerpValue);
            _desiredMiddleRigSoftHeight = Mathf.Lerp(0, _defaultMiddleRigSoftHeight, lerpValue);
            _desiredMiddleRigDeadWidth = Mathf.Lerp(0, _defaultMiddleRigDeadWidth, lerpValue);
            _desiredMiddleRigDeadHeight = Mathf.Lerp(0, _defaultMiddleRigDeadHeight, lerpValue);
                                      
            _desiredBottomRigSoftWidth = Mathf.Lerp(0, _defaultBottomRigSoftWidth, lerpValue);
            _desiredBottomRigSoftHeight = Mathf.Lerp(0, _defaultBottomRigSoftHeight, lerpValue);
            _desiredBottomRigDeadWidth = Mathf.Lerp(0, _defaultBottomRigDeadWidth, lerpValue);
            _desiredBottomRigDeadHeight = Mathf.Lerp(0, _defaultBottomRigDeadHeight, lerpValue);

            if (CameraColliding)
            {
                var numberOfPlayerCollisionsFound = Physics.OverlapSphere(_brain.transform.position, _disablePlayerMeshRadius, _playerCollisionMask).Length;
                if (numberOfPlayerCollisionsFound > 0)
                {
                    PlayerController.Instance.VisualController.RequestFadeOut(this);

                    // Returning here skips the release below, so the fade request stays active
                    // while the overlap lasts.
                    return;
                }
            }

            PlayerController.Instance.VisualController.ReleaseFadeOut(this);
        }

        /// <summary>
        /// Must run after the Handle methods in Update, since it eases the live rig toward the
        /// values they just wrote. Rig shape uses the override smooth time and composer zones use
        /// _deadZoneSmoothness.
        /// </summary>
        private void SmoothAdjustSettings()
        {
            _freeLook.m_Orbits[0].m_Height = Mathf.SmoothDamp(_freeLook.m_Orbits[0].m_Height, _desiredTopRigHeight,
                ref _topRigHeightSmoothVelocity, _currentSmoothDampSpeed);
            _freeLook.m_Orbits[1].m_Height = Mathf.SmoothDamp(_freeLook.m_Orbits[1].m_Height, _desiredMiddleRigHeight,
                ref _middleRigHeightSmoothVelocity, _currentSmoothDampSpeed);
            _freeLook.m_Orbits[2].m_Height = Mathf.SmoothDamp(_freeLook.m_Orbits[2].m_Height, _desiredBottomRigHeight,
                ref _bottomRigHeightSmoothVelocity, _currentSmoothDampSpeed);
                                         
            _freeLook.m_Orbits[0].m_Radius = Mathf.SmoothDamp(_freeLook.m_Orbits[0].m_Radius, _desiredTopRigRadius,
                ref _topRigRadiusSmoothVelocity, _currentSmoothDampSpeed);
            _freeLook.m_Orbits[1].m_Radius = Mathf.SmoothDamp(_freeLook.m_Orbits[1].m_Radius, _desiredMiddleRigRadius,
                ref _middleRigRadiusSmoothVelocity, _currentSmoothDampSpeed);
            _freeLook.m_Orbits[2].m_Radius = Mathf.SmoothDamp(_freeLook.m_Orbits[2].m_Radius, _desiredBottomRigRadius,
                ref _bottomRigRadiusSmoothVelocity, _currentSmoothDampSpeed);


            _freeLook.m_SplineCurvature = Mathf.SmoothDamp(_freeLook.m_SplineCurvature, _desiredSplineCurvature,
                ref _splineCurvatureSmoothVelocity, _currentSmoothDampSpeed);

            _topComposer.m_SoftZoneWidth = Mathf.SmoothDamp(_topComposer.m_SoftZoneWidth, _desiredTopRigSoftWidth,
                ref _topRigSoftWidthSmoothVelocity, _deadZoneSmoothness);
            _topComposer.m_SoftZoneHeight = Mathf.SmoothDamp(_topComposer.m_SoftZoneHeight, _desiredTopRigSoftHeight,
                ref _topRigSoftHeightSmoothVelocity, _deadZoneSmoothness);
            _topComposer.m_DeadZoneWidth = Mathf.SmoothDamp(_topComposer.m_DeadZoneWidth, _desiredTopRigDeadWidth,
                ref _topRigDeadWidthSmoothVelocity, _deadZoneSmoothness);
            _topComposer.m_DeadZoneHeight = Mathf.SmoothDamp(_topComposer.m_DeadZoneHeight, _desiredTopRigDeadHeight,
                ref _topRigDeadHeightSmoothVelocity, _deadZoneSmoothness);

            _middleComposer.m_SoftZoneWidth = Mathf.SmoothDamp(_middleComposer.m_SoftZoneWidth,
                _desiredMiddleRigSoftWidth, ref _middleRigSoftWidthSmoothVelocity, _deadZoneSmoothness);
            _middleComposer.m_SoftZoneHeight = Mathf.SmoothDamp(_middleComposer.m_SoftZoneHeight,
                _desiredMiddleRigSoftHeight, ref _middleRigSoftHeightSmoothVelocity, _deadZoneSmoothness);
            _middleComposer.m_DeadZoneWidth = Mathf.SmoothDamp(_middleComposer.m_DeadZoneWidth,
                _desiredMiddleRigDeadWidth, ref _middleRigDeadWidthSmoothVelocity, _deadZoneSmoothness);
            _middleComposer.m_DeadZoneHeight = Mathf.SmoothDamp(_middleComposer.m_DeadZoneHeight,
                _desiredMiddleRigDeadHeight, ref _middleRigDeadHeightSmoothVelocity, _deadZoneSmoothness);

            _bottomComposer.m_SoftZoneWidth = Mathf.SmoothDamp(_bottomComposer.m_SoftZoneWidth,
                _desiredBottomRigSoftWidth, ref _bottomRigSoftWidthSmoothVelocity, _deadZoneSmoothness);
            _bottomComposer.m_SoftZoneHeight = Mathf.SmoothDamp(_bottomComposer.m_SoftZoneHeight,
                _desiredBottomRigSoftHeight, ref _bottomRigSoftHeightSmoothVelocity, _deadZoneSmoothness);
            _bottomComposer.m_DeadZoneWidth = Mathf.SmoothDamp(_bottomComposer.m_DeadZoneWidth,
                _desiredBottomRigDeadWidth, ref _bottomRigDeadWidthSmoothVelocity, _deadZoneSmoothness);
            _bottomComposer.m_DeadZoneHeight = Mathf.SmoothDamp(_bottomComposer.m_DeadZoneHeight,
                _desiredBottomRigDeadHeight, ref _bottomRigDeadHeightSmoothVelocity, _deadZoneSmoothness);
        }

        /// <summary>
        /// Gives the ±1 direction for the auto-orbit step. Every branch returns Mathf.Sign of the
        /// delta: heading 30 to target -10 gives delta -40, and -1 is returned. Heading -30 to
        /// target 10 gives 40, and 1 is returned. A zero sign counts as 1.
        /// </summary>
        private float GetNormalizedBiasVelocity()
        {
            // This is a little heavy lifting to figure out what direction to adjust the heading to target our desired angle
            var angleToRotateBiasTo = Vector3.SignedAngle(Vector3.forward, _autoOrbitHomeDirection, Vector3.up);
            var deltaAngleFromBiasToRotateTowards = Mathf.DeltaAngle(_absoluteHeading, angleToRotateBiasTo);
            if (Mathf.Sign(_absoluteHeading) == Mathf.Sign(deltaAngleFromBiasToRotateTowards))
            {
                return Mathf.Sign(_absoluteHeading);
            }
            else if (Mathf.Sign(_absoluteHeading) < 0)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Steers the heading bias toward the home direction when no recent input, idle behaviour
        /// or standing still blocks it. It returns true when the bias changed this frame. While the
        /// X axis does not wrap, the bias is held at 0.
        /// </summary>
        private bool AutoOrbit()
        {
            if (TimeController.IsGamePaused())
            {
                return false;
            }

            if (CameraManager.DebugManualControlOverride)
            {
                return false;
            }

            var playerController = PlayerController.Instance;
            if (playerController == null)
            {
                return false;
            }

            if (!_freeLook.m_XAxis.m_Wrap)
            {
                _freeLook.m_Heading.m_Bias = 0.0f;
                return false;
            }

            var calculatedAutoOrbitTime = _currentAutoOrbitDuration;
            // This is a little heavy lifting to figure out what direction to adjust the heading to target our desired angle
            var angleToRotateBiasTo = Vector3.SignedAngle(Vector3.forward, _autoOrbitHomeDirection, Vector3.up);
            // Absolute heading error in degrees, from 0 to 180.
            var deltaAngleFromBiasToRotateTowards = Mathf.Abs(Mathf.DeltaAngle(_absoluteHeading, angleToRotateBiasTo));
            // Sometimes the desired angle isn't exactly ideal, but it is close enough. 
            var almostOnTargetTolerance = Mathf.Abs(deltaAngleFromBiasToRotateTowards) <  _onTargetForgiveness;
            var shouldIgnorePlayerInputDelay = _autoOrbitFollowingPlayerDirection ? _autoOrbitAfterInputDelayFollowBehind : _autoOrbitAfterInputDelayDefault;
            // True for 4 seconds after the last horizontal input in both modes.
            var isStillBiasingFromInput = (Time.time - _lastXInputTime < shouldIgnorePlayerInputDelay);
            // When we manage to reach our target tolerance, if we're auto following the player's direction, we set this to true
            // so we know where the player last was. Later we want to account for quick turns about around, so we account for how close
            // the player turned to it's last direction
            if (almostOnTargetTolerance && _autoOrbitFollowingPlayerDirection)
            {
                _lastPlayerFollowDirectionStillValid = true;
                _lastPlayerFollowDirectionSuccessfullyTargeted = angleToRotateBiasTo;
            }
            // If we're following the player's direction, we account for the last time we managed to bias towards them. This allows
            // quick turns about to still smoothly re-adjust behind the character while keeping our buffer in check.
            _lastPlayerFollowDirectionStillValid = 
                _autoOrbitFollowingPlayerDirection
                && (Mathf.Abs(angleToRotateBiasTo - _lastPlayerFollowDirectionSuccessfullyTargeted) 
                    < _playerFollowDirectionBufferBeforeAutoOrbitResumes) 
                    && _lastPlayerFollowDirectionStillValid;
            // Main Override #1
            // We want to adjust bias if:
            // 1. We've not touched the input for at least X seconds.
            // 2. The last time we managed to adjust towards the player's direction, was in Y buffer amount. 
            _adjustBias = !isStillBiasingFromInput && !_lastPlayerFollowDirectionStillValid;

            // Main Override #2
            // Always flag no adjust bias when we are busy with any idle behavior.
            if (_isIdleOverride || !_brain.IsLive(_freeLook))
            {
                _adjustBias = false;
            }

            var cameraForwardXZ = _brain.transform.forward;
            // Flattened negative camera forward points from the camera toward itself from the
            // player's view; a small angle to the player's forward means the player faces the
            // camera.
            var playerForwardXZ = -Vector3.ProjectOnPlane(cameraForwardXZ, playerController.transform.up);
            var playerAngularDeltaFromBrain = Vector3.Angle(playerForwardXZ, playerController.transform.forward);

            // We want to modify the smooth time (via smoothangular's delta) if the player is heading in towards the camera
            // This way we can speed up the process of aligning the desired heading behind the player while staying in sight
            // Check if the player is moving towards the camera. It's a sight check.
            var isPlayerMovingTowardsCamera =
                playerAngularDeltaFromBrain < _movingTowardCameraOrbitDampingRange 
                                              && (_autoOrbitFollowingPlayerDirection || !_autoOrbitIndependentOfPlayerDirection);

            if (isPlayerMovingTowardsCamera)
            {
                // With the default duration 2.1 and factor 9, the time is 18.9 - 9 * clamp01(angle
                // / 45). At 0 degrees that is 18.9, clamped to 15; at 22.5 it is 14.4; at 45 it is
                // 9.9. A longer smooth time orbits more slowly.
                calculatedAutoOrbitTime = Mathf.Clamp(_currentAutoOrbitDuration * _playerMovingTowardsCameraDampingFactor
                                                      - _playerMovingTowardsCameraDampingFactor 
                                                      * Mathf.Clamp01(playerAngularDeltaFromBrain / _movingTowardCameraOrbitDampingRange),
                    1.0f, _maxPlayerMovingTowardsCameraDampTime);
                // Extra Damping to target the heading bias towards the player, slowing the camera down 
                if (playerAngularDeltaFromBrain < _playerMovingTowardsCameraExtraDampAngleRange)
                {
                    // Angles here are under 10, so angle / 45 is below 0.23 and the clamp always
                    // returns 0.97, trimming the velocity by 3 percent each frame.
                    _biasAngleSmoothDampVelocity *= Mathf.Clamp(playerAngularDeltaFromBrain / _movingTowardCameraOrbitDampingRange,
                        _playerMovingTowardsCameraDampVelocityFactorMinimum, 1.0f);
                }
            }

            var playerVelocity = playerController.Velocity;
            // Only horizontal speed counts toward the orbit checks.
            playerVelocity.y = 0;
            if (!_autoOrbitIndependentOfPlayerSpeed)
            {
                // Signifies if the player has moved from idle to triggered walking
                if (!playerVelocity.ExceedsNominalMagnitude())
                {
                    _adjustBias = false;
                }
                if (Time.time - playerController.LastJump > _lastJumpSpeedDampCheckDelay)
                {
                    // More than 0.2 seconds after a jump, velocity is scaled by the fraction of
                    // walk speed; at half walk speed it is halved each frame.
                    var playerRelativeSpeed = Mathf.Clamp01(playerVelocity.magnitude / PlayerController.Instance.WalkSpeed);
                    _biasAngleSmoothDampVelocity *= playerRelativeSpeed;
                }
            }

            if (_autoOrbitFollowingPlayerDirection)
            {
                // Moving players define home by their horizontal movement direction, and standing
                // ones by their facing.
                var playerBodyRotOnBias = playerVelocity.ExceedsNominalMagnitude()
                    ? playerVelocity.normalized
                    : playerController.transform.forward;
                _autoOrbitHomeDirection = playerBodyRotOnBias;
            }

            _biasAngleSmoothDampVelocity *= _orbitHeightMultiplier.Evaluate(_freeLook.m_YAxis.Value);
            if (!_autoOrbitIndependentOfPlayerDirection && !_autoOrbitIndependentOfPlayerSpeed)
            {
                //The away from Home Direction Damping is used in the case where the home direction orientation is different from the player's movement direction.
                var playerOrientationRelativeToHome =
                    Vector3.Dot(_autoOrbitHomeDirection, playerController.transform.forward);
                // Facing home gives a dot of 1 and a multiplier of 1.0; facing sideways or away
                // gives 0.7.
                var awayFromHomeDirectionSpeedMultiplier = Mathf.Clamp(_playerMovingAwayFromHomeDirectionMinimum + .3f * Mathf.Clamp01(playerOrientationRelativeToHome),
                    _playerMovingAwayFromHomeDirectionMinimum, 1f);
                _biasAngleSmoothDampVelocity *= awayFromHomeDirectionSpeedMultiplier;
            }

            if (deltaAngleFromBiasToRotateTowards < _almostOnTargetHeadingOffset)
            {
                // This replaces the toward-camera time, so within 5 degrees the time is 2.1 * 2 =
                // 4.2 with defaults.
                calculatedAutoOrbitTime = _currentAutoOrbitDuration * _almostOnTargetExtraSmoothTimeFactor;
            }

            // Damps the absolute error toward 0 at up to 50 degrees per second; the size of this
            // frame's step becomes the wanted bias change.
            var newYawBiasWithoutInput = Mathf.SmoothDampAngle(deltaAngleFromBiasToRotateTowards, 0, ref _biasAngleSmoothDampVelocity, calculatedAutoOrbitTime, _maxAutoOrbitAngularSmoothDampSpeed, Time.deltaTime);
            var autoAdjustMagnitude = Mathf.Abs(newYawBiasWithoutInput - deltaAngleFromBiasToRotateTowards);

            // Should we -adjust the bias, then do so.
            if (!_adjustBias)
            {
                autoAdjustMagnitude = 0;
                if (isStillBiasingFromInput)
                {
                    _biasAngleSmoothDampVelocity = 0;
                    _biasToAdd = 0f;
                }
            }

            // _acceleration is the adjust bias speed (or a speed in which to go towards our bias target).
            // if we don't meet our conditions to adjust the bias, we lower the acceleration speed.
            var acceleration = _biasAdjustmentAcceleration;
            if (!_adjustBias)
            {
                acceleration *= _biasAdjustmentDecelerationFactor;
            }

            // Apply our adjustments!
            _biasToAdd = Mathf.MoveTowardsAngle(_biasToAdd, autoAdjustMagnitude * GetNormalizedBiasVelocity(),
                acceleration * Time.deltaTime);

            // Meh, if our bias is almost at zero, it's not worth saying we're adjusting anything. 
            if (Mathf.Abs(_biasToAdd) > Mathf.Epsilon)
            {
                _freeLook.m_Heading.m_Bias += _biasToAdd;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passed with the collision hint as its validity check: the hint holds for 0.85 seconds
        /// after the collision and only while there is no camera input.
        /// </summary>
        private bool IsCollisionAvoidancePitchValid()
        {
            var isValid = (Time.time < _lastCameraCollisionTime + _cameraCollisionOrbitHintDuration)
                && !CinemachineTransposer.HasInput;
            return isValid;
        }

        /// <summary>
        /// Uses the IsPinned value AxisInput set this frame. While pinned, the camera locks input
        /// when it is not above the top of the player's capsule and is horizontally within body
        /// radius + 0.8 of its centre. The lock direction is taken only as the lock engages and is
        /// then held.
        /// </summary>
        private void LateUpdate()
        {
            if (PlayerController.Instance == null)
            {
                return;
            }

            if (CinemachineTransposer.IsPinned)
            {
                var playerController = PlayerController.Instance;
                var bodyCollider = playerController.BodyCollider;
                var cameraPosition = CameraManager.Instance.CinemachineBrain.transform.position;
                var projectedCenter = bodyCollider.transform.position + bodyCollider.center;
                // The capsule top is the transform height plus centre offset plus full height.
                var cameraIsHigherThanBody =
                    cameraPosition.y >
                    bodyCollider.transform.position.y + bodyCollider.center.y + bodyCollider.height;
                // The centre is flattened to camera height so the distance check is purely
                // horizontal.
                Vector3 copiedProjectedCenter = projectedCenter;
                copiedProjectedCenter.y = cameraPosition.y;
                if (!cameraIsHigherThanBody && Vector3.Distance(copiedProjectedCenter, cameraPosition) <
                    bodyCollider.radius + _playerInterpenetrationBuffer)
                {
                    if (!_isCollisionInputLocked)
                    {
                        if (CinemachineTransposer.HasInput)
                        {
                            // Mathf.Sign returns 1 for zero, so input with no horizontal part
                            // locks toward +1.
                            _collisionInputLockDirection = (int)Mathf.Sign(_viewInput.x);
                        }
                        else
                        {
                            _collisionInputLockDirection = _collisionBidirectionalInputLock;
                        }
                    }

                    _isCollisionInputLocked = true;
                }
                else
                {
                    _isCollisionInputLocked = false;
                }
            }
            else
            {
                _isCollisionInputLocked = false;
            }
            // Publishes the lock through the shared static so CinemachineTransposer can act on it.
            CinemachineTransposer.IsPenetrating = _isCollisionInputLocked;

            if (GetComponent<CinemachineCollider>().CameraWasDisplaced(_freeLook.GetRig(0)) ||
                GetComponent<CinemachineCollider>().CameraWasDisplaced(_freeLook.GetRig(1)) ||
                GetComponent<CinemachineCollider>().CameraWasDisplaced(_freeLook.GetRig(2)))
            {
                // A hint needs a fresh collision this frame, no active hint, no input, the input
                // cooldown elapsed, and the player moving faster than 1 unit per second.
                if (!_cameraHintController.IsCameraHintActive() &&
                    GetComponent<CinemachineCollider>().DidCollideThisFrame &&
                    !CinemachineTransposer.HasInput &&
                    Time.time > (_lastInputTime + _cooldownForCollisionAutoOrbitAfterInput) &&
                    PlayerController.Instance.Velocity.sqrMagnitude > _playerVelSqMagAutoOrbitThreshhold)
                {
                    _lastCameraCollisionTime = Time.time;
                    // The validity callback lets the hint end once its time runs out or input
                    // resumes.
                    transform.SendEvent(new CameraHintEvent(this, _collisionHint, IsCollisionAvoidancePitchValid));
                }
            }
        }

        private void InitializeCameraModifier()
        {
            _brain = CameraManager.Instance.CinemachineBrain;
        }

        /// <summary>
        /// Does nothing until a player and the brain exist.
        /// </summary>
        private void Update()
        {
            var playerController = PlayerController.Instance;
            if (playerController == null)
            {
                return;
            }

            if (_brain == null)
            {
                return;
            }

            // Desired values are chosen first so the smoothing below eases toward this frame's
            // targets.
            HandleFreeLookSettingsOverride();

            HandleTranslationalDampingOverride();

            HandleCollidingCamera();

            SmoothAdjustSettings();

            // After 3 seconds without vertical input, a pitch outside home ± 0.1 sends the
            // correction hint: with home 0.4, the low check fires below 0.3. Restamping the input
            // time spaces later hints at least 3 seconds apart.
            if (Time.time - _lastYInputTime > _yRecenterAfterInputDelay)
            {
                if (            (_shouldFixLowY && !_cameraHintController.IsCameraHintActive() && _freeLook.m_YAxis.Value < CurrentYAxisHome - _yHomeDeadZone)
                                || (_shouldFixHighY && _freeLook.m_YAxis.Value > CurrentYAxisHome + _yHomeDeadZone))
                {
                    _lastYInputTime = Time.time;
                    transform.SendEvent(new CameraHintEvent(this, _lowPitchCorrectionHint, null));
                }
            }

            // Runs after the rig smoothing, and its return value is not used here.
            AutoOrbit();

            // The field of view stays unchanged while the camera is pinned close to the player.
            if (UnityEngine.Camera.main != null && !CinemachineTransposer.IsPinned)
            {
                if (_lockFovAtHighEnd)
                {
                    _freeLook.m_Lens.FieldOfView = _baseFov * 1.2f;
                }
                else
                {
                    // Eases at 40 degrees per second toward 54 times the curve value at normalized
                    // pitch; a curve value of 1.1 targets 59.4.
                    _freeLook.m_Lens.FieldOfView = Mathf.MoveTowards(_freeLook.m_Lens.FieldOfView, _baseFov * _fovCurve.Evaluate(_freeLook.m_YAxis.Value / _freeLook.m_YAxis.m_MaxValue),
                        Time.deltaTime * _fovZoomSpeed);
                }
            }
        }

        /// <summary>
        /// Turns a yaw in degrees, measured clockwise from +Z, into a flat unit vector: 0 gives (0,
        /// 0, 1) and 90 gives (1, 0, 0), matching the SignedAngle used in AutoOrbit.
        /// </summary>
        public static Vector3 GetHomeDirectionFromAngle(float angle)
        {
            return new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), 0, Mathf.Cos(angle * Mathf.Deg2Rad));
        }

        /// <summary>
        /// Uses the Gizmos API, so it must be called from a gizmo-drawing callback. It draws a unit
        /// green ray with a 0.1 sphere at its start and a 0.05 sphere at its tip.
        /// </summary>
        public static void DrawHomeDirectionGizmo(Vector3 position, float homeDirectionHeading)
        {
            var calculatedValue = GetHomeDirectionFromAngle(homeDirectionHeading);
            Gizmos.color = Color.green;
            Gizmos.DrawRay(position, calculatedValue);
            Gizmos.DrawSphere(position, 0.1f);
            Gizmos.DrawSphere(position + calculatedValue, 0.05f);
        }
    }
}
