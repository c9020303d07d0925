/*
 * Moves a camera rig each frame so the tracked player sits at a chosen viewport point, holds the
 * player inside screen-space bounds, and layers on a movement lead, pitch and orbit, head-look,
 * idle head-look and screen shake. DoMotorUpdate is the per-frame entry: with Cinemachine active
 * it only runs idle detection and lead, otherwise it resolves settings and the player, handles a
 * pending spawn warp and calls CalculateTransformations. That method computes the tracking point,
 * the world bounds around the ideal player position and a target velocity, accelerates Velocity
 * toward it, moves the transform, and then samples pitch, orbit, head-look and shake poses.
 * Settings arrive through ChangeFlatScreenCameraSettings, and zone changes in CheckCameraBlend
 * become a simulated blend, a warp or a zone cinematic. Setup has two gates: the Initialize
 * coroutine sets _baseInitialized, OnAllScenesLoaded clears _initializing, and movement runs only
 * after both.
 */
using Cinemachine;
using Playful.Events;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.PostProcess;
using Playful.SuperLucky.Scripts.EditorHelpers;
using Playful.SuperLucky.Sequences;
using Playful.Unity;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.Unity.Utility;
using System;
using System.Collections;
using UnityEngine;
using Debug = Playful.Unity.Debug.DebugPlayful;

namespace Playful.SuperLucky.Camera
{
    [CopyableComponent]
    public class FramingCamera : CameraMotor
    {
        /// <summary>
        /// Settings that drive all framing; assign them through ChangeFlatScreenCameraSettings so
        /// the cached acceleration, character offset and desired viewport point follow. Several
        /// per-frame methods read this without a null check, so SetupMotorReferences and
        /// CalculateTransformations resolve or reject a null value first.
        /// </summary>
        public FlatScreenCameraSettings FlatScreenCameraActiveSettings;

        [HideInInspector]
        public GameObject MyListener;
        /// <summary>
        /// Set back to 0 when a blend simulation starts, and copied into the simulation camera by
        /// CopySimStateFrom.
        /// </summary>
        public float CurrentAngleOffset;
        /// <summary>
        /// The point framed this frame: the real player position, or in Boxed mode often the
        /// player's x and z at last ground-contact height. LastTrackingPoint is stored at the end
        /// of CalculateTransformations so AxisLocked mode can project the per-frame delta.
        /// </summary>
        public Vector3 TrackingPoint;
        public Vector3 LastTrackingPoint;
        /// <summary>
        /// World point that _desiredViewportPoint maps to from CameraManager's pose, plus
        /// _leadOffset unless the player is under external control or burrow bumping. All four
        /// bound corners and both z limits are measured from it.
        /// </summary>
        public Vector3 IdealPlayerPositionForCurrentViewport;

        /// <summary>
        /// Read by CheckCameraBlend: CanBlend false turns a zone change into a warp, and
        /// IsInCinematic, set when a zone cinematic starts, blocks further blends; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool IsBlending;
        public bool CanBlend;
        public bool IsInCinematic;
        public bool LerpPositionWhenSimulating;
        /// <summary>
        /// When set, the next DoMotorUpdate warps first. Warp puts this flag into the
        /// CameraWarpEvent as the spawn flag, and WarpTransition clears it only after WarpToTrack
        /// has run.
        /// </summary>
        [HideInInspector]
        public bool PerformPlayerSpawnWarp;

        /// <summary>
        /// Only used in fixed-to-player mode, where it is added on top of _desiredFixedOffset.
        /// </summary>
        public Vector3 AdditionalPositionOffset;

        private float _acceptableTargetAngleDifference = 0.1f;
        private float _angleLerpSpeed = 0.1f;
        private float _minCameraSqVelocity = 0.034f;
        private float _maxSecondsToScaleAccelerationWhenFalling = 2f;
        private Vector2 _currentViewOffset;
        private Vector3 _desiredFixedOffset;
        private float _angleLerpValue;
        private float _baseTargetYPosition;
        private Vector3 _currentRayInfleunce;
        /// <summary>
        /// True until OnAllScenesLoaded finishes; while true, Warp returns at once and
        /// DoMotorUpdate skips CalculateTransformations.
        /// </summary>
        private bool _initializing = true;
        private CameraMotor _mainMotor = null;
        /// <summary>
        /// Zone whose settings are applied; CheckCameraBlend compares it with Instance.ActiveZone
        /// to detect entering, leaving or changing zones.
        /// </summary>
        private CameraZone _myZone;
        private FaceTarget _playModeCameraFaceTarget;


        /// <summary>
        /// Cleared each CalculateTransformations and set when Boxed mode snaps the tracking point
        /// to ground height; only the gizmo colour reads it.
        /// </summary>
        private bool _resetViewportPosToGroundedPos;
        /// <summary>
        /// Settings the running blend heads to; a change of destination mid-blend counts as an
        /// interruption and the old destination becomes the new origin.
        /// </summary>
        private FlatScreenCameraSettings _destinationSettings;
        private float _elapsedTimeBeneathMinBounds;
        /// <summary>
        /// Greatest change of Velocity per second; SetTargetVelocityToAvoidConstraintViolations
        /// doubles it during burrow bumps and tail swipes.
        /// </summary>
        private float _currentAcceleration;
        /// <summary>
        /// Running position along the AxisLocked axis: seeded from the player in Warp and advanced
        /// in SetTrackingPoint by the projected tracking delta.
        /// </summary>
        private Vector3 _playerPositionAlongAxis;
        private PostProcessDOF _dof;

        /// <summary>
        /// UnclampedTargetVelocity after the speed clamp and axis projection; Velocity accelerates
        /// toward it. The x catch-up in normal levels also reads the previous frame's value.
        /// </summary>
        private Vector3 _targetVelocity;

        /// <summary>
        /// Upward player speed above which an airborne player starts a violation jump even while
        /// inside the bounds.
        /// </summary>
        [SerializeField]
        private float _violationBounceVerticalSpeed = 18f;
        /// <summary>
        /// A violation jump records LastGroundContactOverrideTime when it starts and ends as soon
        /// as that value changes.
        /// </summary>
        private float _violationJumpTime;
        private bool _midViolationJump;

        /// <summary>
        /// The bound flags are set at the end of CalculateWorldspaceConstraintBounds.
        /// SetTrackingPoint runs before it each frame, so it sees the previous frame's flags, while
        /// the velocity and leash steps see this frame's.
        /// </summary>
        private Vector3 _groundedWorldPoint;
        private bool _aboveMaxBounds;
        private bool _belowMinBounds;
        private bool _leftOfMinBounds;
        private bool _rightOfMaxBounds;
        private bool _beyondZMaxBounds;
        private bool _insideZMinBounds;

        #region Internal CamLocState value
        /// <summary>
        /// Velocity the camera wants before clamping. CalculateTransformations first decays it
        /// toward zero at 20 units per second squared (one third of _additionalYAcceleration), so
        /// components left untouched by this frame's rules fade out.
        /// </summary>
        private Vector3 UnclampedTargetVelocity;

        private Vector3 _actualViewportPoint;

        private float _xDistanceFromCameraToViewportCorner;
        private float _yDistanceFromCameraToViewportCorner;

        /// <summary>
        /// Half the viewport width and height in world units at depth _charOffset, from the
        /// camera's forward axis to the screen edge.
        /// </summary>
        private float _xDistanceFromViewportMidpointToViewportBound;
        private float _yDistanceFromViewportMidpointToViewportBound;

        /// <summary>
        /// Corners of the allowed screen region, projected around
        /// IdealPlayerPositionForCurrentViewport at the framing depth.
        /// </summary>
        private Vector3 _topLeftBound;
        private Vector3 _topRightBound;
        private Vector3 _botLeftBound;
        private Vector3 _botRightBound;

        /// <summary>
        /// Viewport x and y from the settings, with z set to _charOffset so ViewportToWorldPoint
        /// returns a point at the framing distance.
        /// </summary>
        private Vector3 _desiredViewportPoint;
        #endregion
        private float _animationTimeParam;
        [SerializeField]
        private AnimationClip _pitchUp;
        [SerializeField]
        private AnimationClip _pitchDown;
        /// <summary>
        /// Legacy Animation holding the pitch, vertical head-look, screen-shake and auto head-look
        /// clips. Every pose is applied by setting a state's time, enabling it at full weight,
        /// calling Sample and disabling it again, so a Sample call writes only that clip's curves
        /// and no clip plays by itself.
        /// </summary>
        [SerializeField]
        private Animation _cameraAnimation;

        /// <summary>
        /// True while the x lead is being swung over to the opposite side after the player
        /// reverses; see CalculateLeadOffset.
        /// </summary>
        private bool isResettingX;
        private bool isResettingZ;


        /// <summary>
        /// Player velocity from the position change over the last frame; zero when deltaTime is
        /// zero.
        /// </summary>
        private Vector3 _playerVelocity;
        /// <summary>
        /// Distance from the camera to the framed point, used as viewport depth and as the radius
        /// for the bound extents.
        /// </summary>
        private float _charOffset;

        /// <summary>
        /// Set at the end of the Initialize coroutine; CalculateTransformations does nothing before
        /// that.
        /// </summary>
        private bool _baseInitialized = false;
        private Vector3 _oldIdealPosOffset;

        private float _horizontalOrbitParam = 0f;
        private float _verticalOrbitParam = 0f;
        /// <summary>
        /// Largest horizontal orbit angle in degrees: full stick during head-look targets plus or
        /// minus this value.
        /// </summary>
        private float _horizontalOrbitParamLimit = 60f;
        private float _verticalOrbitParamLimit = 26f;

        /// <summary>
        /// The orbit angle already applied to _orbitBone; ApplyHorizontalOrbit rotates the bone
        /// only by the change in this value each frame.
        /// </summary>
        private float _orbitAngleHorizontal = 0;
        private float _orbitTargetAngleHorizontal = 0;
        private float _orbitAngleVertical = 0;
        private float _orbitTargetAngleVertical = 0;

        private float _orbitalAcceleration = 90f;
        private float _orbitalSpeedModifier = 120f;


        /// <summary>
        /// With the default false, stick input is negated before use; true keeps the raw sign.
        /// </summary>
        public bool IsOrbitInverted;
        public bool IsPitchInverted;

        /// <summary>
        /// Horizontal offset added to the ideal player position so the camera frames more space
        /// ahead of movement; y stays 0.
        /// </summary>
        private Vector3 _leadOffset = Vector3.zero;
        private bool _hasAutoPitch;

        /// <summary>
        /// Signed x lead offset at which a reversal stops (_reverseTarget) and the sign of the
        /// reversal direction (_reverseDirX).
        /// </summary>
        private float _reverseTarget;
        private float _reverseMagX;
        private float _reverseDirX;

        /// <summary>
        /// Seconds with neither input nor motion before idle head-look begins.
        /// </summary>
        [SerializeField]
        private float _timeUntilIdle = 4f;

        [SerializeField]
        private float _idleFovZoomAmount = -30f;
        [SerializeField]
        private float _idleFovZoomInSmoothTime = .4f;
        [SerializeField]
        private float _idleFovZoomOutSmoothTime = .7f;
        private float _idleFovHeadLookZoomOutSmoothTime = .76f;
        private float _leadFov;
        private float _playerIdleFovZoomTimer = 0f;
        /// <summary>
        /// Lead targets that _leadOffset.z and _leadOffset.x smooth-damp toward.
        /// </summary>
        private float _zLead;
        private float _xLead;
        private float _idleFovZoomVelocityRef;
        private bool _isPlayerIdle;

        /// <summary>
        /// X lead limits for each level type; OnAllScenesLoaded copies one pair into
        /// _maxXLeadOffset and _minXLeadOffset.
        /// </summary>
        private float _maxXLeadOffsetNormal = 3.3f;
        private float _minXLeadOffsetNormal = -3.3f;
        private float _maxXLeadOffsetSideScrolling = 4.6f;
        private float _minXLeadOffsetSideScrolling = -4.6f;

        private float _maxXLeadOffset;
        private float _minXLeadOffset;

        private float _leadXSmoothDampTime;
        private float _leadSmoothDampTimeNormal = .1f;
        private float _leadSmoothDampTimeSideScroller = .1f;

        /// <summary>
        /// Caps _zLead, and is the player z offset past which normal levels force the camera to
        /// catch up. With _minZLeadOffset at its default 0, the clamp keeps _zLead between 0 and
        /// 4.9.
        /// </summary>
        private float _maxZLeadOffset = 4.9f;
        private float _minZLeadOffset;
        /// <summary>
        /// Player z offset from the ideal position below which normal levels force a catch-up
        /// toward the player.
        /// </summary>
        private float _minZOffsetFromIdealPlayerPosition = -4.41f;

        private float _xLeadLerpSpeedNormal = 1f;
        private float _zLeadLerpSpeedNormal = 3.5f;
        private float _xLeadLerpSpeedSideScrolling = .9f;
        private float _zLeadLerpSpeedSideScrolling = 3f;

        private float _xLeadLerpSpeed;
        private float _zLeadLerpSpeed;
        private float _leadOffsetLerpSpeed = 10f;
        private float _leadSmoothDampVelRefX;
        private float _leadSmoothDampVelRefZ;
        private float _cinemachineLeadEasingDampTime = .9f;

        /// <summary>
        /// Degrees between the player's forward and the direction to the camera beyond which the
        /// forced head-look target is released.
        /// </summary>
        private float _maxAngleForLuckyToTurnHead = 90;

        private float _leadResetSpeedNormal = 2f;
        private float _leadResetSpeedSideScrolling = 6f;
        private float _leadResetSpeed;
        /// <summary>
        /// Fraction of the max x lead that the lead must pass, on the side the player now moves
        /// toward, before a reversal starts; 0.7 × 3.3 gives 2.31 in normal levels.
        /// </summary>
        private float _maxOffsetPercentageToResetLeadNormal = .7f;
        private float _maxOffsetPercentageToResetLeadSideScrolling = .9f;

        private float _maxOffsetPercentageToResetLead;

        /// <summary>
        /// Fraction of the max x lead, on the new side, at which a reversal counts as done.
        /// </summary>
        private float _reverseTargetPercentageOfMaxLeadNormal = .7f;
        private float _reverseTargetPercentageOfMaxLeadSideScrolling = .2f;
        private float _reverseTargetPercentageOfMaxLead;

        /// <summary>
        /// Per-second rate at which Velocity.y approaches the target; one third of it is the decay
        /// rate of UnclampedTargetVelocity.
        /// </summary>
        private const float _additionalYAcceleration = 60f;

        private float _maxPlayerYVelocity = 18f;
        private float _playerMaxSpeedForCameraLead = 10f;
        /// <summary>
        /// Vertical catch-up speed while grounded, scaled by how far the tracking point is from the
        /// ideal height.
        /// </summary>
        private float _groundedHeightChangedAdjustmentSpeed = 10f;
        /// <summary>
        /// Stick dead zone for pitch and vertical head-look input.
        /// </summary>
        private float _rightStickInputThreshhold = .01f;

        [SerializeField]
        [Tooltip("[0,1]")]
        private float _RightStickYInputValueRequiredForHeadLook = .75f;

        private Vector3 LeadVelocity;
        private string _activePitchAnim;
        private float _pitchSmoothDampSpeed;
        /// <summary>
        /// Child transform rotated around the framing pivot for orbit; RemoveAllInputRotation and
        /// ApplyFixedOrbit put it back to identity.
        /// </summary>
        [SerializeField]
        private GameObject _orbitBone;

        /// <summary>
        /// Pitch clip time being approached: 0 is fully pitched in (head-look) and half the clip
        /// length is neutral.
        /// </summary>
        private float _targetPitchAnimationTimeValue;
        /// <summary>
        /// Set only by AutoPitch and EndAutoPitch; its y sign gives the auto-pitch direction.
        /// </summary>
        private Vector2 _rightStickPitchInput;
        private bool _isAutoPitching = false;
        private float _orbitSmoothDampSpeedHorizontal;
        private float _orbitSmoothDampSpeedVertical;
        /// <summary>
        /// Recentering flags: pitch eases back to neutral, and orbit eases to angle 0 until the
        /// angle is near 0.
        /// </summary>
        private bool _recenteringCameraPitchInput;
        private bool _recenteringCameraOrbitInput;
        /// <summary>
        /// Neutral times are half of each clip's length, set in Awake.
        /// </summary>
        private float _neutralPitchAnimTime;
        private float _neutralVerticalHeadLookAnimTime;

        /// <summary>
        /// True while player movement is disabled or under external control; it keeps the idle
        /// motion timer reset.
        /// </summary>
        private bool _playerControlAlreadyLocked;
        private Transform _luckyHeadBone;
        private bool _isHeadLooking;
        private GameObject _headLookTarget;
        private bool _isIdleLooking;
        private bool _isLevelStartHeadLook;
        /// <summary>
        /// Fully pitched in means the pitch target is about 0; fully pitched out means the pitch
        /// time is within 0.3 of neutral.
        /// </summary>
        private bool _isFullyPitchedIn;
        private bool _isFullyPitchedOut;

        /// <summary>
        /// True only when Tracking and its Input exist and AimPressed is set.
        /// </summary>
        private bool _headLookPressed
        {
            get
            {
                if (Tracking == null) { return false; }
                if (Tracking.Input == null) { return false; }

                if (Tracking.Input.AimPressed)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private float _downVerticalHeadLookAnimTime;
        private float _upVerticalHeadLookAnimTime;
        private float _targetVerticalHeadLookAnimTime;

        /// <summary>
        /// State names used to index _cameraAnimation; the indexer returns null for a missing name,
        /// and code that reads length or time from it then throws.
        /// </summary>
        private const string _pitchUpAnim = "PitchUp";
        private const string _verticalHeadLookAnimName = "HeadLookVertical";
        private const string _screenShakeAnimName = "ScreenShake";

        /// <summary>
        /// Finds the depth-of-field component and starts the pitch and vertical head-look clips at
        /// their midpoints, the neutral poses; a 2 s clip has neutral time 1 s. The head-look
        /// target child object is created only once.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _dof = HelperFunctions.FindComponent<PostProcessDOF>(transform);
            _activePitchAnim = _pitchUpAnim;

            if (_cameraAnimation != null)
            {
                _neutralPitchAnimTime = _cameraAnimation[_activePitchAnim].length / 2f;
                _cameraAnimation[_activePitchAnim].time = _neutralPitchAnimTime;
                _targetPitchAnimationTimeValue = _neutralPitchAnimTime;

                if(_headLookTarget == null)
                {
                    _headLookTarget = new GameObject("HeadLookTarget");
                    _headLookTarget.transform.parent = transform;
                }

                _neutralVerticalHeadLookAnimTime = _cameraAnimation[_verticalHeadLookAnimName].length/2f;
                _cameraAnimation[_verticalHeadLookAnimName].time = _neutralVerticalHeadLookAnimTime;
                _targetVerticalHeadLookAnimTime = _neutralPitchAnimTime;
            }
        }

        public bool ScreenShakeEnabled = true;

        private bool _isShaking = false;
        /// <summary>
        /// Starts a shake only if the flag and settings allow it, no shake is running, no head-look
        /// is active and the vertical head-look clip sits at neutral within 1e-7. This keeps shake
        /// from layering over a head-look pose.
        /// </summary>
        public void SetScreenShake()
        {
            if (!ScreenShakeEnabled || FlatScreenCameraActiveSettings == null || !FlatScreenCameraActiveSettings.EnableScreenShake ||
                _isShaking || _isHeadLooking || !MathUtility.Approximately(_cameraAnimation[_verticalHeadLookAnimName].time, _neutralVerticalHeadLookAnimTime,0.0000001f))
            {
                return;
            }

            _isShaking = true;
        }

        /// <summary>
        /// Advances the shake clip by real frame time, so a 0.5 s clip lasts about 30 frames at 60
        /// fps. On reaching the end, or once shake is disabled, the flag clears and the clip
        /// rewinds to 0, so that frame samples the rest pose.
        /// </summary>
        private void ApplyScreenShake()
        {
            if (!_isShaking) { return; }

            _cameraAnimation[_screenShakeAnimName].time = Mathf.MoveTowards(_cameraAnimation[_screenShakeAnimName].time, _cameraAnimation[_screenShakeAnimName].length, Time.deltaTime);

            if(!ScreenShakeEnabled || MathUtility.Approximately(_cameraAnimation[_screenShakeAnimName].time, _cameraAnimation[_screenShakeAnimName].length,0.0000001f))
            {
                _isShaking = false;
                _cameraAnimation[_screenShakeAnimName].time = 0f;
            }

            _cameraAnimation[_screenShakeAnimName].enabled = true;
            _cameraAnimation[_screenShakeAnimName].weight = 1;
            _cameraAnimation.Sample();
            _cameraAnimation[_screenShakeAnimName].enabled = false;
        }

        /// <summary>
        /// Finds a FaceTarget child on first use and points it at the player only if it has no
        /// target yet; an existing target is kept.
        /// </summary>
        private void SetFaceTarget()
        {
            if (Tracking != null && UnityEngine.Camera.main != null)
            {
                if (_playModeCameraFaceTarget == null)
                {
                    _playModeCameraFaceTarget = GetComponentInChildren<FaceTarget>();
                }
                if (_playModeCameraFaceTarget != null && _playModeCameraFaceTarget.Target == null)
                {
                    _playModeCameraFaceTarget.Target = Tracking.transform;
                }
            }
        }

        /// <summary>
        /// newSettings must not be null, as it is dereferenced at once; the cached acceleration,
        /// offset and desired viewport point are rebuilt, and depth of field follows the settings.
        /// </summary>
        public void ChangeFlatScreenCameraSettings(FlatScreenCameraSettings newSettings)
        {
            FlatScreenCameraActiveSettings = newSettings;
            _currentAcceleration = FlatScreenCameraActiveSettings.PositionalSpeedAcceleration;
            _charOffset = FlatScreenCameraActiveSettings.OffsetFromCharacter;
            _desiredViewportPoint = new Vector3(FlatScreenCameraActiveSettings.DesiredCharacterViewportPosition.x, FlatScreenCameraActiveSettings.DesiredCharacterViewportPosition.y, _charOffset);

            if (_dof != null)
            {
                _dof.On = FlatScreenCameraActiveSettings.EnableDof;
            }
        }

        /// <summary>
        /// Fallback order: with no level settings, CameraManager's default (or nothing without a
        /// manager). With level settings, the current zone's settings, else the level default, else
        /// CameraManager's default. FlatScreenDefaultSettings is refreshed every call, but the
        /// active settings change only when none are set.
        /// </summary>
        private void AssignDefaultCameraSetting()
        {
            if (GameConfiguration.Instance.ActiveLevelSettings == null)
            {
                if (CameraManager.Instance == null) { return; }

                FlatScreenDefaultSettings = CameraManager.Instance.DefaultFlatScreenCameraSettings;
                ChangeFlatScreenCameraSettings(FlatScreenDefaultSettings);
            }
            else
            {
                _myZone = Instance.ActiveZone;

                FlatScreenDefaultSettings =GameConfiguration.Instance.ActiveLevelSettings.DefaultFlatScreenCameraSettings;
                if (FlatScreenCameraActiveSettings == null)
                {
                    if (_myZone == null)
                    {
                        if (GameConfiguration.Instance.ActiveLevelSettings.DefaultFlatScreenCameraSettings == null)
                        {
                            FlatScreenDefaultSettings = CameraManager.Instance.DefaultFlatScreenCameraSettings;
                        }

                        ChangeFlatScreenCameraSettings(FlatScreenDefaultSettings);
                    }
                    else
                    {
                        ChangeFlatScreenCameraSettings(_myZone.FlatScreenZoneSettings);
                    }

                }
            }
        }

        protected override void InternalStart()
        {
            StartCoroutine(Initialize());
        }

        /// <summary>
        /// Polls once per frame until the player exists and the configuration reports Initialized,
        /// then runs the base setup. The player becomes the default target, the first tracking
        /// point is taken only for the live camera, and the head bone is cached before
        /// _baseInitialized opens CalculateTransformations.
        /// </summary>
        private IEnumerator Initialize()
        {
            while (PlayerController.Instance == null ||
                   GameConfiguration.Instance == null ||
                   GameConfiguration.Instance.CurrentState != GameConfiguration.GameConfigurationState.Initialized)
            {
                yield return null;
            }

            yield return base.Initialize();

            if (Tracking == null)
            {
                Tracking = PlayerController.Instance;
            }

            if (Tracking != null && !_isSimulation)
            {
                TrackingPoint = GetTrackingPosition();
            }

            _luckyHeadBone = Tracking.VisualController.LuckyHeadBone;

            _baseInitialized = true;
        }

        /// <summary>
        /// Clearing the active settings first makes AssignDefaultCameraSetting pick zone or default
        /// settings. Checkpoint settings win only when the checkpoint was saved in the persistent
        /// level scene.
        /// </summary>
        protected override void OnAllScenesLoaded()
        {
            FlatScreenCameraActiveSettings = null;
            if (CheckpointManager.HasCheckpoint && CheckpointManager.CheckpointScene == GameScenesInterface.PersistentLevelName && CheckpointManager.FlatScreenCameraCheckpointSettings != null)
            {
                ChangeFlatScreenCameraSettings(CheckpointManager.FlatScreenCameraCheckpointSettings);
            }
            else
            {
                AssignDefaultCameraSetting();
            }
         
            // Rebuilt here from whichever settings ended up active.
            _currentAcceleration = FlatScreenCameraActiveSettings.PositionalSpeedAcceleration;
            _charOffset = FlatScreenCameraActiveSettings.OffsetFromCharacter;
            _desiredViewportPoint = new Vector3(FlatScreenCameraActiveSettings.DesiredCharacterViewportPosition.x, FlatScreenCameraActiveSettings.DesiredCharacterViewportPosition.y, _charOffset);
            

  
            // Level type picks the whole lead tuning set: lerp speeds, x limits, reversal
            // fractions, reset speed, damp time and the speed threshold for reversals.
            if (GameConfiguration.Instance.ActiveLevelSettings != null && GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.SideScrolling)
            {
                _xLeadLerpSpeed = _xLeadLerpSpeedSideScrolling;
                _zLeadLerpSpeed = _zLeadLerpSpeedSideScrolling;
                _maxXLeadOffset = _maxXLeadOffsetSideScrolling;
                _minXLeadOffset = _minXLeadOffsetSideScrolling;
                _reverseTargetPercentageOfMaxLead = _reverseTargetPercentageOfMaxLeadSideScrolling;
                _maxOffsetPercentageToResetLead = _maxOffsetPercentageToResetLeadSideScrolling;
                _leadResetSpeed = _leadResetSpeedSideScrolling;
                _leadXSmoothDampTime = _leadSmoothDampTimeSideScroller;
                _playerSpeedToResetLead = _playerSpeedToResetLeadSideScrolling;
            }
            else
            {
                _xLeadLerpSpeed = _xLeadLerpSpeedNormal;
                _zLeadLerpSpeed = _zLeadLerpSpeedNormal;
                _maxXLeadOffset = _maxXLeadOffsetNormal;
                _minXLeadOffset = _minXLeadOffsetNormal;
                _reverseTargetPercentageOfMaxLead = _reverseTargetPercentageOfMaxLeadNormal;
                _maxOffsetPercentageToResetLead =_maxOffsetPercentageToResetLeadNormal;
                _leadResetSpeed = _leadResetSpeedNormal;
                _leadXSmoothDampTime = _leadSmoothDampTimeNormal;
                _playerSpeedToResetLead = _playerSpeedToResetLeadNormal;
            }

            // Clears orbit and pitch, applies the settings FOV and zeroes velocity before the
            // first frame; only the live camera resets its zone.
            RemoveAllInputRotation();
            CameraManager.Instance.GetCameraComponent().fieldOfView = FlatScreenCameraActiveSettings.Fov;
            Velocity = Vector3.zero;
            if (!_isSimulation)
            {
                ResetCameraZone();
            }

            _initializing = false;
            base.OnAllScenesLoaded();
        }

        #region Idle Time Variables
        /// <summary>
        /// Hints sent to CameraManager's free-look modifier: the idle hint when idle head-look
        /// starts under Cinemachine, the level-start hint from LevelStartCinemachineHeadlook.
        /// </summary>
        [SerializeField]
        private CameraHint _idleCameraHint;
        [SerializeField]
        private CameraHint _levelStartIdleCameraHint;
        #endregion

        /// <summary>
        /// Per-frame entry. Under Cinemachine only idle detection and lead run; otherwise settings
        /// and player are resolved, player velocity is measured, a pending spawn warp runs, and the
        /// full motion step runs when no blend is active and both setup stages are done.
        /// </summary>
        public override void DoMotorUpdate()
        {
            if (CameraManager.Instance != null && CameraManager.Instance.IsCinemachineActive)
            {
                if (MyCamera == null) { return; }
                CalculateIdleFovZoom();
                if (GameConfiguration.ShouldLeadCinemachineCamera && PlayerController.Instance != null)
                {
                    // In normal levels, when the player moves mainly toward or away from the
                    // camera (with the normal threshold 3, vx 1 and vz 6 qualify), a leftover x
                    // lead eases to 0 with a 0.9 s damp time unless a reversal is running.
                    if (GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Normal && Mathf.Abs(PlayerController.Instance.Velocity.x) < _playerSpeedToResetLead && Mathf.Abs(PlayerController.Instance.Velocity.z) > _playerSpeedToResetLead && !Mathf.Approximately(_leadOffset.x, 0) && !isResettingX)
                    {
                        _leadOffset.x = Mathf.SmoothDamp(_leadOffset.x, 0, ref _smoothDampLeadEase, _cinemachineLeadEasingDampTime);
                        _xLead = _leadOffset.x;
                    }
                    CalculateLeadOffset();
                }
                return;
            }

            SetupMotorReferences();
            // A zero deltaTime (a paused frame) would divide by zero, so player velocity is zeroed
            // and the update ends early.
            if (Tracking != null && !MathUtility.IsZero(Time.deltaTime))
            {
                _luckyHeadBone = Tracking.VisualController.LuckyHeadBone;
                _playerVelocity = (Tracking.Position - Tracking.LastPlayerPosition) / Time.deltaTime;
            }
            else
            {
                _playerVelocity = Vector3.zero;
                return;
            }

            if (PerformPlayerSpawnWarp)
            {
                WarpTransition();
                // The spawn head-look plays at most once and is skipped when a checkpoint exists;
                // both fields are cleared either way.
                if (_autoHeadLookAfterSpawnWarp)
                {
                    if(_spawnAutoHeadLookMoment != null && !CheckpointManager.HasCheckpoint)
                    {
                        _spawnAutoHeadLookMoment.Play();
                    }
                    _autoHeadLookAfterSpawnWarp = false;
                    _spawnAutoHeadLookMoment = null;
                }
            }

            if (!IsBlending && !_initializing && _baseInitialized)
            {
                CalculateTransformations();
            }

            // Face target and idle detection run only for the live camera, not for a blend
            // simulation.
            if (MyCamera != null && !_isSimulation)
            {
                SetFaceTarget();
                CalculateIdleFovZoom();
            }
        }
        /// <summary>
        /// Each frame damps both lead targets and the applied offset toward zero over
        /// _smoothResetLeadTime, with local velocity refs. It ends when each is under
        /// _leadZeroThreshold; the vector test uses squared length, so a 0.01 threshold means a
        /// length of 0.1. It then clears the handle and snaps everything to exactly zero.
        /// </summary>
        private IEnumerator SmoothResetLead()
        {
            float _xleadVelocity = 0f;
            float _zLeadVelocity = 0f;
            Vector3 _leadOffsetVelocity = Vector3.zero;
            
            while(Mathf.Abs(_xLead) > _leadZeroThreshold || Mathf.Abs(_zLead) > _leadZeroThreshold || (Vector3.SqrMagnitude(_leadOffset) > _leadZeroThreshold))
            {
                _xLead =  Mathf.SmoothDamp(_xLead, 0f, ref _xleadVelocity, _smoothResetLeadTime);
                _zLead = Mathf.SmoothDamp(_zLead, 0f, ref _zLeadVelocity, _smoothResetLeadTime);
                _leadOffset = Vector3.SmoothDamp(_leadOffset, Vector3.zero, ref _leadOffsetVelocity, _smoothResetLeadTime);
                
                yield return null;
                
            }

            _resetLeadCoroutine = null;
            ResetLeadOffset();
            
        }

        private Coroutine _resetLeadCoroutine;

        [SerializeField]
        private float _smoothResetLeadTime = .25f;

        [SerializeField]
        private float _leadZeroThreshold = .01f;

        /// <summary>
        /// A smooth reset starts the coroutine only if none is running; a hard reset zeroes the
        /// lead at once and leaves a running coroutine alone.
        /// </summary>
        public void ResetLeadOffset(bool smoothReset = false)
        {
            if (smoothReset)
            {
                if (_resetLeadCoroutine == null)
                {
                    _resetLeadCoroutine = StartCoroutine(SmoothResetLead());
                }
            }
            else
            {
                _leadOffset = Vector3.zero;
                _xLead = 0;
                _zLead = 0;
            }
        }

        public Vector3 GetLeadOffset()
        {
            return _leadOffset;
        }

        /// <summary>
        /// Places the rig on the pitch ray behind the player: with pitch 30° and _charOffset 10 it
        /// goes 8.66 back in z and 5 up. MyCamera is moved to CameraManager's pose just to find
        /// where the desired viewport point lands in the world, then restored. The rig is shifted
        /// by the gap so the player lands on that point. The rig's transform is changed as a side
        /// effect.
        /// </summary>
        public Vector3 GetDesiredPosition(Vector3 playerPosition)
        {
            float distance = Mathf.Cos(CameraManager.Instance.transform.eulerAngles.x * Mathf.Deg2Rad) * (_charOffset);
            Vector3 worldPointAtPitch = new Vector3(playerPosition.x, playerPosition.y, playerPosition.z - distance);

            float offsetY = Mathf.Abs(Mathf.Tan(CameraManager.Instance.transform.eulerAngles.x * Mathf.Deg2Rad) * Mathf.Abs(distance));
            transform.position = worldPointAtPitch + Vector3.up * offsetY;

            Vector3 targetViewportPoint = new Vector3(FlatScreenCameraActiveSettings.DesiredCharacterViewportPosition.x, FlatScreenCameraActiveSettings.DesiredCharacterViewportPosition.y, _charOffset);

            Quaternion currRot = MyCamera.transform.rotation;
            Vector3 currPos = MyCamera.transform.position;

            MyCamera.transform.position = CameraManager.Instance.transform.position;
            MyCamera.transform.rotation = CameraManager.Instance.transform.rotation;

            Vector3 tempWorld = MyCamera.ViewportToWorldPoint(targetViewportPoint);
            MyCamera.transform.position = currPos;
            MyCamera.transform.rotation = currRot;

            Vector3 differenceVector = playerPosition - tempWorld;
            Vector3 result = transform.position + differenceVector;

            if (FlatScreenCameraActiveSettings.IsFixedToPlayer)
            {
                // In fixed-to-player mode this offset is reused each frame in
                // CalculateTransformations.
                _desiredFixedOffset = result - playerPosition;
            }

            return result;
        }

        /// <summary>
        /// Blending is wanted when leaving a zone, entering a different zone with settings, or when
        /// the destination changes mid-blend, unless a cinematic is running. A zone cinematic takes
        /// priority, then a warp if CanBlend is false; otherwise CameraManager simulates from the
        /// origin to the new destination, where an interrupted blend starts from its old
        /// destination.
        /// </summary>
        public void CheckCameraBlend()
        {
            CameraZone activeZone = Instance.ActiveZone;
            FlatScreenCameraSettings destinationZoneSettings = GetFlatScreenCameraSettingsForZone(activeZone);
            bool startBlendToNull = activeZone == null && _myZone != null;
            bool startBlend = activeZone != null && activeZone.FlatScreenZoneSettings != null && (activeZone != _myZone || _myZone == null);
            bool isInterrupted = IsBlending && !destinationZoneSettings.Equals(_destinationSettings);
            bool shouldBlend = !IsInCinematic && (isInterrupted || (!IsBlending && (startBlendToNull || startBlend)));

            bool hasCinematic = ActiveZone != null && ActiveZone.Cinematic != null;

            if (shouldBlend)
            {
                if (!CanBlend || hasCinematic)
                {
                    if (hasCinematic)
                    {
                        ActiveZone.Cinematic.StartSequence();
                        IsInCinematic = true;
                    }
                    else
                    {
                        WarpTransition();
                    }
                }
                else
                {
                    FlatScreenCameraSettings originSettings = isInterrupted ? _destinationSettings : GetFlatScreenCameraSettingsForZone(_myZone);

                    _destinationSettings = GetFlatScreenCameraSettingsForZone(activeZone);

                    CameraManager.Instance.Simulate(originSettings, _destinationSettings);
                    CurrentAngleOffset = 0;
                }
            }
        }

        /// <summary>
        /// Applies the active zone's settings before snapping, so WarpToTrack frames with the new
        /// settings.
        /// </summary>
        public void WarpTransition()
        {
            ResetCameraZone();

            WarpToTrack();

            if (PerformPlayerSpawnWarp)
            {
                PerformPlayerSpawnWarp = false;
            }
        }

        /// <summary>
        /// Prefers the active zone's settings; with no zone, a running blend's destination;
        /// otherwise the current settings stay.
        /// </summary>
        public void ResetCameraZone()
        {
            _myZone = Instance.ActiveZone;

            if (_myZone != null)
            {
                ChangeFlatScreenCameraSettings(GetFlatScreenCameraSettingsForZone(_myZone));
            }
            else if (IsBlending && _destinationSettings != null)
            {
                ChangeFlatScreenCameraSettings(_destinationSettings);
            }
        }

        /// <summary>
        /// ResetCameraZone runs while IsBlending is still true, so with no active zone it can still
        /// fall back to the blend destination.
        /// </summary>
        public void SimulationEnded()
        {
            ResetCameraZone();

            IsBlending = false;
        }

        /// <summary>
        /// Ignored until setup finishes. It zeroes velocity, clears input rotation and may end a
        /// running blend, then rotates to the settings angle and places the rig with
        /// GetDesiredPosition; the position is recomputed whenever Tracking is set. The settings
        /// become the blend destination and a CameraWarpEvent goes out, marked as a spawn when
        /// PerformPlayerSpawnWarp is set.
        /// </summary>
        public override void Warp(bool recalculatePosition = true, bool ignoreGrounded = true)
        {
            if(_initializing){ return; }
            Velocity = Vector3.zero;
            SetupMotorReferences();
            RemoveAllInputRotation();
            if (recalculatePosition && IsBlending)
            {
                CameraManager.Instance.EndSimulation();
            }

            if (Tracking != null)
            {
                if (ActiveZone != null && ActiveZone.FixedPoint)
                {
                    transform.rotation = ActiveZone.FixedCameraRotation;
                }
                transform.rotation = Quaternion.Euler(FlatScreenCameraActiveSettings.DesiredCameraAngle, 0, 0);
                transform.position = GetDesiredPosition(GetTrackingPosition());

                if (FlatScreenCameraActiveSettings.CameraModeSetting == CameraMode.AxisLocked)
                {
                    _playerPositionAlongAxis = PlayerController.Instance.transform.position;
                }

           }
           
            _destinationSettings = FlatScreenCameraActiveSettings;
            bool isPlayerSpawn = PerformPlayerSpawnWarp;
            GlobalEvents.Node.SendEvent(new CameraWarpEvent(this, isPlayerSpawn));
        }

        public void SetupMotorReferences()
        {
            if (FlatScreenCameraActiveSettings == null)
            {
                AssignDefaultCameraSetting();
            }

            if (Tracking == null)
            {
                Tracking = PlayerController.Instance;
            }
        }

        /// <summary>
        /// Copies motion state so a blend simulation camera starts moving exactly like the live
        /// one.
        /// </summary>
        public void CopySimStateFrom(FramingCamera existingCamera)
        {
            Velocity = existingCamera.Velocity;
            IdealPlayerPositionForCurrentViewport = existingCamera.IdealPlayerPositionForCurrentViewport;
            CurrentAngleOffset = existingCamera.CurrentAngleOffset;
            _playerPositionAlongAxis = existingCamera._playerPositionAlongAxis;
            _currentAcceleration = existingCamera._currentAcceleration;
        }

        public void SimulationBegan(FramingCamera existingCamera)
        {
            CopySimStateFrom(existingCamera);
        }

        /// <summary>
        /// Starts a violation jump when the airborne player is above the top bound or rising faster
        /// than _violationBounceVerticalSpeed, recording the ground-contact override time. The jump
        /// ends once that time changes, so it lasts until the next ground-contact override.
        /// </summary>
        private void CheckForViolationJumps()
        {
            if (!_midViolationJump)
            {
                if ((_aboveMaxBounds || _playerVelocity.y > _violationBounceVerticalSpeed) && !Tracking.GroundedOrClimbing)
                {
                   
                    _violationJumpTime = Tracking.LastGroundContactOverrideTime;

                    _midViolationJump = true;
                }
            }

            if(_midViolationJump && !Mathf.Approximately(Tracking.LastGroundContactOverrideTime, _violationJumpTime))
            {
                _midViolationJump = false;
                _violationJumpTime = 0;
            }
        }

        /// <summary>
        /// Boxed mode frames the player's x and z at last ground-contact height while grounded or
        /// above that height, so small hops leave the camera still. The real position is used above
        /// the top bound or during a violation jump or climb. Because the first test covers any
        /// height at or above ground level, the later branches handle only a player below it.
        /// There, out of bounds or falling uses the real position, within 0.1 of ground uses the
        /// grounded point, and anything else keeps the real position set at the top.
        /// </summary>
        private void SetTrackingPoint()
        {
            TrackingPoint = GetTrackingPosition();
            Vector3 playerPos = GetTrackingPosition();

            if (FlatScreenCameraActiveSettings.CameraModeSetting == CameraMode.Boxed)
            {
                _groundedWorldPoint = new Vector3(playerPos.x, Tracking.LastGroundContactPosition.y, playerPos.z);
                if (FlatScreenCameraActiveSettings.IgnoreGroundedOverride)
                {
                    TrackingPoint = GetTrackingPosition();
                }
                else if (Tracking.GroundedOrClimbing || Mathf.Approximately(playerPos.y, Tracking.LastGroundContactPosition.y) || playerPos.y - Tracking.LastGroundContactPosition.y > 0f)
                {
                    if (!_aboveMaxBounds)
                    {
                        CheckForViolationJumps();

                        if (!_midViolationJump && Tracking.ControllerState != PlayerControllerState.Climbing)
                        {
                            TrackingPoint = _groundedWorldPoint;
                            _resetViewportPosToGroundedPos = true;
                        }
                        else
                        {
                            TrackingPoint = GetTrackingPosition();
                        }

                    }
                    else
                    {
                        CheckForViolationJumps();
                        TrackingPoint = GetTrackingPosition();
                    }
                }
                else if (_aboveMaxBounds || _belowMinBounds || Tracking.IsFalling())
                {
                    CheckForViolationJumps();
                    TrackingPoint = GetTrackingPosition();
                }
                else if (Mathf.Abs(Tracking.LastGroundContactPosition.y - playerPos.y) <= .1f || Tracking.GroundedOrClimbing)
                {
                    TrackingPoint = _groundedWorldPoint;
                    _resetViewportPosToGroundedPos = true;
                }
            }
            
            if (FlatScreenCameraActiveSettings.CameraModeSetting == CameraMode.AxisLocked)
            {
                // Only movement along the axis counts: with axis (1,0,0) a tracking delta of
                // (0.5,0.2,0.3) adds (0.5,0,0).
                _playerPositionAlongAxis = _playerPositionAlongAxis + Vector3.Project(TrackingPoint - LastTrackingPoint, FlatScreenCameraActiveSettings.Axis.normalized);
                TrackingPoint = _playerPositionAlongAxis;
            }
        }

        /// <summary>
        /// On each axis where the player has left a bound, the target velocity is made at least as
        /// fast as the player toward that side. Above the top bound, a target y of 2 and player vy
        /// of 6 give 6, while a falling player (vy -3) leaves 2.
        /// </summary>
        private void LeashTargetVelocity()
        {
            if (_aboveMaxBounds)
            {
                UnclampedTargetVelocity.y = Mathf.Max(UnclampedTargetVelocity.y, _playerVelocity.y);
            }
            else if (_belowMinBounds)
            {
                UnclampedTargetVelocity.y = Mathf.Min(UnclampedTargetVelocity.y, _playerVelocity.y);
            }

            if (_rightOfMaxBounds)
            {
                UnclampedTargetVelocity.x = Mathf.Max(UnclampedTargetVelocity.x, _playerVelocity.x);
            }
            else if (_leftOfMinBounds)
            {
                UnclampedTargetVelocity.x = Mathf.Min(UnclampedTargetVelocity.x, _playerVelocity.x);
            }

            if (_beyondZMaxBounds)
            {
                UnclampedTargetVelocity.z = Mathf.Max(UnclampedTargetVelocity.z, _playerVelocity.z);
            }
            else if (_insideZMinBounds)
            {
                UnclampedTargetVelocity.z = Mathf.Min(UnclampedTargetVelocity.z, _playerVelocity.z);
            }
        }

        private float _xViolationParam;
        /// <summary>
        /// Cap on the x catch-up factor; a reversal uses the cap directly.
        /// </summary>
        private const float _maxXViolationParameter = 1.25f;
        private float _leadEasementLeadBackoffLerpSpeed = 3f;
        private float _leadEasementCamSpeed;
        private float _smoothDampLeadEase;
        private float _playerSpeedToResetLeadNormal = 3f;
        private float _playerSpeedToResetLeadSideScrolling = 1f;
        private float _playerSpeedToResetLead;


        /// <summary>
        /// Builds UnclampedTargetVelocity from how far the player sits toward each bound, so the
        /// camera moves slowly near the ideal point and at or above player speed near an edge.
        /// Forced catch-up rules, burrow bumps and tail swipes then override parts of it.
        /// </summary>
        private void SetTargetVelocityToAvoidConstraintViolations()
        {
            Vector3 currPos = transform.position;

            if (Tracking.IsLedgeGrabbing)
            {
                // Caps the player speed used while ledge grabbing at 2; a zero velocity stays
                // zero.
                _playerVelocity = _playerVelocity.normalized * 2f;
            }

            // X factor is the player's distance from the far bound divided by the bound width.
            // With bounds at -4 and 4 and the ideal at 0, a player at 2 gives 6/8 = 0.75, a player
            // at the ideal gives 0.5, and a player on the edge gives 1.
            float lastMaxPointX = Tracking.Position.x > IdealPlayerPositionForCurrentViewport.x ? _topRightBound.x : _topLeftBound.x;
            float lastMinPointX = Tracking.Position.x > IdealPlayerPositionForCurrentViewport.x ? _topLeftBound.x : _topRightBound.x;
            _xViolationParam = Mathf.Abs(Tracking.Position.x - lastMinPointX) / Mathf.Abs(lastMaxPointX - lastMinPointX);
            if (isResettingX)
            {
                _xViolationParam = _maxXViolationParameter;
            }

            float xVelocity = _playerVelocity.x;
            float idealX = MyCamera.ViewportToWorldPoint(_desiredViewportPoint).x;
            // While the player moves mainly along z in a normal level with a leftover x lead, an
            // extra x speed damps toward the player's x distance from the unled ideal point.
            // CalculateLeadOffset backs the x lead off while this speed is nonzero.
            if (GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Normal 
                && (Mathf.Abs(_playerVelocity.x) < _playerSpeedToResetLead 
                && Mathf.Abs(_playerVelocity.z) > _playerSpeedToResetLead 
                && !Mathf.Approximately(_leadOffset.x, 0) && !isResettingX))
            {
                float dif = Tracking.Position.x - idealX;
                _leadEasementCamSpeed = Mathf.SmoothDamp(_leadEasementCamSpeed, dif, ref _smoothDampLeadEase, .3f);
            }
            else
            {
                _leadEasementCamSpeed = 0;
            }
            xVelocity += _leadEasementCamSpeed;
            // With factor 0.75 and player vx 4, the x target is 0.75 × 4 × 1.2 = 3.6; the factor
            // is clamped to 0 through 1.25.
            UnclampedTargetVelocity.x = Mathf.Clamp(_xViolationParam, 0, _maxXViolationParameter) * xVelocity * 1.2f;

            // Y factor runs from 0 at the ideal height to 1 at the top or bottom bound line,
            // clamped.
            float lastMaxPointY = TrackingPoint.y > IdealPlayerPositionForCurrentViewport.y ? _topLeftBound.y : _botLeftBound.y;
            float maxYParam = Mathf.Clamp01(Mathf.Abs(TrackingPoint.y - IdealPlayerPositionForCurrentViewport.y) / Mathf.Abs(lastMaxPointY - IdealPlayerPositionForCurrentViewport.y));


            if (Mathf.Abs(_playerVelocity.y) > 0.5f && !Tracking.GroundedOrClimbing && !Tracking.IsLedgeGrabbing)
            {
                // Airborne, the y target is set only when the player moves vertically toward the
                // rig's target position; otherwise the decayed value from earlier frames is kept.
                if (Mathf.Sign(_playerVelocity.y) == Mathf.Sign(((_targetPosition - currPos)).y))
                {
                    float yParamToUse = _aboveMaxBounds || _belowMinBounds ? (1.5f) : 1.2f;
                    UnclampedTargetVelocity.y = maxYParam * _playerVelocity.y * yParamToUse;
                }
            }
            else if ((Tracking.GroundedOrClimbing && Tracking.Velocity.y < .05f) || Tracking.IsLedgeGrabbing)
            {
                // Grounded or ledge grabbing, the camera moves toward the target height at up to
                // 10 × the y factor. During a ledge grab this ramps with grab progress, and a
                // grounded player moving faster the same way sets the speed.
                UnclampedTargetVelocity.y = Mathf.Sign((_targetPosition - currPos).y) * maxYParam * (Tracking.IsLedgeGrabbing ? Mathf.Clamp01(Tracking.ElapsedLedgeGrabTime / Tracking.LedgeGrabDuration) : 1f) * _groundedHeightChangedAdjustmentSpeed;
                if (Mathf.Sign(_playerVelocity.y) == Mathf.Sign(UnclampedTargetVelocity.y) && Mathf.Abs(_playerVelocity.y) > Mathf.Abs(UnclampedTargetVelocity.y) && !Tracking.IsLedgeGrabbing)
                {
                    UnclampedTargetVelocity.y = _playerVelocity.y;
                }
            }

            // Z factor uses the settings z offsets the same way as x, clamped to 0 through 1.
            float lastMaxZPoint = Tracking.Position.z > IdealPlayerPositionForCurrentViewport.z ? IdealPlayerPositionForCurrentViewport.z + FlatScreenCameraActiveSettings.ZOffsetMax : IdealPlayerPositionForCurrentViewport.z + FlatScreenCameraActiveSettings.ZOffsetMin;
            float lastMinZPoint = Tracking.Position.z > IdealPlayerPositionForCurrentViewport.z ? IdealPlayerPositionForCurrentViewport.z + FlatScreenCameraActiveSettings.ZOffsetMin : IdealPlayerPositionForCurrentViewport.z + FlatScreenCameraActiveSettings.ZOffsetMax;

            float zViolationParam = Mathf.Clamp01(Mathf.Abs(Tracking.Position.z - lastMinZPoint) / Mathf.Abs(lastMaxZPoint - lastMinZPoint));

            UnclampedTargetVelocity.z = zViolationParam * _playerVelocity.z * 1.2f;

            bool isPlayerNotMoving = Tracking.Velocity.magnitude < .3f && Mathf.Abs(_leadFov) > 1;
            Vector3 playerOffsetFromIdealPosition = Tracking.Position - IdealPlayerPositionForCurrentViewport;
            playerOffsetFromIdealPosition.y = 0;
            bool isSideScrolling = GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.SideScrolling;
            bool isNormalLevel = GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Normal;

            // X catch-up limits are 1.6 × the max lead, 5.28 in normal levels.
            bool pastMaxZOffset = playerOffsetFromIdealPosition.z > _maxZLeadOffset;
            bool pastMinZOffset = playerOffsetFromIdealPosition.z < _minZOffsetFromIdealPlayerPosition;
            bool pastPositiveXOffset = playerOffsetFromIdealPosition.x > _maxXLeadOffset * 1.6f && !isResettingX;
            bool pastNegativeXOffset = playerOffsetFromIdealPosition.x < _maxXLeadOffset * -1.6f && !isResettingX;
            // When the player stands still, during head-look, or in a side scroller past the lead
            // limit, the camera heads straight for the ideal point at 20 (80 during head-look).
            // The speed is capped to 3 × the distance, so 2 units away allows at most 6.
            if (isPlayerNotMoving || _isHeadLooking || ((isSideScrolling) && Mathf.Abs(playerOffsetFromIdealPosition.x) > _maxXLeadOffset))
            {
                Vector3 idealVelocity = Vector3.ClampMagnitude((playerOffsetFromIdealPosition.normalized * (_isHeadLooking ? 80f : 20f)), playerOffsetFromIdealPosition.magnitude * 3f);
  
                UnclampedTargetVelocity.x = idealVelocity.x;
                UnclampedTargetVelocity.z = idealVelocity.z;
            }
            else if (!_isHeadLooking && !isPlayerNotMoving && isNormalLevel)
            {
                // In normal levels beyond a z or x limit, the velocity on that axis is made at
                // least 2 × the offset toward the player; x compares with last frame's clamped
                // _targetVelocity.
                if (pastMinZOffset || pastMaxZOffset || pastNegativeXOffset || pastPositiveXOffset)
                {
                    Vector3 idealVelocity = playerOffsetFromIdealPosition * 2f;
                    if(pastMinZOffset || pastMaxZOffset)
                    {
                        float zVelocity = pastMinZOffset ? Mathf.Min(idealVelocity.z, UnclampedTargetVelocity.z): Mathf.Max(idealVelocity.z, UnclampedTargetVelocity.z);
                        UnclampedTargetVelocity.z = zVelocity;
                    }

                    if(pastNegativeXOffset || pastPositiveXOffset)
                    {
                        float clampedXVelocity = pastNegativeXOffset ? Mathf.Min(idealVelocity.x, _targetVelocity.x) : Mathf.Max(idealVelocity.x, _targetVelocity.x);
                        UnclampedTargetVelocity.x = clampedXVelocity;
                    }
                }
            }

            if (Tracking.IsBurrowBumping)
            {
                UnclampedTargetVelocity.x = _playerVelocity.x;
                UnclampedTargetVelocity.z = _playerVelocity.z;
            }

            if(Tracking.IsBurrowBumping || Tracking.ActionState == PlayerActionState.TailSwipe)
            {
                _currentAcceleration = FlatScreenCameraActiveSettings.PositionalSpeedAcceleration * 2f;
            }
            else
            {
                _currentAcceleration =  FlatScreenCameraActiveSettings.PositionalSpeedAcceleration;
            }
        }

        /// <summary>
        /// MyCamera's local pose is zeroed and its world pose set to CameraManager's, so the ideal
        /// point and the edge angles come from the rig's pose without local offsets; the local pose
        /// is restored afterwards.
        /// </summary>
        private void CalculateWorldspaceConstraintBounds()
        {
            Vector3 currLocalPos = MyCamera.transform.localPosition;
            Quaternion currLocalRot = MyCamera.transform.localRotation;

            MyCamera.transform.localPosition = Vector3.zero;
            MyCamera.transform.localRotation = Quaternion.identity;

            MyCamera.transform.position = CameraManager.Instance.transform.position;
            
            MyCamera.transform.rotation = CameraManager.Instance.transform.rotation;

            IdealPlayerPositionForCurrentViewport = MyCamera.ViewportToWorldPoint(_desiredViewportPoint);
            if (!Tracking.UnderExternalControl && !Tracking.IsBurrowBumping)
            {
                IdealPlayerPositionForCurrentViewport += _leadOffset;
            }


      
         
            // Rays through the top-centre and right-centre screen points give the angles from the
            // view axis to the top and side edges.
            Ray rayToTop = MyCamera.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height, 0));
            float angleToTop = Vector3.Angle(MyCamera.transform.forward, rayToTop.direction);
            Ray hitRayRight = MyCamera.ScreenPointToRay(new Vector3(Screen.width, Screen.height / 2f, 0));
            float angleToSide = Vector3.Angle(MyCamera.transform.forward, hitRayRight.direction);


            MyCamera.transform.localPosition = currLocalPos;
            MyCamera.transform.localRotation = currLocalRot;
   

            angleToTop *= Mathf.Deg2Rad;
            angleToSide *= Mathf.Deg2Rad;
            
            
            // With a vertical half-angle of 30° and _charOffset 10, the vertical half extent is 5.
            _xDistanceFromViewportMidpointToViewportBound = _charOffset * Mathf.Sin(angleToSide);
            _yDistanceFromViewportMidpointToViewportBound = _charOffset * Mathf.Sin(angleToTop);
                 

            // The full viewport height spans 2 × the half extent, so the top line is 2 × 5 × (0.8
            // - 0.5) = 3 above the ideal point for a max bound of 0.8 and a desired y of 0.5, and
            // the bottom line is 3 below for a min bound of 0.2.
            float maxYDistOffset = 2 * _yDistanceFromViewportMidpointToViewportBound * FlatScreenCameraActiveSettings.MaxScreenBounds.y - 2 * _yDistanceFromViewportMidpointToViewportBound * _desiredViewportPoint.y;
            float minYDistOffset = 2 * _yDistanceFromViewportMidpointToViewportBound * _desiredViewportPoint.y - 2 * _yDistanceFromViewportMidpointToViewportBound * FlatScreenCameraActiveSettings.MinScreenBounds.y;
            // X extents are measured from the viewport centre 0.5 rather than the desired x: with
            // a half width of 8 and min bound 0.2, the left edge is 8 - 3.2 = 4.8 left of the
            // ideal point.
            _topLeftBound = IdealPlayerPositionForCurrentViewport + (Vector3.up * maxYDistOffset + Vector3.left * (_xDistanceFromViewportMidpointToViewportBound - (_xDistanceFromViewportMidpointToViewportBound * 2 * FlatScreenCameraActiveSettings.MinScreenBounds.x)));
            _topRightBound = IdealPlayerPositionForCurrentViewport + (Vector3.up * maxYDistOffset + Vector3.right * ((_xDistanceFromViewportMidpointToViewportBound * 2 * FlatScreenCameraActiveSettings.MaxScreenBounds.x) - _xDistanceFromViewportMidpointToViewportBound));
            _botLeftBound = IdealPlayerPositionForCurrentViewport + (Vector3.down * minYDistOffset + Vector3.left * (_xDistanceFromViewportMidpointToViewportBound - (_xDistanceFromViewportMidpointToViewportBound * 2 * FlatScreenCameraActiveSettings.MinScreenBounds.x)));
            _botRightBound = IdealPlayerPositionForCurrentViewport + (Vector3.down * minYDistOffset + Vector3.right * ((_xDistanceFromViewportMidpointToViewportBound*2*FlatScreenCameraActiveSettings.MaxScreenBounds.x) - _xDistanceFromViewportMidpointToViewportBound));

            _belowMinBounds = Tracking.Position.y < _botLeftBound.y;
            _aboveMaxBounds = Tracking.Position.y > _topLeftBound.y;
            _leftOfMinBounds = Tracking.Position.x < _topLeftBound.x;
            _rightOfMaxBounds = Tracking.Position.x > _topRightBound.x;
            _beyondZMaxBounds = Tracking.Position.z > IdealPlayerPositionForCurrentViewport.z + FlatScreenCameraActiveSettings.ZOffsetMax;
            _insideZMinBounds = Tracking.Position.z < IdealPlayerPositionForCurrentViewport.z + FlatScreenCameraActiveSettings.ZOffsetMin;
        }
        /// <summary>
        /// The lead points opposite to movement in z and x, moving at a speed weighted by each
        /// axis's share of the direction. Below 1 unit per second of horizontal speed the targets
        /// hold and only the applied offset keeps damping. Head-look or IgnoreLeading zeroes
        /// everything.
        /// </summary>
        public void CalculateLeadOffset()
        {
            if (FlatScreenCameraActiveSettings == null) { return; }
            if (_isHeadLooking || FlatScreenCameraActiveSettings.IgnoreLeading)
            {
                _leadOffset = Vector3.zero;
                _xLead = 0;
                _zLead = 0;
                return;
            }
            LeadVelocity = Tracking.Velocity;
            LeadVelocity.y = 0;
            if (LeadVelocity.sqrMagnitude < 1)
            {

                _leadOffset.x = Mathf.SmoothDamp(_leadOffset.x, _xLead, ref _leadSmoothDampVelRefX, .2f);
                _leadOffset.z = Mathf.SmoothDamp(_leadOffset.z, _zLead, ref _leadSmoothDampVelRefZ, .2f);
                return;
            }

            // Moving along +z aims at -4.9, which the clamp turns into 0; moving along -z aims at
            // +4.9.
            _zLead = Mathf.MoveTowards(_zLead, Mathf.Sign(LeadVelocity.z) * -1 * _maxZLeadOffset, Time.deltaTime * _zLeadLerpSpeed * Mathf.Abs(LeadVelocity.normalized.z));
            _zLead = Mathf.Clamp(_zLead, _minZLeadOffset, _maxZLeadOffset);
            _leadOffset.z = Mathf.SmoothDamp(_leadOffset.z, _zLead, ref _leadSmoothDampVelRefZ, .2f);

            if (FlatScreenCameraActiveSettings.IgnoreXLeading)
            {
                _leadOffset.x = 0;
                _xLead = 0;
                return;
            }

            // A reversal starts when the x lead is past its fraction of max on the side the player
            // now moves toward. In a normal level, _xLead of 3 after moving toward -x, with vx now
            // 4, passes 2.31 with the same sign.
            bool getReverseParams = !isResettingX && Mathf.Abs(_xLead) > _maxXLeadOffset * _maxOffsetPercentageToResetLead && Mathf.Sign(_xLead) == Mathf.Sign(LeadVelocity.x);
  
            // A reversal stops when the offset reaches the reverse target on the new side, when
            // the player moves in the reversal direction itself, or when |vx| falls to the reset
            // threshold.
            bool shouldStopResetting = Mathf.Approximately(Mathf.Sign(_leadOffset.x), Mathf.Sign(_reverseDirX)) && Mathf.Abs(_leadOffset.x) >= Mathf.Abs(_reverseTarget);
            bool shouldStopResettingXDirectionChanged = Mathf.Sign(LeadVelocity.x) == Mathf.Sign(_reverseDirX);
            bool shouldStopResettingLead = isResettingX && (shouldStopResettingXDirectionChanged || shouldStopResetting);
            isResettingX = !shouldStopResettingLead && (isResettingX || getReverseParams) && Mathf.Abs(LeadVelocity.x) > _playerSpeedToResetLead;
            if (getReverseParams && isResettingX)
            {
                // Offset 3 gives reversal direction -1 and a reverse target of -2.31 in normal
                // levels.
                _reverseDirX = Mathf.Sign(_leadOffset.x) * -1;
                _reverseTarget = _reverseDirX * _maxXLeadOffset * _reverseTargetPercentageOfMaxLead;
            }

            if (isResettingX)
            {
                // During a reversal the lead moves toward the full opposite max at
                // _leadResetSpeed, 2 per second in normal levels.
                _xLead = Mathf.MoveTowards(_xLead, _reverseDirX * _maxXLeadOffset, Time.deltaTime * _leadResetSpeed);
            }
            else if(!Mathf.Approximately(_leadEasementCamSpeed, 0))
            {
                _xLead = Mathf.MoveTowards(_xLead, 0, Time.deltaTime * _leadEasementLeadBackoffLerpSpeed);
            }
            else
            {
                _xLead = Mathf.MoveTowards(_xLead, Mathf.Sign(LeadVelocity.x) * -1 * _maxXLeadOffset, Time.deltaTime * _xLeadLerpSpeed * Mathf.Abs(LeadVelocity.normalized.x));
                _xLead = Mathf.Clamp(_xLead, _minXLeadOffset, _maxXLeadOffset);
            }

            // A reversal uses a 0.25 s damp time, otherwise the level type's damp time.
            _leadOffset.x = Mathf.SmoothDamp(_leadOffset.x, _xLead, ref _leadSmoothDampVelRefX, isResettingX ? .25f : _leadXSmoothDampTime);
        }

        /// <summary>
        /// Detects idle head-look rather than zooming: disabled head-look or fixed orbit or pitch
        /// skip it. Motion counts when the player moves or is off flat ground. Disabled input,
        /// cutscenes and dialogue count as input. Idle needs both times older than _timeUntilIdle,
        /// so input at 10 s and motion at 12 s with 4 s give idle after 16 s.
        /// </summary>
        private void CalculateIdleFovZoom()
        {
            if(Tracking == null) { return; }
            if (FlatScreenCameraActiveSettings != null)
            {
                if(FlatScreenCameraActiveSettings.HeadLookDisabled || FlatScreenCameraActiveSettings.FixedOrbit || FlatScreenCameraActiveSettings.FixedPitch)
                {
                    return;
                }
            }

            _lastPossibleMotionTime = ((_playerVelocity.sqrMagnitude > .1f) || !PlayerController.Instance.OnFlatGround) ? Time.time : _lastPossibleMotionTime;

            if (_playerControlAlreadyLocked)
            {
                _lastPossibleMotionTime = Time.time;
            }

            if(!Tracking.Input.InputEnabled || CutsceneSequence.HasActiveCutscene || DialogueManager.Instance.IsPlaying())
            {
                _lastPossibleInputTime = Time.time;
            }

            _lastPossibleInputTime = Mathf.Max(Tracking.Input.LastInputTime, _lastPossibleInputTime);

            _isPlayerIdle = (Time.time - _lastPossibleInputTime > _timeUntilIdle) && (Time.time - _lastPossibleMotionTime > _timeUntilIdle) && !_playerControlAlreadyLocked;

            // While idle, BeginHeadLook is called each frame; under the old camera this is skipped
            // while a shake runs.
            if (_isPlayerIdle && (!_isShaking || CameraManager.Instance.IsCinemachineActive))
            {
                _isIdleLooking = true;
                _isInNonUserInitiatedHeadLook = true;
                _headLookTime = Time.time;
                BeginHeadLook();
            }
            else if(_isIdleLooking && Tracking.Input.LastInputTime > _headLookTime)
            {
                if(!_isLevelStartHeadLook || Tracking.Input.LastInputTime > CutsceneSequence.LastCutsceneEndTime)
                {
                    _isIdleLooking = false;
                    EndHeadLook();
                }
            }

        }

        /// <summary>
        /// Runs the motion step in a fixed order. The lead comes first so the bounds include it.
        /// The tracking point is set before the bounds, so it uses last frame's bound flags. The
        /// target position is pushed out of repellers. Then the velocity target is built, leashed
        /// and clamped, Velocity accelerates and the transform moves, and finally input rotation
        /// and shake are sampled.
        /// </summary>
        public void CalculateTransformations()
        {

            if (FlatScreenCameraActiveSettings == null)
            {
                DebugPlayful.LogError("FlatScreen Camera Settings are null");
                return;
            }
            if (MyCamera == null) { DebugPlayful.LogError("refcam null"); return; }
            if (Tracking == null) { if (PlayerController.Instance != null) { DebugPlayful.LogError("Tracking null"); } return; }
            if (!_baseInitialized) { return; }

            PlayerController player = Tracking;

            _playerControlAlreadyLocked = !player.MovementEnabled || player.UnderExternalControl;
            // A dead player or one below the level's death height freezes the camera in place.
            if (player.IsDead || player.transform.position.y < GameConfiguration.Instance.ActiveLevelSettings.DeathY) { return; }
            if (ActiveZone != null && ActiveZone.FixedPoint) { return; }


            // Fixed-to-player mode skips all framing and just follows the player by the offset
            // stored in GetDesiredPosition.
            if (FlatScreenCameraActiveSettings.IsFixedToPlayer)
            {
                if(PlayerController.Instance != null && !PlayerController.Instance.IsDead)
                {
                    transform.position = PlayerController.Instance.transform.position +_desiredFixedOffset + AdditionalPositionOffset;
                }
                return;
            }

            CalculateLeadOffset();

            _resetViewportPosToGroundedPos = false;

            transform.rotation = Quaternion.AngleAxis(FlatScreenCameraActiveSettings.DesiredCameraAngle, Vector3.right);

            SetTrackingPoint();
            CalculateWorldspaceConstraintBounds();

            _targetPosition = transform.position;
            // The target position shifts the rig by the gap between the tracking point, or the
            // axis position, and the ideal point.
            if (FlatScreenCameraActiveSettings.CameraModeSetting == CameraMode.Boxed)
            {
                _targetPosition += (TrackingPoint - IdealPlayerPositionForCurrentViewport);
            }
            else if (FlatScreenCameraActiveSettings.CameraModeSetting == CameraMode.AxisLocked)
            {
                _targetPosition += (_playerPositionAlongAxis - IdealPlayerPositionForCurrentViewport);
            }

            _targetPosition = GetPointOutsideRepeller(_targetPosition);


            UnclampedTargetVelocity = Vector3.MoveTowards(UnclampedTargetVelocity, Vector3.zero, _additionalYAcceleration / 3f * Time.deltaTime);

            SetTargetVelocityToAvoidConstraintViolations();

            if (!Tracking.IsLedgeGrabbing)
            {
                LeashTargetVelocity();
            }

            // Velocity moves toward the target by _currentAcceleration per second as a vector; y
            // then moves separately at 60 per second. With acceleration 20 at 50 fps, that is 0.4
            // per frame overall and up to 1.2 in y.
            _targetVelocity = Vector3.ClampMagnitude(UnclampedTargetVelocity, FlatScreenCameraActiveSettings.MaximumPositionalSpeed);
            if (FlatScreenCameraActiveSettings.CameraModeSetting == CameraMode.AxisLocked)
            {
                _targetVelocity = Vector3.Project(_targetVelocity, FlatScreenCameraActiveSettings.Axis.normalized);
            }

            Velocity = Vector3.MoveTowards(Velocity, _targetVelocity, _currentAcceleration * Time.deltaTime);
            Velocity.y = Mathf.MoveTowards(Velocity.y, _targetVelocity.y, _additionalYAcceleration * Time.deltaTime);

            if (Tracking.Frozen)
            {
                Velocity.y = 0;
            }
            Vector3 currPos = transform.position;
            Vector3 step = Velocity * Time.deltaTime;
            Vector3 newPos = currPos + step;

            transform.position = newPos;
            LastTrackingPoint = TrackingPoint;

            ApplyInputRotation();
            ApplyScreenShake();
        }

        /// <summary>
        /// Fixed orbit or pitch keeps its pose unless a cutscene asks for the reset. Otherwise the
        /// orbit bone returns to identity and the pitch clip is sampled at neutral.
        /// </summary>
        public void RemoveAllInputRotation(bool isCutscene=false)
        {
            if(FlatScreenCameraActiveSettings != null && !isCutscene)
            {
                if(FlatScreenCameraActiveSettings.FixedOrbit || FlatScreenCameraActiveSettings.FixedPitch)
                {
                    return;
                }
            }
            _horizontalOrbitParam = 0;
            _orbitAngleHorizontal = 0;
            _orbitTargetAngleHorizontal = 0;
            _orbitBone.transform.localPosition = Vector3.zero;
            _orbitBone.transform.localRotation = Quaternion.identity;
            _hasAutoPitch = false;

            _targetPitchAnimationTimeValue = _neutralPitchAnimTime;
            _cameraAnimation[_activePitchAnim].time = _neutralPitchAnimTime;
            _cameraAnimation[_activePitchAnim].enabled = true;
            _cameraAnimation[_activePitchAnim].weight = 1f;
            _cameraAnimation.Sample();
            _cameraAnimation[_activePitchAnim].enabled = false;
        }

        /// <summary>
        /// Pitch, orbit and vertical head-look are each sampled in turn, then the head target is
        /// aimed, and the lead FOV is added last.
        /// </summary>
        private void ApplyInputRotation()
        {
            if (Tracking == null || CameraManager.Instance == null || !CameraManager.Instance.CameraEnabled) { return; }

            ApplyVerticalPitchAnimation();
            ApplyHorizontalOrbit();
            ApplyVerticalHeadLook();
            SetLuckyLookAtPosition();

            MyCamera.fieldOfView += _leadFov;
        }

        /// <summary>
        /// During head-look the head aims at a point 10 units toward the camera, with the upward
        /// part tripled. It is released when the angle to the player's forward is 90° or more.
        /// Outside head-look the forced target is cleared only if it is this camera's object, so
        /// targets from other systems stay.
        /// </summary>
        private void SetLuckyLookAtPosition()
        {
            if (Tracking == null) { return; }

            PlayerHeadLookController headlook = Tracking.GetComponent<PlayerHeadLookController>();
            if (headlook == null) { return; }

            if (_isHeadLooking)
            {
                Vector3 dirToCamera = MyCamera.transform.position - _luckyHeadBone.transform.position;

                dirToCamera.Normalize();
                if (dirToCamera.y > 0)
                {
                    dirToCamera.y *= 3.5f;
                }

                float angle = Mathf.Acos(Vector3.Dot(dirToCamera, Tracking.transform.forward.normalized)) * Mathf.Rad2Deg;
                if (Mathf.Abs(angle) < _maxAngleForLuckyToTurnHead)
                {
                    _headLookTarget.transform.position = _luckyHeadBone.transform.position + dirToCamera * 10f;
                    headlook.ForcedLookTarget = _headLookTarget.transform;
                }
                else
                {
                    headlook.ForcedLookTarget = null;
                }
            }
            else if (headlook.ForcedLookTarget != null && headlook.ForcedLookTarget.gameObject.Equals(_headLookTarget))
            {
                headlook.ForcedLookTarget = null;
            }
        }

        public void SmoothRecenterCameraInput()
        {
            _recenteringCameraPitchInput = true;
            SmoothRecenterCameraOrbitInput();
        }

        public void SmoothRecenterCameraOrbitInput()
        {
            _recenteringCameraOrbitInput = true;
            _orbitTargetAngleHorizontal = 0;
        }

        private float _destinationAnimationTime;
        private float _headLookTime;

        /// <summary>
        /// Drives the pitch clip toward a time: pitching up goes to the clip length, down to 0
        /// (head-look). A positive destination overrides both, so 0 cannot be passed as an
        /// override, and stopAtNeutral overrides everything. With speed 33 at 60 fps the target
        /// moves about 0.55 clip seconds per frame before damping.
        /// </summary>
        public void AutoPitch(bool pitchUp, bool stopAtNeutral = false, float destination = -1, float autoPitchSpeed=33f)
        {
            _isAutoPitching = true;
            _recenteringCameraPitchInput = false;
            _rightStickPitchInput.y = pitchUp ? Vector2.up.y : Vector2.down.y;
            _autoPitchSpeed = autoPitchSpeed;
            _targetPitchAnimationTimeValue = _cameraAnimation[_activePitchAnim].time;
            _destinationAnimationTime = pitchUp ? _cameraAnimation[_activePitchAnim].length : 0;
            if (destination > 0)
            {
                _destinationAnimationTime = destination;
            }
            if (stopAtNeutral)
            {
                _destinationAnimationTime = _neutralPitchAnimTime;
            }
        }

        private void EndAutoPitch()
        {
            _destinationAnimationTime = _neutralPitchAnimTime;
            _rightStickPitchInput = Vector2.zero;
            _isAutoPitching = false;
            _autoPitchSpeed = _pitchAnimationSpeed;
        }

        [SerializeField] private float _pitchAnimationSpeed = 33f;
        private float _autoPitchSpeed;
        /// <summary>
        /// Marks an idle level-start head-look, turns the player to face back, and sends the
        /// level-start hint with PlayerController.NoRecentInput as its condition.
        /// </summary>
        public void LevelStartCinemachineHeadlook()
        {
            _isIdleLooking = true;
            _isLevelStartHeadLook = true;
            PlayerController.Instance.VisualController.SetLookForward(Vector3.back);
            CameraManager.Instance.FreeLookCameraModifier.SendEvent(new CameraHintEvent(this, _levelStartIdleCameraHint, PlayerController.NoRecentInput));
        }

        private void BeginCinemachineHeadlook()
        {
            // Passes IsIdleHeadLookActive as the hint's condition, tied to _isIdleLooking.
            CameraManager.Instance.FreeLookCameraModifier.SendEvent(new CameraHintEvent(this, _idleCameraHint,IsIdleHeadLookActive));
        }
        private bool IsIdleHeadLookActive()
        {
            return _isIdleLooking;
        }

        private void EndCinemachineHeadlook()
        {
            _isLevelStartHeadLook = false;
        }

        /// <summary>
        /// Under Cinemachine, idle head-look only sends a hint. Otherwise a hard cut samples the
        /// pitch at 0 at once, and a soft start auto-pitches down. Only user-started head-looks
        /// lock the player's position.
        /// </summary>
        private void BeginHeadLook(bool hardCut = false)
        {
            if (CameraManager.Instance.IsCinemachineActive && _isIdleLooking)
            {
                BeginCinemachineHeadlook();
                _isHeadLooking = true;
                return;
            }
            if(hardCut)
            {
                SetCameraAnimationTimeAndSample(_activePitchAnim, 0);
                _destinationAnimationTime = 0f;
                _recenteringCameraPitchInput = false;
                _isAutoPitching = true;
                _targetPitchAnimationTimeValue = 0f;
                _autoPitchSpeed = _pitchAnimationSpeed;
            }
            else
            {
                AutoPitch(false, false);
            }
            if (!_isHeadLooking && _destinationAnimationTime == 0f)
            {
                _headLookTime = Time.time;
            }

            if (!_isInNonUserInitiatedHeadLook)
            {
                Tracking.AddPositionLock(this);
            }

            Tracking.IsHeadLooking = true;
            _isHeadLooking = true;
        }

        /// <summary>
        /// An auto head-look ignores this until its input-disable time has passed. After that the
        /// flags clear, the position lock is released once pitched out, and pitch and orbit
        /// recenter.
        /// </summary>
        public void EndHeadLook()
        {
            if (CameraManager.Instance.IsCinemachineActive)
            {
                EndCinemachineHeadlook();
                _isHeadLooking = false;
                return;
            }

            if (_headLookPlayingAutoAnim && Time.time - _autoHeadLookStartTime < _autoHeadLookMoment.TimeToDisablePlayerInput)
            {
                return;
            }

            _isHeadLooking = false;
            Tracking.IsHeadLooking = false;
            _isInNonUserInitiatedHeadLook = false;
            StartCoroutine(RemoveHeadLookMovementLock());

            if (_headLookPlayingAutoAnim)
            {
                EndAutoHeadLook();
            }

            SmoothRecenterCameraInput();
        }

        /// <summary>
        /// Waits until pitched out or 2 seconds pass, then releases the lock only if no new
        /// head-look began in the meantime.
        /// </summary>
        private IEnumerator RemoveHeadLookMovementLock()
        {
            float safetyLockTimeOut = Time.time;
            while (!_isFullyPitchedOut && Time.time < safetyLockTimeOut + 2)
            {
                yield return null;
            }
            if (!_isHeadLooking)
            {
                Tracking.RemovePositionLock(this);
            }
        }

        /// <summary>
        /// A null or missing clip name is ignored; otherwise that one state is posed at the given
        /// time.
        /// </summary>
        private void SetCameraAnimationTimeAndSample(string clipName, float sampleTime)
        {
            if (string.IsNullOrEmpty(clipName) || _cameraAnimation[clipName] == null)
            {
                return;
            }

            _cameraAnimation[clipName].time = sampleTime;
            _cameraAnimation[clipName].enabled = true;
            _cameraAnimation[clipName].weight = 1f;
            _cameraAnimation.Sample();
            _cameraAnimation[clipName].enabled = false;
        }

        /// <summary>
        /// Fixed pitch samples FixedPitchParam × clip length and resets the FOV. Otherwise a
        /// finished auto-pitch ends, head-look input is checked, and the clip time moves toward
        /// neutral when recentering or by input speed, smoothed over 0.19 s. With no input it just
        /// settles on the target time.
        /// </summary>
        private void ApplyVerticalPitchAnimation()
        {
            if (FlatScreenCameraActiveSettings.FixedPitch)
            {
                float time = FlatScreenCameraActiveSettings.FixedPitchParam * _cameraAnimation[_activePitchAnim].length;

                if (FlatScreenCameraActiveSettings.FixedPitch)
                {
                    _targetPitchAnimationTimeValue = time;
                    SetCameraAnimationTimeAndSample(_activePitchAnim, time);
                    CameraManager.Instance.GetCameraComponent().fieldOfView = FlatScreenCameraActiveSettings.Fov;
                    return;
                }
            }

            if (_isAutoPitching)
            {
                if ((_rightStickPitchInput.y < 0 && _targetPitchAnimationTimeValue <= _destinationAnimationTime)
                    || (_rightStickPitchInput.y > 0 && _targetPitchAnimationTimeValue >= _destinationAnimationTime))
                {
                    EndAutoPitch();
                }
            }

            CheckForHeadLookInput();

            if (_recenteringCameraPitchInput || (Mathf.Abs(_rightStickPitchInput.y) > _rightStickInputThreshhold 
                && (_targetPitchAnimationTimeValue > 0 || _rightStickPitchInput.y > 0 || _targetPitchAnimationTimeValue < _cameraAnimation[_activePitchAnim].length
                || _rightStickPitchInput.y < 0)))
            {
                float currentPitchAnimationTime = _cameraAnimation[_activePitchAnim].time;

                if (_recenteringCameraPitchInput)
                {
                    _targetPitchAnimationTimeValue = Mathf.MoveTowards(currentPitchAnimationTime, _neutralPitchAnimTime, (_isAutoPitching ? _autoPitchSpeed : _pitchAnimationSpeed) * Time.deltaTime);
                    float t = Mathf.SmoothDamp(currentPitchAnimationTime, _targetPitchAnimationTimeValue, ref _pitchSmoothDampSpeed, .19f);
                    _cameraAnimation[_activePitchAnim].time = t;
                }
                else
                {
                    // An auto-pitch into a user head-look locks player position once the clip is
                    // under 30% of its length.
                    if (!_isInNonUserInitiatedHeadLook && _destinationAnimationTime == 0 && _isAutoPitching && _cameraAnimation[_activePitchAnim].time < _cameraAnimation[_activePitchAnim].length * .3f)
                    {
                        Tracking.AddPositionLock(this);
                    }
                    _targetPitchAnimationTimeValue = currentPitchAnimationTime + _rightStickPitchInput.y * (_isAutoPitching ? _autoPitchSpeed : _pitchAnimationSpeed) * Time.deltaTime;
                    _targetPitchAnimationTimeValue = Mathf.Clamp(_targetPitchAnimationTimeValue, 0, _cameraAnimation[_activePitchAnim].length);

                    float t = Mathf.SmoothDamp(currentPitchAnimationTime, _targetPitchAnimationTimeValue, ref _pitchSmoothDampSpeed, .19f);
                    _cameraAnimation[_activePitchAnim].time = t;
                }

                SetCameraAnimationTimeAndSample(_activePitchAnim, _cameraAnimation[_activePitchAnim].time);
            }
            else
            {
                _cameraAnimation[_activePitchAnim].time = Mathf.SmoothDamp(_cameraAnimation[_activePitchAnim].time, _targetPitchAnimationTimeValue, ref _pitchSmoothDampSpeed, .19f);
                SetCameraAnimationTimeAndSample(_activePitchAnim, _cameraAnimation[_activePitchAnim].time);
            }

            if(MyCamera != null && FlatScreenCameraActiveSettings != null && FlatScreenCameraActiveSettings.IgnoreAnimationFov)
            {
                MyCamera.fieldOfView = FlatScreenCameraActiveSettings.Fov;
            }
        }

        /// <summary>
        /// Head-look is allowed in Flyby, or in the default state with no action while grounded on
        /// some ground.
        /// </summary>
        private bool IsPlayerInMotorStateForHeadLook()
        {
            if(Tracking.ControllerState == PlayerControllerState.Flyby)
            {
                return true;
            }else if (Tracking.ControllerState != PlayerControllerState.Default || Tracking.ActionState != PlayerActionState.None)
            {
                return false;
            }
            else
            {
                switch (Tracking.MoveState)
                {
                    case PlayerMoveState.Grounded:
                    {
                        return Tracking.GroundTracker.OnAnyGround;
                    }
                    default:
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// A press starts a head-look only when pitched out, allowed by the settings and in a
        /// fitting player state. A user head-look ends when aim is released; an idle one ends on
        /// later input once it is no longer idle and no auto clip runs.
        /// </summary>
        private void CheckForHeadLookInput()
        {
            _isFullyPitchedOut = Mathf.Abs(_cameraAnimation[_activePitchAnim].time - _neutralPitchAnimTime) < .3f;
            _isFullyPitchedIn = Mathf.Approximately(_targetPitchAnimationTimeValue, 0);

            bool shouldCancelUserHeadLook = !Tracking.Input.AimPressedAbsolute && !(_isInNonUserInitiatedHeadLook);
            bool shouldCancelIdleHeadLook = (!_isIdleLooking && _isInNonUserInitiatedHeadLook && !_headLookPlayingAutoAnim && Tracking.Input.LastInputTime > _headLookTime);

            if (_headLookPressed && !_isHeadLooking && _isFullyPitchedOut )
            {
                if (!FlatScreenCameraActiveSettings.HeadLookDisabled && !FlatScreenCameraActiveSettings.FixedOrbit && !FlatScreenCameraActiveSettings.FixedPitch)
                {
                    if (IsPlayerInMotorStateForHeadLook())
                    {
                        BeginHeadLook();
                    }
                }
            }
            else if (_isHeadLooking && (shouldCancelUserHeadLook||shouldCancelIdleHeadLook))
            {
                
                EndHeadLook();
                
            }
        }

        private bool _headLookPlayingAutoAnim;
        [SerializeField]
        [HideInInspector]
        private float _autoVerticalHeadLookParam;
        [SerializeField]
        [HideInInspector]
        private float _autoOrbitHeadLookParam;
        private float _currentAutoHeadLookAnimTime;
        private AutoHeadLookMoment _autoHeadLookMoment;
        private float _autoHeadLookAnimDuration;
        private bool _autoHeadLookHasVertClip;
        private bool _autoHeadLookHasOrbitClip;
        private float _autoHeadLookStartTime;
        private bool _isInNonUserInitiatedHeadLook;

        /// <summary>
        /// The duration is the longer of the orbit and vertical clips, and playback starts at
        /// AnimStartTime times that duration, a fraction of it. Clips are checked first, so a
        /// missing one is skipped.
        /// </summary>
        public void BeginAutoHeadLookAnim(AutoHeadLookMoment autoHeadLookMoment)
        {
            _autoOrbitHeadLookParam = 0;
            _autoVerticalHeadLookParam = 0;
            _autoHeadLookMoment = autoHeadLookMoment;
            _currentAutoHeadLookAnimTime = 0;

            _headLookPlayingAutoAnim = true;
            _autoHeadLookStartTime = Time.time;

            _isInNonUserInitiatedHeadLook = true;

            VerifyAutoHeadLookAnimClips();

            float orbitAnimDuration = _autoHeadLookHasOrbitClip ? _cameraAnimation[_autoHeadLookMoment.OrbitHeadLookAnimName].length : 0;
            float verticalAnimDuration = _autoHeadLookHasVertClip ? _cameraAnimation[_autoHeadLookMoment.VerticalHeadLookAnimName].length : 0;

            _autoHeadLookAnimDuration = Mathf.Max(verticalAnimDuration, orbitAnimDuration);

            _currentAutoHeadLookAnimTime = _autoHeadLookAnimDuration * _autoHeadLookMoment.AnimStartTime;

            BeginHeadLook(_autoHeadLookMoment.HardCutToHeadLook);
        }
        private bool _autoHeadLookAfterSpawnWarp;
        private AutoHeadLookMoment _spawnAutoHeadLookMoment;

        /// <summary>
        /// Stored and played once after the next spawn warp in DoMotorUpdate.
        /// </summary>
        public void SetSpawnAutoHeadLook(AutoHeadLookMoment spawnLook)
        {
            _spawnAutoHeadLookMoment = spawnLook;
            _autoHeadLookAfterSpawnWarp = true;
        }

        /// <summary>
        /// A blank or missing clip name marks that clip absent; a name the Animation lacks also
        /// logs an error.
        /// </summary>
        private void VerifyAutoHeadLookAnimClips()
        {
            if (string.IsNullOrEmpty(_autoHeadLookMoment.OrbitHeadLookAnimName))
            {
                _autoHeadLookHasOrbitClip = false;
            }
            else
            {
                if (_cameraAnimation[_autoHeadLookMoment.OrbitHeadLookAnimName] == null)
                {
                    _autoHeadLookHasOrbitClip = false;
                    DebugPlayful.LogError("AutoHeadLookMoment orbit anim name not found");
                }
                else
                {
                    _autoHeadLookHasOrbitClip = true;
                }
            }

            if (string.IsNullOrEmpty(_autoHeadLookMoment.VerticalHeadLookAnimName))
            {
                _autoHeadLookHasVertClip = false;
            }
            else
            {
                if (_cameraAnimation[_autoHeadLookMoment.VerticalHeadLookAnimName] == null)
                {
                    _autoHeadLookHasVertClip = false;
                    DebugPlayful.LogError("AutoHeadLookMoment vertical anim name not found");
                }
                else
                {
                    _autoHeadLookHasVertClip = true;
                }
            }
        }


        /// <summary>
        /// Releases the player if the moment controls it, then ends the head-look or, when it
        /// continues, restarts _headLookTime so later input is measured from now.
        /// </summary>
        private void EndAutoHeadLook()
        {
            _headLookPlayingAutoAnim = false;

            if (_autoHeadLookMoment.IsControllingPlayer)
            {
                _autoHeadLookMoment.ReleasePlayer();
            }

            if (_autoHeadLookMoment.EndHeadLookAfterAnim && _isHeadLooking)
            {
                EndHeadLook();
            }
            else if (_isHeadLooking)
            {
                _headLookTime = Time.time;
            }
        }


        /// <summary>
        /// Returns true for every frame an auto clip is active, including the frame it ends, so
        /// ApplyVerticalHeadLook skips manual control. Playback stops past AnimEndTime or on new
        /// input after the input-disable time. It can wait until fully pitched in before sampling.
        /// </summary>
        private bool UpdateAutoVerticalHeadLookAnimation(float currentHeadLookAnimTime, float speed)
        {
            if (_headLookPlayingAutoAnim)
            {
                _currentAutoHeadLookAnimTime += Time.deltaTime;

                if (_currentAutoHeadLookAnimTime > _autoHeadLookAnimDuration * _autoHeadLookMoment.AnimEndTime)
                {
                    EndAutoHeadLook();
                    return true;
                }

                if (Time.time - _autoHeadLookStartTime > (_autoHeadLookMoment.TimeToDisablePlayerInput))
                {
                    if (_autoHeadLookMoment.IsControllingPlayer)
                    {
                        _autoHeadLookMoment.ReleaseControl();
                    }
                    if (Tracking.Input.LastInputTime > _headLookTime)
                    {
                        EndAutoHeadLook();
                        return true;
                    }
                }

                if ((_isFullyPitchedIn && _autoHeadLookMoment.WaitsUntilFullyZoomedInToBeginAnimating) 
                    || !_autoHeadLookMoment.WaitsUntilFullyZoomedInToBeginAnimating)
                {
                    if (_autoHeadLookHasVertClip)
                    {
                        SetCameraAnimationTimeAndSample(_autoHeadLookMoment.VerticalHeadLookAnimName, _currentAutoHeadLookAnimTime);
                        _targetVerticalHeadLookAnimTime = Mathf.MoveTowards(currentHeadLookAnimTime, _autoVerticalHeadLookParam * _cameraAnimation[_verticalHeadLookAnimName].length, speed * Time.deltaTime);
                        _targetVerticalHeadLookAnimTime = Mathf.Clamp(_targetVerticalHeadLookAnimTime, 0, _cameraAnimation[_verticalHeadLookAnimName].length);

                        float t = Mathf.SmoothDamp(currentHeadLookAnimTime, _targetVerticalHeadLookAnimTime, ref headLookSmoothDampSpeed, .1f);

                        SetCameraAnimationTimeAndSample(_verticalHeadLookAnimName, t);
                    }
                } 
                return true;
            }
            return false;
        }

        float headLookSmoothDampSpeed;
        /// <summary>
        /// Pitched in with stick input, the target moves toward input × clip length at 8 × |input|.
        /// With a 2 s clip, input 0.5 aims at 1, and negative input clamps at 0. Without input it
        /// settles to neutral at 10 per second, or 6.15 when the time is above 0. Sampling is
        /// skipped while a shake runs.
        /// </summary>
        private void ApplyVerticalHeadLook()
        {
            float currentHeadLookAnimTime = _cameraAnimation[_verticalHeadLookAnimName].time;
            float userVerticalInput = Tracking.Input.RawInputAbsolute.y * (IsPitchInverted ? 1 : -1);
            bool pitchedIn = Mathf.Approximately(_targetPitchAnimationTimeValue, 0);

            float headLookSpeed;
            float pitchInHeadLookSpeed = 8f;
            float pitchOutUpHeadLookScale = .7f;
            float pitchOutHeadLookSpeed = 6f;

            if (pitchedIn)
            {
                headLookSpeed = pitchInHeadLookSpeed;
                if (!_headLookPlayingAutoAnim)
                {
                    headLookSpeed *= Mathf.Abs(userVerticalInput);
                }
            }
            else
            {
                headLookSpeed = pitchOutHeadLookSpeed;
            }

            if (UpdateAutoVerticalHeadLookAnimation(currentHeadLookAnimTime, headLookSpeed))
            {
                return;
            }

            if (_isHeadLooking && pitchedIn && !_recenteringCameraPitchInput && Mathf.Abs(userVerticalInput) > _rightStickInputThreshhold)
            {
                bool dir = userVerticalInput>0;
                if (dir && !pitchedIn)
                {
                    headLookSpeed *= pitchOutUpHeadLookScale;
                }
                if (!pitchedIn)
                {
                    _targetVerticalHeadLookAnimTime = currentHeadLookAnimTime + (userVerticalInput * (headLookSpeed) * Time.deltaTime);
                }
                else
                {
                    _targetVerticalHeadLookAnimTime = Mathf.MoveTowards(currentHeadLookAnimTime, (userVerticalInput * _cameraAnimation[_verticalHeadLookAnimName].length), headLookSpeed * Time.deltaTime);
                }
            }
            else
            {
                float scaledSpeed = 10f;
                float settleSpeedScale = .615f;
                if (_cameraAnimation[_verticalHeadLookAnimName].time > 0)
                {
                    scaledSpeed *= settleSpeedScale;
                }
                _targetVerticalHeadLookAnimTime = Mathf.MoveTowards(currentHeadLookAnimTime, _neutralVerticalHeadLookAnimTime, scaledSpeed * Time.deltaTime);
            }

            if(!_isShaking)
            {
                float smoothDamp = .1f;
                _targetVerticalHeadLookAnimTime = Mathf.Clamp(_targetVerticalHeadLookAnimTime, 0, _cameraAnimation[_verticalHeadLookAnimName].length);

                float t = Mathf.SmoothDamp(currentHeadLookAnimTime, _targetVerticalHeadLookAnimTime, ref headLookSmoothDampSpeed, smoothDamp);

                SetCameraAnimationTimeAndSample(_verticalHeadLookAnimName, t);

            }
        }

        /// <summary>
        /// Resets the bone and rotates it FixedOrbitParam degrees around the ideal point, then
        /// syncs both angles so ApplyHorizontalOrbit stops reapplying it.
        /// </summary>
        private void ApplyFixedOrbit()
        {
            if(FlatScreenCameraActiveSettings != null && FlatScreenCameraActiveSettings.FixedOrbit)
            {
                _orbitBone.transform.localPosition = Vector3.zero;
                _orbitBone.transform.localRotation = Quaternion.identity;
                _orbitBone.transform.RotateAround(IdealPlayerPositionForCurrentViewport, Vector3.down, FlatScreenCameraActiveSettings.FixedOrbitParam);
                _orbitTargetAngleHorizontal = FlatScreenCameraActiveSettings.FixedOrbitParam;
                _orbitAngleHorizontal = FlatScreenCameraActiveSettings.FixedOrbitParam;
            }
        }

        float orbitInput;
        /// <summary>
        /// Outside head-look, pitched out, a push over 0.25 below 2.2° orbits to 60 × 0.6 = 36° on
        /// that side. Pushing opposite beyond 2.2° returns to 0. Head-look maps the stick (or the
        /// auto clip) to ±60°. The bone rotates only by the angle change, around the ideal point
        /// minus lead.
        /// </summary>
        private void ApplyHorizontalOrbit()
        {
            if(FlatScreenCameraActiveSettings.FixedOrbit && !MathUtility.Approximately(_orbitAngleHorizontal, FlatScreenCameraActiveSettings.FixedOrbitParam,0.0000001f))
            {
                ApplyFixedOrbit();
                return;
            }
            if(FlatScreenCameraActiveSettings.FixedOrbit)
            {
                return;
            }

            float userHorizIn = _isHeadLooking ? Tracking.Input.RawInputAbsolute.x : Tracking.Input.ViewInput.x;
            orbitInput = userHorizIn * (IsOrbitInverted ? 1 : -1);
            float minOrbitUpdateInput = .25f;

            float maxOrbitUnitsForIdleOrbitResets = 2.2f;
            float orbitResetReductionScalar = .6f;

            if (!_isHeadLooking && _isFullyPitchedOut && !_recenteringCameraOrbitInput)
            {
                if (Mathf.Abs(orbitInput) > minOrbitUpdateInput)
                {
                    if (Mathf.Abs(_orbitAngleHorizontal) > maxOrbitUnitsForIdleOrbitResets && Mathf.Sign(orbitInput) != Mathf.Sign(_orbitTargetAngleHorizontal))
                    {
                        _orbitTargetAngleHorizontal = 0;
                    }
                    else if (Mathf.Abs(_orbitAngleHorizontal) < maxOrbitUnitsForIdleOrbitResets)
                    {
                        _orbitTargetAngleHorizontal = _horizontalOrbitParamLimit * Mathf.Sign(orbitInput) * orbitResetReductionScalar;
                    }
                }
            }
            else if (_isHeadLooking || (_recenteringCameraOrbitInput && (_neutralPitchAnimTime - _cameraAnimation[_activePitchAnim].time) > .3f))
            {
                if (_headLookPlayingAutoAnim)
                {
                    if ((_isFullyPitchedIn && _autoHeadLookMoment.WaitsUntilFullyZoomedInToBeginAnimating) || !_autoHeadLookMoment.WaitsUntilFullyZoomedInToBeginAnimating)
                    {
                        if (_autoHeadLookHasOrbitClip)
                        {
                            SetCameraAnimationTimeAndSample(_autoHeadLookMoment.OrbitHeadLookAnimName, _currentAutoHeadLookAnimTime);
                            _orbitTargetAngleHorizontal = _autoOrbitHeadLookParam * _horizontalOrbitParamLimit;
                        }
                    }
                }
                else
                {
                    _orbitTargetAngleHorizontal = orbitInput * _horizontalOrbitParamLimit;
                }
            }

            if (Mathf.Abs(_orbitTargetAngleHorizontal - _orbitAngleHorizontal) > .1f)
            {
                float prevOrbitAngle = _orbitAngleHorizontal;
                bool pitchedIn = Mathf.Approximately(_targetPitchAnimationTimeValue, 0);
                float clearOrbitRightStickZoneIdealScale = .25f;
                float clearOrbitMoveSpeed = 2f;
                float clearOrbitSmoothTime = .15f;

                float nonHeadLookOrbitSmoothDampScale = .35f;
                float pitchedInOrbitSmoothDampScale = .4f;
                float pitchedOutOrbitSmoothDampScale = .16f;
                float orbitSmoothDampSpeedHorizontalToUse = nonHeadLookOrbitSmoothDampScale;
                // Damp times: 0.16 s outside head-look, 0.4 s pitched in, 0.35 s otherwise.
                if(!_isHeadLooking)
                {
                    orbitSmoothDampSpeedHorizontalToUse = pitchedOutOrbitSmoothDampScale;
                }
                else if(pitchedIn)
                {
                    orbitSmoothDampSpeedHorizontalToUse = pitchedInOrbitSmoothDampScale;
                }

                _orbitAngleHorizontal = Mathf.SmoothDampAngle(_orbitAngleHorizontal, _orbitTargetAngleHorizontal, ref _orbitSmoothDampSpeedHorizontal, orbitSmoothDampSpeedHorizontalToUse);
                Vector3 idealRotateAxis = IdealPlayerPositionForCurrentViewport - _leadOffset;
                _orbitBone.transform.RotateAround(idealRotateAxis, Vector3.down, _orbitAngleHorizontal - prevOrbitAngle);

                // Near a zero target and under 15°, recentering ends and the bone's local position
                // drifts back to zero by at most 2 units per second.
                if (Mathf.Abs(_orbitAngleHorizontal) < (_horizontalOrbitParamLimit * clearOrbitRightStickZoneIdealScale) && MathUtility.Approximately(_orbitTargetAngleHorizontal, 0f, 0.0000001f))
                {
                    _recenteringCameraOrbitInput = false;
                    Vector3 targetPos = Vector3.MoveTowards(_orbitBone.transform.localPosition, Vector3.zero, (Time.deltaTime * clearOrbitMoveSpeed));
                    _orbitBone.transform.localPosition = Vector3.SmoothDamp(_orbitBone.transform.localPosition, targetPos, ref _clearOrbitLocalPosSmoothDampSpeed, clearOrbitSmoothTime);
                }
            }
            else
            {
                _recenteringCameraOrbitInput = false;
            }
        }

        private Vector3 _clearOrbitLocalPosSmoothDampSpeed;
        /// <summary>
        /// Draws the tracked position at tracking height (red when snapped to ground), the ideal
        /// point in green, and the bound lines, red when crossed; the z lines are the bottom edge
        /// shifted by the settings z offsets.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (PlayerController.Instance != null && FlatScreenCameraActiveSettings != null && MyCamera != null)
            {
                Gizmos.color = _resetViewportPosToGroundedPos ? Color.red : Color.cyan;
                Vector3 playerPos = GetTrackingPosition();
                playerPos.y = TrackingPoint.y;
                Gizmos.DrawSphere(playerPos, .5f);

                Gizmos.color = Color.green;
                Gizmos.DrawSphere(IdealPlayerPositionForCurrentViewport, .5f);

                //constraints
                Gizmos.color = _aboveMaxBounds ? Color.red : Color.yellow;
                Gizmos.DrawLine(_topLeftBound, _topRightBound);

                Gizmos.color = _belowMinBounds ? Color.red : Color.yellow;
                Gizmos.DrawLine(_botLeftBound, _botRightBound);

                Gizmos.color = _leftOfMinBounds ? Color.red : Color.yellow;
                Gizmos.DrawLine(_topLeftBound, _botLeftBound);

                Gizmos.color = _rightOfMaxBounds ? Color.red : Color.yellow;
                Gizmos.DrawLine(_topRightBound, _botRightBound);

                Gizmos.color = _beyondZMaxBounds ? Color.red : Color.yellow;
                Gizmos.DrawLine(_botLeftBound + Vector3.forward * FlatScreenCameraActiveSettings.ZOffsetMax, _botRightBound + Vector3.forward * FlatScreenCameraActiveSettings.ZOffsetMax);

                Gizmos.color = _insideZMinBounds ? Color.red : Color.yellow;
                Gizmos.DrawLine(_botLeftBound + Vector3.forward * FlatScreenCameraActiveSettings.ZOffsetMin, _botRightBound + Vector3.forward * FlatScreenCameraActiveSettings.ZOffsetMin);
            }
        }
    }
}
