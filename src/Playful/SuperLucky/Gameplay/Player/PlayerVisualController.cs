/*
 * Drives the player character's on-screen presentation from the state of
 * PlayerController.Instance: animator parameters, body rotation and lean, trails, sounds, effects,
 * tinted overlays, visibility and the intro sequence. Start resolves the controller and animator,
 * hashes parameter names and registers event handlers; after that, controller events fire one-shot
 * triggers and effects. Update each frame derives look direction, lean and animation speed, while
 * LateUpdate measures how far the body actually moved, and the next Update reads that speed. A
 * private death flag, set on entering the Dead state and cleared on leaving it, makes most
 * animator setters do nothing in between. Visibility, shadow and draw-behind changes go through
 * lock objects, so several sources can hide the character at once and it reappears only when every
 * source has released.
 */
using Playful.SuperLucky;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Outline;
using Playful.SuperLucky.Player;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using Playful.Unity;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.Unity.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
  public class PlayerVisualController : Element
  {
    /// <summary>
    /// Mood that can temporarily drive the movement style; Happy is the only value the
    /// movement-type selection looks at.
    /// </summary>
    public enum Emotion
    {
      None = 0,
      Happy = 1,
      Sad = 2,
      Scared = 3,
      Angry = 4,
    }

    /// <summary>
    /// The numeric values are what reach the animator, because OnMovementTypeChanged casts the enum
    /// to int, so reordering or renumbering members changes which animator branch plays.
    /// </summary>
    public enum MovementType
    {
      Default = 0,
      HotFoot = 1,
      Happy = 2,
      Crouch = 3,
      HasPickup = 4,
      Perch = 5,
      MineCart = 6,
    }

    /// <summary>
    /// One timed emotion entry; UpdateEmotion drops it once Time.time passes EndTime and, among
    /// live entries, picks the one with the latest StartTime.
    /// </summary>
    private struct EmotionState
    {
      public EmotionState(Emotion emotion, float startTime, float endTime)
      {
        this.EmotionType = emotion;
        this.StartTime = startTime;
        this.EndTime = endTime;
      }

      public Emotion EmotionType;
      public float StartTime;
      public float EndTime;
    }

    /// <summary>
    /// Simple flag holder whose ShouldWave starts true; DoNotWave clears it and nothing in the
    /// class sets it back.
    /// </summary>
    public class ShouldThePlayerReallyWave
    {
      public bool ShouldWave { get; private set; }

      public ShouldThePlayerReallyWave()
      {
        this.ShouldWave = true;
      }

      public void DoNotWave()
      {
        this.ShouldWave = false;
      }
    }

    public const bool UseEffects = true;

    /// <summary>
    /// Effect names passed to EffectUtil.PlayEffect; an empty or null name is filtered in some
    /// paths (NextLandEffect) and passed through as-is in others (the jump effect for Knockback is
    /// null).
    /// </summary>
    public string JumpEffect = "Player Jump";
    public string LandEffect = "Player Land";
    public string DoubleJumpEffect = "Player/PlayerDoubleJump";
    public string DeathEffect = "Player Death";
    public string FallDeathEffect = "Player Fall Death";
    public string FallVoxEffect = "Vox_Falling";
    public string FanLaunchEffect = "Vox_Airblower_Launch";
    public string PickupEffect = "Player Pickup";
    public string ThrowEffect = "Player Throw";
    public string StompEffect = "Player Stomp";
    public string BeginStompEffect = "Player Begin Stomp";
    public string SkidEffect = "Char_Skid";
    public string SprintEffect = "Player/PlayerSprintBegin";
    public string BurrowBounceEffect = "Player Jump";

    /// <summary>
    /// Animator parameter names used directly as strings; several share a value (JumpAnimTrigger
    /// and ThrowJumpAnimTrigger are both "Jump"), so setting one also fires the other.
    /// </summary>
    public string DeathAnimTrigger = "Death";
    public string DeathFinishAnimTrigger = "DeathFinish";
    public string DeathTypeInt = "DeathType";
    public string ReviveAnimTrigger = "Revive";
    public string JumpAnimTrigger = "Jump";
    public string BackflipAnimTrigger = "Backflip";
    public string BurrowJumpAnimTrigger = "BurrowEnd";
    public string PlatformJumpAnimTrigger = "JumpMushroom";
    public string PlatformDiveJumpAnimTrigger = "JumpDiveMushroom";
    public string JumpLongAnimTrigger = "JumpLong";
    public string FanJumpAnimTrigger = "FanJump";
    public string WallClimbAnimTrigger = "WallClimbStart";
    public string SlideAnimTrigger = "SlideStart";
    public string DoubleJumpAnimTrigger = "Swipe";
    public string ThrowJumpAnimTrigger = "Jump";
    public string WallLedgeJumpAnimTrigger = "JumpDouble";
    public string WallJumpAnimTrigger = "WallJump";
    public string TailSwipeAnimTrigger = "TailSwipe";
    public string AirTailSwipeAnimTrigger = "JumpMushroom";
    public string StompEndAnimTrigger = "StompEnd";
    public string OnEdgeAnimTrigger = "OnEdge";
    public string PerchJumpTrigger = "JumpPerch";
    public string PerchRecoveryTrigger = "JumpPerchRecovery";

    public string DashJumpTrigger = "BurrowRoll";
    public string BurrowBumpTrigger = "BurrowBonk";
    public string BurrowBounceTrigger = "BurrowDiveBonk";

    /// <summary>
    /// Name of the animator integer that receives the MovementType value; it is hashed once in
    /// Start.
    /// </summary>
    public string MovementTypeAnimInt = "MovementType";

    public string FailedAttackTrigger = "FailedAttack";

    public string IsCarryableHeavy = "PickUpHeavy";

    public string IsOnGroundAnimBool = "IsOnGround";
    public string IsOnWallClimbingAnimBool = "IsWallClimbing";
    public string IsFallingAnimBool = "IsFalling";
    public string IsSlidingAnimBool = "IsSliding";
    public string IsSquishedBool = "IsSquished";
    public string IsPushingBool = "IsPushing";
    public string GroundDistanceFloat = "GroundDistance";
    public string GroundAngleFloat = "GroundAngle";
    public string InputMagnitudeFloat = "InputMagnitude";
    public string FallSpeedAnimFloat = "FallSpeed";
    public string ThrowAnimTrigger = "Throw";
    public string SkidAnimTrigger = "Skid";
    public string UnderExternalControlAnimBool = "IsUnderExternalControl";
    public string StompAnimTrigger = "Stomp";
    public string ResetAnimTriggerName = "Reset";

    public string SmokeTrailName = "SmokeTrailAttach";
    public string TailSwipeTrailName = "PlayerTailTrail";
    public string JumpTrailName = "PlayerJumpTrail";

    public string GrabWallSound = "Vox_GrabWall";
    public string PeakWallSound = "Vox_PeakWall";
    public MeshRenderer RollingLuckyMarble;
    /// <summary>
    /// One-shot override for the next landing effect; OnMoveStateChange plays it instead of
    /// LandEffect and then clears it, and the first grounding after a Locked state clears it
    /// without playing anything.
    /// </summary>
    public string NextLandEffect;

    public string PlayerTag = "Player";

    /// <summary>
    /// Compared against the squared local velocity, so the value is a plain speed: 5 means smoke
    /// emits only above 5 units per second (squared 25).
    /// </summary>
    public float MinSpeedForSmokeTrail = 5f;
    /// <summary>
    /// Compared against the squared raw input magnitude, so a stick pushed to magnitude 0.9 gives
    /// 0.81 and does not trigger the sprint burst, while full deflection (1.0) does.
    /// </summary>
    public float MinInputForSprintEffect = 0.9f;
    public HelperFunctions.BlinkRate DamageBlinkRate = HelperFunctions.BlinkRate.Medium;
    public float DirectionLerpSpeed = 8f;
    public float VisualLerpSpeed = 8f;
    /// <summary>
    /// Length of the jump trail right after a jump; Update shrinks the trail time from this value
    /// to zero over the same duration, and an equipped jump-trail attachment replaces it with its
    /// own trail time.
    /// </summary>
    public float DurationToKeepTrailAfterJump = 0.5f;
    /// <summary>
    /// Speed that maps to an animation speed of 1; at 5, moving at 2.5 units per second gives an
    /// animInput of 0.5.
    /// </summary>
    public float AnimRunSpeed = 5f;
    /// <summary>
    /// Rotation slerp factor per second while airborne or, with an external look direction, while a
    /// jump type is active.
    /// </summary>
    private const float _airVisualLerpSpeed = 10f;

    /// <summary>
    /// TailTrail.LifeTime is set to TailTrailStartTime when a tail swipe starts and then drops by
    /// this amount per second, so 0.35 at 1 per second reaches zero after 0.35 seconds.
    /// </summary>
    public float TailTrailReductionSpeed = 1f;
    public float TailTrailStartTime = 0.35f;

    public float FallVoxEffectDelay = 0.5f;

    /// <summary>
    /// Jump-trail tint targets: the extended colour while UpdateExtendedTrailTime is set, otherwise
    /// the normal colour, which an attached jump trail overwrites with its own start colour.
    /// </summary>
    private Color _extendedTrailColor = new Color(0.503f, 0.503f, 0.509f, 0.334f);
    private Color _jumpTrailColor = new Color(0.25f, 0.25f, 0.25f, 83f / 255f);
    private const float _trailColorLerpSpeed = 3f;

    /// <summary>
    /// _lookDirection is the heading the body turns toward; _targetDirection is an optional slerp
    /// goal where Vector3.zero means no goal is pending.
    /// </summary>
    private Vector3 _lookDirection = Vector3.back;
    private Vector3 _targetDirection = Vector3.back;

    /// <summary>
    /// Hashed once at field initialisation because these parameter names are fixed rather than
    /// exposed as editable strings like the ones below.
    /// </summary>
    private int _speed = Animator.StringToHash("Speed");
    private int _desiredSpeed = Animator.StringToHash("DesiredSpeed");
    private int _speedDelta = Animator.StringToHash("SpeedDelta");
    private int _turning = Animator.StringToHash("Turning");

    private bool _wasOnGround = true;
    private Vector3 _lastPosition = Vector3.zero;

    /// <summary>
    /// Hashes of the editable names above, filled in Start; a value of 0 is treated by the
    /// int-based setters as no parameter and skipped.
    /// </summary>
    private int _isOnGroundAnimBool;
    private int _isFallingAnimBool;
    private int _isSlidingAnimBool;
    private int _isSquishedBool;
    private int _isPushingBool;
    private int _groundDistanceFloat;
    private int _inputMagnitudeFloat;
    private int _fallSpeedAnimFloat;
    private int _groundAngleFloat;
    private int _movementTypeAnimInt;
    private int _underExternalControlAnimBool;
    private int _climbUpDown;
    private int _climbLeftRight;
    private int _tailSwipeAnimTrigger;
    private int _airTailSwipeAnimTrigger;

    /// <summary>
    /// Starts far in the past so the first fan jump always passes the 1.5 second cooldown check.
    /// </summary>
    private float _fanLaunchEffectLastTriggeredTime = -100f;
    private float _fanLaunchEffectCooldown = 1.5f;

    private const float _turnDamping = 0.02f;
    private float _lastTurnDelta;

    private bool _wasSprinting = false;

    /// <summary>
    /// Settings of the current look-direction lerp; _lerpSpeedAsSeconds switches _lerpSpeed from a
    /// per-second rate to a duration in seconds.
    /// </summary>
    private float _lerpSpeed;
    private bool _lerpSpeedAsSeconds;
    private float _lerpProgress;
    private float _targetSpeed;
    private const float _leanSmoothTime = 0.048f;
    /// <summary>
    /// Pickup state from the previous SetAnimBools call, used to play the pickup effect only on the
    /// frame a pickup begins.
    /// </summary>
    private bool _hadPickup;

    private bool _waveComplete = false;
    private bool _isVisible = true;
    /// <summary>
    /// Snapshot taken when hiding: the renderers found at that moment and whether each was enabled,
    /// so showing again restores only the ones that were on.
    /// </summary>
    private List<Renderer> _hiddenRenderers = new List<Renderer>();
    private List<bool> _hiddenRenderersState = new List<bool>();
    private List<CharShadow> _hiddenShadows = new List<CharShadow>();

    /// <summary>
    /// Accumulates airborne falling time until FallVoxEffectDelay, then the falling voice plays
    /// once per fall.
    /// </summary>
    private float _fallVoxEffectTimer;
    private bool _fallVoxEffectTriggered;

    /// <summary>
    /// Set once the on-edge trigger fired while standing still, so it fires only once until the
    /// player moves or leaves the ground.
    /// </summary>
    private bool _triggeredOnEdge = false;

    public Emotion CurrentEmotion { get; private set; }
    private List<EmotionState> _emotionStates = new List<EmotionState>();

    /// <summary>
    /// While true, every SetAnim* helper returns early, so animator parameters freeze in the death
    /// pose; TriggerDeathFinish and a few direct Animator calls bypass this guard.
    /// </summary>
    private bool _hasDied;


    private MovementType _currentMovementType = MovementType.Default;

    private float _actualSpeed = 0f;

    /// <summary>
    /// Lean only starts once the heading differs from the input by more than this many degrees; the
    /// excess is scaled so that _maxLeanAngleTurnDifference reaches _maxLeanAngle, and with 10, 45
    /// and 60 the multiplier computed in Start is 45 / (60 - 10) = 0.9.
    /// </summary>
    [TooltipAttribute("The difference of (target direction - current direction) before leaning occurs")]
    [SerializeField]
    private float _minLeanAngleTurnDifference = 10f;
    private float _leanRotationSpeed = 365f;
    [TooltipAttribute("The maximum lean angle the character can achieve when turning")]
    [SerializeField]
    private float _maxLeanAngle = 45f;
    [TooltipAttribute("The difference of (target direction - current direction) in which maximum lean angle is achieved")]
    [SerializeField]
    private float _maxLeanAngleTurnDifference = 60f;
    /// <summary>
    /// Rotation last applied to VisualAnchor: the body heading rolled by the lean angle around its
    /// forward axis.
    /// </summary>
    private Quaternion _leanRotation = Quaternion.identity;

    public Transform LuckyHeadBone;

    private bool _squished;
    /// <summary>
    /// Lock objects created in Awake; each calls back with its hidden state, and the visual lock
    /// also drives the draw-behind and shadow locks through AddVisualHideLock.
    /// </summary>
    private ExistenceLock _visualHider;
    private ExistenceLock _shadowHider;

    public bool Squished
    {
      get { return _squished; }
    }

    public ParticleSystem SmokeTrail { get; private set; }
    public TrailRenderer JumpTrail { get; private set; }
    public ArcTrail TailTrail { get; private set; }

    /// <summary>
    /// Hiding visuals takes the same source on three locks, so RemoveVisualHideLock must be called
    /// with the same object to release all three.
    /// </summary>
    public void AddVisualHideLock(UnityEngine.Object lockSource)
    {
      this._visualHider.AddLock(lockSource);
      this.DrawBehindDisabler.AddLock(lockSource);
      this.AddShadowHideLock(lockSource);
    }

    public void RemoveVisualHideLock(UnityEngine.Object lockSource)
    {
      _visualHider.RemoveLock(lockSource);
      this.DrawBehindDisabler.RemoveLock(lockSource);
      this.RemoveShadowHideLock(lockSource);
    }

    public void AddShadowHideLock(UnityEngine.Object lockSource)
    {
      this._shadowHider.AddLock(lockSource);
    }

    public void RemoveShadowHideLock(UnityEngine.Object lockSource)
    {
      _shadowHider.RemoveLock(lockSource);
    }

    public ExistenceLock DrawBehindDisabler { get; private set; }

    /// <summary>
    /// Draw-behind components are enabled only while no disable lock is held.
    /// </summary>
    private void OnDrawBehindDisableStateChanged(bool disabled)
    {
      this.ToggleDrawBehind(!disabled);
    }

    /// <summary>
    /// Searches children on every call, so components added after the last change are included the
    /// next time the state flips.
    /// </summary>
    private void ToggleDrawBehind(bool onOff)
    {
      var behinds = this.GetComponentsInChildren<DrawBehind>();
      foreach (var b in behinds)
      {
        b.enabled = onOff;
      }
    }

    /// <summary>
    /// When set, Update treats every frame as the moment of the last jump, which keeps the jump
    /// trail at full length and fades its tint toward the extended colour.
    /// </summary>
    public void SetExtendedTrailRendererActive(bool active)
    {
      UpdateExtendedTrailTime = active;
    }

    #region Texture Overlay

    /// <summary>
    /// Overlay timing: the overlay stays at full strength for 3 seconds after SetOverlayTexture,
    /// then fades over 0.75 seconds, after which UpdateTextureOverlay disables the shader keyword.
    /// </summary>
    private bool _hasTextureOverlay;
    private float _textureOverlayStartTime;
    private const float _textureOverlayFadeStartTime = 3.0f;
    private const float _textureOverlayFadeLength = 0.75f;

    /// <summary>
    /// Instanced materials of every child renderer, rebuilt on each costume change; only materials
    /// whose shader is the character shader get the overlay.
    /// </summary>
    private List<Material> _cachedPlayerMaterials;
    private Shader _characterShader;

    /// <summary>
    /// Property IDs on the character shader; the y component of _TiledOverlayParams2 carries the
    /// fade multiplier.
    /// </summary>
    private int _hashTiledOverlayParams = Shader.PropertyToID("_TiledOverlayParams2");
    private int _hashTiledOverlayTex = Shader.PropertyToID("_TiledOverlayTex");
    private int _hashTiledOverlayColor = Shader.PropertyToID("_TiledOverlayMultiplier");

    #endregion

    /// <summary>
    /// Squish and Unsquish only touch the animator on a real change; Update calls Unsquish on the
    /// first frame the move state is no longer Locked.
    /// </summary>
    public void Squish()
    {
      if (!_squished)
      {
        _squished = true;
        this.SetAnimBool(this._isSquishedBool, _squished);
      }
    }

    private void Unsquish()
    {
      if (_squished)
      {
        _squished = false;
        this.SetAnimBool(this._isSquishedBool, _squished);
      }
    }

    /// <summary>
    /// Static helper with no tie to this instance's state.
    /// </summary>
    public static void ShowLives()
    {
      UniqueTag.SetObjectActive("ui_lives", true);
    }

    private void OnMovementTypeChanged()
    {
      this.SetAnimInt(this._movementTypeAnimInt, (int)this.CurrentMovementType);
    }


    /// <summary>
    /// Public flag read by Update for the jump-trail length and tint;
    /// SetExtendedTrailRendererActive is its setter.
    /// </summary>
    public bool UpdateExtendedTrailTime;

    // sets lookdirection to an external direction
    public bool UseExternalLookDirection { get; set; }
    public Quaternion ExternalLookDirection { get; set; }

    public PlayerController Controller { get; private set; }

    const float _minSpeedToUseVelocityRotation = 0.001f;

    /// <summary>
    /// The time, in seconds, that the player has to hold the directional button in the direction of the wall before being put into the isPushing animation
    /// </summary>
    [SerializeField]
    private float _timeUntilWallPush = 0.5f;
    /// <summary>
    /// Computed in Start from the three serialized lean fields; the value 1 here is only used
    /// before Start runs.
    /// </summary>
    private float _leanAngleMultiplier = 1.0f;

    /// <summary>
    /// The start time of trying to push, set to -1f when resetting
    /// </summary>
    private float _pushStartTime = 0f;

    /// <summary>
    /// Found in Start via HelperFunctions.FindComponent; the animation helpers assume it is set, so
    /// calling them before Start throws.
    /// </summary>
    public Animator Animator { get; private set; }

    /// <summary>
    /// The setter pushes the new value to the animator only when it differs, so SetAnimBools can
    /// assign every frame without rewriting the parameter.
    /// </summary>
    public MovementType CurrentMovementType
    {
      get { return _currentMovementType; }
      set
      {
        if (_currentMovementType != value)
        {
          _currentMovementType = value;
          this.OnMovementTypeChanged();
        }
      }
    }

    /// <summary>
    /// Becoming initialised also copies the level's automated XZ input into the controller's input
    /// when the level settings ask for it; the copy runs on every set to true, not just the first.
    /// </summary>
    public bool IsInitialized
    {
      get { return _isInitialized; }
      set
      {
        _isInitialized = value;
        if (_isInitialized && this.Controller.Input != null && GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null && GameConfiguration.Instance.ActiveLevelSettings.UseAutomatedXzInput)
        {
          this.Controller.Input.AutomatedInputXz = GameConfiguration.Instance.ActiveLevelSettings.AutomatedXzInput;
        }
      }
    }

    /// <summary>
    /// SmoothDamp velocity state for the lean; Update owns it and it must persist between frames.
    /// </summary>
    private float _visualTurnSmoothDampSpeed = 0f;
    private float _leanDegrees;
    private float _leanSmoothDampSpeed = 0f;
    private const float _visualTurnSpeed = 2100f;

    [HideInInspector]
    public bool IsQuickTurning;
    [HideInInspector]
    public bool IsSkidding;

    private bool _isInitialized;

    public Transform PerchTransform;
    public GameObject VisualAnchor;

    [SerializeField]
    private SkinnedMeshRenderer _defaultHeadRenderer;
    [SerializeField]
    private SkinnedMeshRenderer _defaultBodyRenderer;
    [SerializeField]
    private SkinnedMeshRenderer _defaultFeetRenderer;
    [SerializeField]
    private SkinnedMeshRenderer _defaultCapeRenderer;
    [SerializeField]
    private Texture _scorchOverlayTexture;

    /// <summary>
    /// Rate last applied by StartDamageBlink; UpdateBlink turns blinking off once it matches
    /// DamageBlinkRate and the player is no longer invulnerable.
    /// </summary>
    private HelperFunctions.BlinkRate _currentBlinkRate;
    private const string WaveAnimTrigger = "Wave";

    /// <summary>
    /// Ground-distance raycast range in units; hits are clamped to it and misses report positive
    /// infinity.
    /// </summary>
    private const float _maxGroundDistanceCheck = 20f;
    private RaycastHit _groundHit = new RaycastHit();
    private LayerMask _groundHitMask;

    /// <summary>
    /// Subscribes to static events and builds the locks before any Start runs, so other objects can
    /// add hide locks from their own Start.
    /// </summary>
    void Awake()
    {
      GameConfiguration.OnAllScenesLoaded += this.OnAllScenesLoaded;
      PlayerCostumeSwapper.OnAttachmentAdded += this.OnAttachmentAdded;
      PlayerCostumeManager.OnActiveCostumeChanged += this.OnCostumeChanged;

      this.DrawBehindDisabler = new ExistenceLock(OnDrawBehindDisableStateChanged);
      this._visualHider = new ExistenceLock(this.OnCharacterVisualsHideStateChanged);
      this._shadowHider = new ExistenceLock(this.OnCharacterShadowHideStateChanged);
    }

    /// <summary>
    /// Static events hold references to this instance, so they are unsubscribed here to stop
    /// callbacks reaching a destroyed object.
    /// </summary>
    void OnDestroy()
    {
      GameConfiguration.OnAllScenesLoaded -= this.OnAllScenesLoaded;
      PlayerCostumeSwapper.OnAttachmentAdded -= this.OnAttachmentAdded;
      PlayerCostumeManager.OnActiveCostumeChanged -= this.OnCostumeChanged;
    }

    /// <summary>
    /// Single.MinValue makes the last movement time look infinitely old after a scene load, until
    /// input or being airborne updates it in Update.
    /// </summary>
    private void OnAllScenesLoaded()
    {
      this.LastKnownMovement = Single.MinValue;
    }

    /// <summary>
    /// Time of the most recent movement input or airborne frame, written in Update.
    /// </summary>
    public float LastKnownMovement { get; private set; }

    #region Animation Speed Params 
    /// <summary>
    /// Written each Update: CurrentAnimSpeed is the value normally sent to the animator's Speed
    /// parameter and DesiredAnimSpeed the target-speed ratio.
    /// </summary>
    public float CurrentAnimSpeed { get; private set; }
    public float DesiredAnimSpeed { get; private set; }
    #endregion

    #region Animation Helpers
    /// <summary>
    /// Ground state as last fed to the animator by SetAnimBools.
    /// </summary>
    public bool AnimOnGround { get; private set; }

    /// <summary>
    /// The only setter that can write after death, and only when stillSetIfDead is true.
    /// </summary>
    public void SetAnimBool(string name, bool value, bool stillSetIfDead = false)
    {
      if (this._hasDied && !stillSetIfDead)
      {
        return;
      }

      this.Animator.SetBool(name, value);
    }

    /// <summary>
    /// The int overloads skip id 0, the hash SetAnimBools leaves unset before Start, instead of
    /// writing a parameter with that id.
    /// </summary>
    public void SetAnimBool(int id, bool value)
    {
      if (this._hasDied)
      {
        return;
      }

      if (id != 0)
      {
        this.Animator.SetBool(id, value);
      }
    }

    public void SetAnimInt(int nameId, int value)
    {
      if (this._hasDied)
      {
        return;
      }

      if (nameId != 0)
      {
        this.Animator.SetInteger(nameId, value);
      }
    }

    /// <summary>
    /// Besides the death guard, this overload also returns when the GameObject's name is empty.
    /// </summary>
    public void SetAnimFloat(int nameId, float value)
    {
      if (this._hasDied || String.IsNullOrEmpty(this.name))
      {
        return;
      }

      if (nameId != 0)
      {
        this.Animator.SetFloat(nameId, value);
      }
    }

    public void SetAnimFloat(int nameId, float value, float damp, float deltatime)
    {
      if (this._hasDied)
      {
        return;
      }

      if (nameId != 0)
      {
        this.Animator.SetFloat(nameId, value, damp, deltatime);
      }
    }

    public void SetAnimFloat(string name, float value, float damp, float deltatime)
    {
      if (this._hasDied)
      {
        return;
      }

      this.Animator.SetFloat(name, value, damp, deltatime);
    }

    public void SetAnimInt(string name, int value)
    {
      if (this._hasDied || String.IsNullOrEmpty(name))
        return;

      this.Animator.SetInteger(name, value);
    }

    public void SetAnimTrigger(string name)
    {
      if (this._hasDied)
        return;

      this.Animator.SetTrigger(name);
    }

    public void SetAnimTrigger(int triggerId)
    {
      if (this._hasDied || triggerId == 0)
        return;

      this.Animator.SetTrigger(triggerId);
    }

    public void TriggerKick()
    {
      this.SetAnimTrigger("Kick");
    }

    /// <summary>
    /// Calls the Animator directly because SetAnimTrigger would drop the trigger while the death
    /// flag is set.
    /// </summary>
    public void TriggerDeathFinish()
    {
      this.Animator.SetTrigger(this.DeathFinishAnimTrigger);
    }


    /// <summary>
    /// Clears a queued trigger so it cannot fire later; empty names are skipped because the names
    /// are editable strings.
    /// </summary>
    private void ResetAnimTrigger(string name)
    {
      if (String.IsNullOrEmpty(name))
        return;

      this.Animator.ResetTrigger(name);
    }
    #endregion

    void OnPlayerGrounded()
    {

    }

    /// <summary>
    /// Recomputes the ground, falling, sliding and fall-speed parameters and the movement type; it
    /// runs every Update and also straight from jump, move-state and ground-collision events so the
    /// animator reacts in the same frame.
    /// </summary>
    void SetAnimBools()
    {
      if (_hasDied)
        return;
      bool hasPickup = this.Controller.PickedUpObject != null;

      // Fires the pickup effect only on the first call where a picked-up object exists after one
      // where there was none.
      if (hasPickup && !this._hadPickup)
      {
        EffectUtil.PlayEffect(this.transform, this.PickupEffect, false, false);
      }

      this._hadPickup = hasPickup;

      this.AnimOnGround = this.IsOnGround;

      // Being grounded clears the stored jump speed, so the fall-speed ratio below falls back to
      // gravity until the next jump sets it again.
      if (this.AnimOnGround)
      {
        PlayerController.LastJumpSpeed = 0f;
      }

      // OnPlayerGrounded runs only on the transition into the grounded state, not on every
      // grounded frame.
      if (this.AnimOnGround != this._wasOnGround)
      {
        this._wasOnGround = this.AnimOnGround;
        if (this.AnimOnGround)
        {
          this.OnPlayerGrounded();
        }
      }

      bool isFalling = false;

      if (!this.AnimOnGround)
      {
        isFalling = this.Controller.IsFalling();
      }

      this.SetAnimBool(this._isOnGroundAnimBool, this.AnimOnGround);
      this.SetAnimBool(this._isSlidingAnimBool, this.Controller.MoveState == PlayerMoveState.OnSlope);
      this.SetAnimBool(this._isFallingAnimBool, isFalling);
      // Vertical speed normalised by the last jump speed, or by gravity's magnitude when there is
      // none: with gravity -9.81 and no jump, falling at 9.81 gives -1, and with a jump speed of
      // 10, rising at 5 gives 0.5; damped over 0.1 seconds.
      this.SetAnimFloat(this._fallSpeedAnimFloat, Controller.Velocity.y / (PlayerController.LastJumpSpeed > 0f ? PlayerController.LastJumpSpeed : -1f * UnityEngine.Physics.gravity.y), 0.1f, Time.deltaTime);

      this.SetAnimBool(this._underExternalControlAnimBool, this.Controller.UnderExternalControl);

      bool hotFooted = false;
      // hot foot
      if (this.Controller.GroundTracker != null)
      {
        var c = Controller.GroundTracker.SurfaceInfo;
        if (c != null)
        {
          hotFooted = c.IsHot;
        }
      }

      // Priority order: carrying beats crouching (only when nearly still), then perching, mine
      // cart, a Happy emotion, hot ground and finally Default; the first match wins.
      if (hasPickup)
        this.CurrentMovementType = PlayerVisualController.MovementType.HasPickup;
      else if (this.Controller.IsCrouching && !this.Controller.LocalVelocity.ExceedsNominalMagnitude())
        this.CurrentMovementType = PlayerVisualController.MovementType.Crouch;
      else if (this.Controller.ControllerState == PlayerControllerState.Perching)
        this.CurrentMovementType = PlayerVisualController.MovementType.Perch;
      else if (this.Controller.ControllerState == PlayerControllerState.MineCart)
        this.CurrentMovementType = PlayerVisualController.MovementType.MineCart;
      else if (this.CurrentEmotion == Emotion.Happy)
        this.CurrentMovementType = PlayerVisualController.MovementType.Happy;
      else if (hotFooted)
        this.CurrentMovementType = PlayerVisualController.MovementType.HotFoot;
      else
        this.CurrentMovementType = PlayerVisualController.MovementType.Default;
    }

    /// <summary>
    /// Steep ground counts as airborne for animation, while the Locked move state always counts as
    /// grounded.
    /// </summary>
    private bool IsOnGround
    {
      get
      {
        return (this.Controller.MoveState == PlayerMoveState.Grounded && !this.Controller.GroundTracker.OnSteepGround) || this.Controller.MoveState == PlayerMoveState.Locked;
      }
    }

    /// <summary>
    /// Ignored until initialised, so state changes during the intro produce no triggers, sounds or
    /// effects.
    /// </summary>
    private void OnStateChange(PlayerControllerStateChangeEvent e)
    {
      if (!this.IsInitialized)
      {
        return;
      }

      // The marble mesh and the Rolling bool follow the new state only when the marble renderer is
      // assigned.
      if (this.RollingLuckyMarble != null)
      {
        if (e.NewState == PlayerControllerState.Rolling)
        {
          this.RollingLuckyMarble.enabled = true;
          this.Animator.SetBool("Rolling", true);
        }
        else
        {
          this.RollingLuckyMarble.enabled = false;
          this.Animator.SetBool("Rolling", false);
        }
      }

      // Clears the death flag before the Revive trigger, otherwise SetAnimTrigger would drop it.
      if (e.CurrentState == PlayerControllerState.Dead)
      {
        this._hasDied = false;
        this.SetAnimTrigger(ReviveAnimTrigger);
      }
      else
      {
        switch (e.NewState)
        {
          case PlayerControllerState.Dead:
            // The death-type int and Death trigger are written before the death flag is set,
            // because every guarded setter ignores writes once it is true.
            this.SetAnimInt(this.DeathTypeInt, DamageInteractionEvent.GetIndexDamageFromDamageType(this.Controller.LastDamageType));

            this.SetAnimTrigger(this.DeathAnimTrigger);
            this._hasDied = true;

            // play player death effect
            string effect = this.Controller.CurrentDeathType == DeathType.Fall ? this.FallDeathEffect : this.DeathEffect;
            EffectUtil.PlayEffect(this.transform, effect, false, false);

            // disable head and eye controller

            var headLookController = this.GetComponent<PlayerHeadLookController>();
            // Stops the head-look component so it no longer turns the head during the death
            // animation.
            if (headLookController != null)
            {
              headLookController.enabled = false;
            }

            PlayfulAudio.PostEventAttached("Lucky_Death", this.transform);
            break;
          case PlayerControllerState.OnWalkingWall:
            PlayfulAudio.PostEventAttached(this.GrabWallSound, this.transform);
            break;

          default:
            break;
        }
      }
    }

    /// <summary>
    /// Ignored until initialised; the previous controller state falls back to Default when the
    /// event carries no controller.
    /// </summary>
    private void OnMoveStateChange(PlayerMoveStateChangeEvent e)
    {
      if (!this.IsInitialized)
      {
        return;
      }

      PlayerControllerState prevsState = (e.Controller == null ? PlayerControllerState.Default : e.Controller.ControllerState);

      switch (e.NewState)
      {
        case PlayerMoveState.InAir:
          // Leaving a walking wall with a normal jump plays the wall-peak sound as the player goes
          // airborne.
          if (prevsState == PlayerControllerState.OnWalkingWall && this.Controller.JumpType == PlayerJumpType.Normal)
          {
            PlayfulAudio.PostEventAttached(this.PeakWallSound, this.transform);
          }

          this.SetAnimBools();
          break;
        case PlayerMoveState.Grounded:
          // Landing while the move state is still Locked counts as the first grounding, which
          // clears any pending land effect and plays nothing.
          if (e.CurrentState == PlayerMoveState.Locked)
          {
            // first ground
            this.NextLandEffect = null;
          }
          else
          {
            if (prevsState == PlayerControllerState.OnWalkingWall)
            {
              PlayfulAudio.PostEventAttached(this.PeakWallSound, this.transform);
            }

            // A queued NextLandEffect replaces the standard landing effect exactly once.
            if (!String.IsNullOrEmpty(this.NextLandEffect))
            {
              EffectUtil.PlayEffect(this, this.NextLandEffect, false, false);
              this.NextLandEffect = null;
            }
            else
            {
              EffectUtil.PlayEffect(this, this.LandEffect, false, false);
            }

          }
          break;
      }
    }

    /// <summary>
    /// Clears queued triggers so a trigger set earlier but not yet consumed cannot play over the
    /// jump animation that follows.
    /// </summary>
    public void ResetAllTriggers()
    {
      this.ResetAnimTrigger(this.DeathAnimTrigger);
      this.ResetAnimTrigger(this.DeathFinishAnimTrigger);
      this.ResetAnimTrigger(this.ReviveAnimTrigger);
      this.ResetAnimTrigger(this.JumpAnimTrigger);
      this.ResetAnimTrigger(this.DoubleJumpAnimTrigger);
      this.ResetAnimTrigger(this.ThrowAnimTrigger);
      this.ResetAnimTrigger(this.StompAnimTrigger);
      this.ResetAnimTrigger(this.StompEndAnimTrigger);
      this.ResetAnimTrigger(this.JumpLongAnimTrigger);
      this.ResetAnimTrigger(this.SkidAnimTrigger);
      this.ResetAnimTrigger(this.WallClimbAnimTrigger);
      this.ResetAnimTrigger(this.SlideAnimTrigger);
      this.ResetAnimTrigger(this.ThrowJumpAnimTrigger);
      this.ResetAnimTrigger(this.ResetAnimTriggerName);
    }

    private void OnThrowEvent(PickupController.ThrownEvent e)
    {
      this.SetAnimTrigger(this.ThrowAnimTrigger);
      EffectUtil.PlayEffect(this.transform, this.ThrowEffect, false, false);
    }

    private void OnSkidEvent(PlayerControllerSkidEvent e)
    {
      this.SetAnimTrigger(this.SkidAnimTrigger);
      EffectUtil.PlayEffect(this.transform, this.SkidEffect, false, false);
    }

    /// <summary>
    /// Chooses the jump animation and effect from the controller's jump type; the look direction
    /// snaps to the local velocity or, when standing still, to the flattened forward vector.
    /// </summary>
    private void OnPlayerJump(PlayerControllerJumpEvent e)
    {
      string animTrigger;
      string effect;

      if (e.Controller.LocalVelocity != Vector3.zero)
      {
        this.SetLookDirection(e.Controller.LocalVelocity.normalized);
      }
      else
      {
        Vector3 forward = this.transform.forward;
        forward.y = 0f;
        this.SetLookDirection(forward);
      }

      bool pitchJumpSound = false;
      bool isTailSwipe = e.Controller.ActionState == PlayerActionState.TailSwipe;

      switch (e.Controller.JumpType)
      {
        case PlayerJumpType.ClimbingWall:
          // Wall jumps aim the look along the target velocity directly; unlike SetLookDirection,
          // this leaves any pending lerp target in place.
          this._lookDirection = e.Controller.TargetVelocity.normalized;
          animTrigger = this.WallJumpAnimTrigger;
          effect = this.JumpEffect;
          break;
        case PlayerJumpType.Double:
        case PlayerJumpType.CreatureBounce:
          animTrigger = this.DoubleJumpAnimTrigger;
          effect = this.DoubleJumpEffect;
          break;
        case PlayerJumpType.SpinJump:
          animTrigger = this.AirTailSwipeAnimTrigger;
          effect = this.DoubleJumpEffect;
          break;
        case PlayerJumpType.Knockback:
          animTrigger = null;
          effect = null;
          break;
        case PlayerJumpType.PlatformBounce:
          // Carrying forces the plain jump animation; above 20 units per second the dive variant
          // plays, a strong platform uses the mushroom jump, and anything else uses the
          // double-jump swipe.
          if (this.Controller.PickedUpObject != null)
          {
            animTrigger = this.JumpAnimTrigger;
          }
          else if (this.Controller.Velocity.magnitude > 20f)
          {
            animTrigger = this.PlatformDiveJumpAnimTrigger;
          }
          else if (e.StrongPlatformJump)
          {
            animTrigger = this.PlatformJumpAnimTrigger;
          }
          else
          {
            animTrigger = this.DoubleJumpAnimTrigger;
          }
          effect = this.JumpEffect;
          break;
        case PlayerJumpType.Fan:
          animTrigger = this.FanJumpAnimTrigger;
          pitchJumpSound = true;
          // The fan voice plays only if 1.5 seconds have passed since the last fan jump; the
          // timestamp updates on every fan jump, so repeated launches within 1.5 seconds of each
          // other stay silent.
          effect = (Time.time - this._fanLaunchEffectLastTriggeredTime >= this._fanLaunchEffectCooldown ? FanLaunchEffect : null);
          _fanLaunchEffectLastTriggeredTime = Time.time;
          break;
        case PlayerJumpType.WallLedgeJump:
          animTrigger = this.WallLedgeJumpAnimTrigger;
          effect = this.JumpEffect;
          break;
        case PlayerJumpType.LedgeJump:
          animTrigger = this.WallLedgeJumpAnimTrigger;
          effect = this.JumpEffect;
          break;
        case PlayerJumpType.Throw:
          animTrigger = this.ThrowJumpAnimTrigger;
          effect = this.JumpEffect;
          break;
        case PlayerJumpType.Normal:
          // A normal jump started during a tail swipe plays no jump trigger, so the swipe
          // animation keeps running.
          animTrigger = isTailSwipe ? null : this.JumpAnimTrigger;
          pitchJumpSound = true;
          effect = this.JumpEffect;
          break;
        case PlayerJumpType.PerchJump:
          animTrigger = this.PerchJumpTrigger;
          effect = this.JumpEffect;
          break;
        case PlayerJumpType.PerchRecovery:
          animTrigger = this.PerchRecoveryTrigger;
          effect = this.JumpEffect;
          break;
        case PlayerJumpType.DashJump:
          animTrigger = this.DashJumpTrigger;
          effect = this.JumpEffect;
          break;
        case PlayerJumpType.BurrowJump:
          // A backflip beats a push-back bonk when both bump flags are set; either flag is cleared
          // after reading so it applies to one jump only.
          if (this.Controller.IsBurrowBumping)
          {
            animTrigger = this.Controller.DoBurrowBumpBackFlip ? this.BackflipAnimTrigger : (this.Controller.DoBurrowBumpPushBack ? this.BurrowBumpTrigger : null);
          }
          else
          {
            animTrigger = null;
          }

          effect = this.JumpEffect;

          this.Controller.DoBurrowBumpBackFlip = false;
          this.Controller.DoBurrowBumpPushBack = false;
          break;
        case PlayerJumpType.BurrowBounce:
          animTrigger = this.BurrowBounceTrigger;
          effect = this.BurrowBounceEffect;
          break;
        default:
          animTrigger = this.JumpAnimTrigger;
          effect = this.JumpEffect;
          break;
      }

      // Reset happens before the ground bools and the new trigger are written, so only this jump's
      // trigger is left queued.
      this.ResetAllTriggers();

      this.SetAnimBools();
      if (!String.IsNullOrEmpty(animTrigger))
      {
        this.SetAnimTrigger(animTrigger);
      }
      EffectUtil.PlayEffect(this.transform, effect, pitchJumpSound, false);


    }

    /// <summary>
    /// Starting a stomp plays its trigger and effect; starting a tail swipe picks the air or ground
    /// animation and refills the tail trail lifetime, which Update then drains.
    /// </summary>
    private void OnActionChange(PlayerControllerActionStateChangeEvent e)
    {
      if (e.NewState == PlayerActionState.Stomping)
      {
        this.OnPlayerStompBegin();
      }
      else if (e.NewState == PlayerActionState.TailSwipe)
      {
        // Written directly to the Animator, so the combo index reaches it even while the death
        // flag is set.
        this.Animator.SetInteger("SwipeCombo", Controller.AttackController.TailSwipeCombo);
        if (Controller.MoveState == PlayerMoveState.InAir && Controller.ControllerState == PlayerControllerState.Default)
        {
          this.Animator.SetTrigger(this._airTailSwipeAnimTrigger);
        }
        else
        {
          this.Animator.SetTrigger(this._tailSwipeAnimTrigger);
        }

        if (this.TailTrail != null)
        {
          this.TailTrail.LifeTime = this.TailTrailStartTime;
        }
      }
    }

    void OnHealthStateChange(HealthStateChangeEvent e)
    {
      if (e.IsDamaging)
      {
        // Texture overlay check
        if (e.DamageInteractionEvent.DamageType == DamageType.Lava)
        {
          // Only lava damage applies an overlay; the scorch texture fades on the same timer as any
          // overlay.
          this.SetOverlayTexture(this._scorchOverlayTexture, Color.white);
        }

        PlayfulAudio.PostEventAttached("PlayerHurt", this.transform);
      }
    }

    void OnForceDirectionChange(ForceDirectionChangeEvent e)
    {
      SetLookDirection(e.NewRotation * Vector3.forward);
    }

    void OnPlayerStompBegin()
    {
      this.SetAnimTrigger(this.StompAnimTrigger);
      EffectUtil.PlayEffect(this.transform, this.BeginStompEffect, false, false);
    }

    void OnPlayerStompEnd(PlayerStompEndEvent e)
    {
      this.SetAnimTrigger(this.StompEndAnimTrigger);
      EffectUtil.PlayEffect(this.transform, this.StompEffect, false, false);
    }

    /// <summary>
    /// Applies the direction at once by snapping the transform; SetLookDirection also cancels any
    /// pending lerp target, and a zero vector is ignored.
    /// </summary>
    public void SetLookForward(Vector3 direction)
    {

      if (direction != Vector3.zero)
      {
        SetLookDirection(direction);

        this.transform.rotation = Quaternion.LookRotation(_lookDirection, Vector3.up);
      }
    }

    /// <summary>
    /// A zero direction is stored as zero, which means no lerp target, so MoveTowardTargetDirection
    /// does nothing until a non-zero target arrives.
    /// </summary>
    public void SetLookForwardLerpTarget(Vector3 direction, float speed, bool lerpSpeedAsSeconds = false)
    {
      _targetDirection = direction != Vector3.zero ? direction.normalized : Vector3.zero;
      this._lerpSpeed = speed;
      this._lerpSpeedAsSeconds = lerpSpeedAsSeconds;
      this._lerpProgress = 0f;
    }

    public void SetLookForwardLerpTarget(Vector3 direction)
    {
      this.SetLookForwardLerpTarget(direction, this.DirectionLerpSpeed);
    }

    /// <summary>
    /// Expired entries are removed first; among the rest the latest-starting one wins, and on equal
    /// start times the earlier list entry is kept because the comparison is strict. An empty list
    /// gives Emotion.None.
    /// </summary>
    private void UpdateEmotion()
    {
      this._emotionStates.RemoveAll((x) => Time.time > x.EndTime);

      float retStartTime = -1f;
      Emotion retEmotion = Emotion.None;
      for (int i = 0; i < this._emotionStates.Count; ++i)
      {
        var emotion = this._emotionStates[i];
        if (emotion.StartTime > retStartTime)
        {
          retEmotion = emotion.EmotionType;
          retStartTime = emotion.StartTime;
        }
      }
      this.CurrentEmotion = retEmotion;
    }

    /// <summary>
    /// Fires the on-edge trigger once when the player stands still on solid ground with no input,
    /// no perch and no carried object, facing a drop.
    /// </summary>
    private void UpdateOnEdge()
    {
      // While not controllable or dead the trigger is cleared but _triggeredOnEdge is kept, so
      // returning to control does not fire it again without movement.
      if (!this.Controller.IsInitialized || this.Controller.UnderExternalControl || this.Controller.MoveState == PlayerMoveState.Locked || this.Controller.IsDead)
      {
        this.Animator.ResetTrigger(this.OnEdgeAnimTrigger);
        return;
      }

      // Check if we're in air, early out if we're in air.
      if (this.Controller.MoveState == PlayerMoveState.InAir)
      {
        this._triggeredOnEdge = false;
        this.Animator.ResetTrigger(this.OnEdgeAnimTrigger);
        return;
      }

      // Check velocity, early out if velocity is nonzero.
      float xzVelocity = this.Controller.LocalVelocity.sqrMagnitude;
      // Squared local speed, so 0.1 allows about 0.32 units per second of drift before counting as
      // moving.
      if (xzVelocity > 0.1f)
      {
        this._triggeredOnEdge = false;
        this.Animator.ResetTrigger(this.OnEdgeAnimTrigger);
        return;
      }

      // Already triggered on edge, early out if we already triggered this and haven't moved yet.
      if (this._triggeredOnEdge)
      {
        return;
      }

      // Input is minimal?
      if (this.Controller.Input.HasNonMinimalMovementInput())
      {
        return;
      }

      // Player is standing on a perch, so don't.
      if (this.Controller.MoveState != PlayerMoveState.Grounded)
      {
        return;
      }

      if (this.Controller.ControllerState == PlayerControllerState.Perching)
      {
        return;
      }

      if (this.Controller.PickedUpObject != null)
      {
        return;
      }

      // Raycast in our forward direction to see if this spot is clear.
      Vector3 raycastDirection = this.transform.forward;
      // Two probes: nothing within 1 unit ahead at chest height, then nothing within 6 units
      // straight down from that point 1 unit ahead, so a drop of more than 5 units below the feet
      // counts as a ledge.
      if (!UnityEngine.Physics.Raycast(this.transform.position + Vector3.up * 1f, raycastDirection, 1f))
      {
        if (!UnityEngine.Physics.Raycast(this.transform.position + Vector3.up * 1f + (raycastDirection * 1f), Vector3.down, 6f))
        {
          //The spot is clear and we're on a ledge
          this._triggeredOnEdge = true;
          this.SetAnimTrigger(this.OnEdgeAnimTrigger);
        }
      }
    }

    /// <summary>
    /// Entries stack; a newer emotion takes over until it expires, after which an older live one
    /// shows again.
    /// </summary>
    public void AddEmotion(Emotion emotion, float duration)
    {
      this._emotionStates.Add(new EmotionState(emotion, Time.time, Time.time + duration));
    }

    /// <summary>
    /// Update runs before LateUpdate, so the speed measured here feeds the next frame's animInput
    /// rather than the current one.
    /// </summary>
    void LateUpdate()
    {
      // Polls the draw-behind lock every frame.
      this.DrawBehindDisabler.CheckLocks();

      Vector3 position = this.transform.position;
      Vector3 movement = position - this._lastPosition;
      this._lastPosition = position;
      movement.y = 0f;
      float deltaTime = Time.deltaTime;
      float speed = 0f;
      float distance = movement.magnitude;
      // Horizontal speed from the frame's displacement: 0.1 units in 0.02 seconds gives 5 units
      // per second; jumps of 4 units or more, such as teleports or the first frame from a zero
      // last position, count as 0.
      if (distance < 4f && deltaTime > float.Epsilon)
      {
        speed = distance / deltaTime;
      }
      // The change in speed since the previous frame feeds SpeedDelta, so starting from 0 and
      // reaching 5 gives +5 for that frame.
      float speedDelta = speed - this._actualSpeed;
      this._actualSpeed = speed;
      this.SetAnimFloat(this._speedDelta, speedDelta);
    }

    /// <summary>
    /// Setting a look direction cancels any pending lerp target, so callers that want a lerp must
    /// set the target afterwards.
    /// </summary>
    public void SetLookDirection(Vector3 dir)
    {
      this._lookDirection = dir;
      this._targetDirection = UnityEngine.Vector3.zero;
    }

    /// <summary>
    /// Slerps the look direction toward _targetDirection and clears the target once close enough.
    /// </summary>
    private void MoveTowardTargetDirection()
    {
      // once at the target direction, reset the target angle so this
      // routine is no longer called.
      if (_targetDirection != Vector3.zero)
      {
        if (this._lerpSpeedAsSeconds)
        {
          // In seconds mode each frame slerps by deltaTime over the duration, for example 1/60
          // against 0.5 seconds gives about 0.033 of the remaining angle, and the target clears
          // only when that per-frame fraction reaches 1.
          this._lerpProgress = Time.deltaTime / this._lerpSpeed;
          this._lookDirection = Vector3.Slerp(this._lookDirection, this._targetDirection, this._lerpProgress);
          if (this._lerpProgress >= 1f)
          {
            this._targetDirection = UnityEngine.Vector3.zero;
            this._lerpProgress = 0f;
            this._lerpSpeedAsSeconds = false;
          }
        }
        else
        {
          this._lookDirection = Vector3.Slerp(this._lookDirection, this._targetDirection, this._lerpSpeed * Time.deltaTime);
          // In rate mode a speed of 8 at 60 frames per second moves about 13 percent of the
          // remaining angle each frame, and the target clears once the directions are within about
          // 18 degrees (dot above 0.95).
          if (Vector3.Dot(this._lookDirection, this._targetDirection) > .95f)
          {
            this._targetDirection = UnityEngine.Vector3.zero;
          }
        }
      }
    }

    /// <summary>
    /// Main per-frame pass: emotion, edge detection, blink and ground angle always run, then
    /// rotation and lean unless rotation is locked, then animation speed, ground bools, trails,
    /// sprint burst, falling voice and overlay fade.
    /// </summary>
    void Update()
    {
      this.UpdateEmotion();
      this.UpdateOnEdge();
      Quaternion rot = this.transform.rotation;

      // unsquish on land
      if (this._squished && this.Controller.MoveState != PlayerMoveState.Locked)
      {
        // A squish lasts only while the move state is Locked.
        this.Unsquish();
      }

      UpdateBlink();


      // Ground angle
      if (this.Controller.TouchingGround)
      {
        // The ground normal in the character's local frame gives the pitch of the slope ahead:
        // flat ground (0,1,0) gives atan2(1,0) = 90 degrees, minus 90 is 0, while a normal tilted
        // back to (0,0.966,-0.259) gives about 105 minus 90 = 15 degrees.
        Vector3 groundNormal = this.Controller.GroundTracker.GroundNormal;
        groundNormal = Quaternion.Inverse(this.transform.rotation) * groundNormal;
        this.SetAnimFloat(this._groundAngleFloat, Mathf.Atan2(groundNormal.y, groundNormal.z) * Mathf.Rad2Deg - 90f, 0.1f, Time.deltaTime);
      }
      else
      {
        this.SetAnimFloat(this._groundAngleFloat, 0f, 0.1f, Time.deltaTime);
      }

      // A rotation lock skips everything below, including the speed parameters, ground bools,
      // trails and overlay fade.
      if (this.Controller.RotationLocked)
      {
        return;
      }

      // Before initialisation, and only when nothing else controls the player, the look direction
      // is pinned and the body only turns toward its XZ velocity at up to 720 degrees per second.
      if (!this.IsInitialized && !this.Controller.UnderExternalControl && !CutsceneSequence.HasActiveCutscene && !this.Controller.HasInputLock)
      {
        if (this._waveComplete)
        {
          SetLookDirection(Quaternion.AngleAxis(-2.0f, Vector3.up) * Vector3.forward);
        }
        else
        {
          SetLookDirection(Vector3.back);
        }

        this._targetSpeed = 0f;

        if (this.Controller.GetXZVelocity().magnitude > _minSpeedToUseVelocityRotation)
        {
          this.transform.rotation = Quaternion.RotateTowards(rot, Quaternion.LookRotation(this.Controller.GetXZVelocity()), 720f * Time.deltaTime);
        }

        return;
      }

      float deltaRotation = 0;
      float animInput = 0;

      bool IsInPerch = this.Controller.ControllerState == PlayerControllerState.Perching;

      // if there is any change in input from the last frame, mark this as the last time player input was recorded
      if (this.Controller.Input.WorldSpaceInput.sqrMagnitude > 0.0f)
      {
        // Any input, or any frame off the ground, refreshes LastKnownMovement so idle logic does
        // not start mid-air.
        LastKnownMovement = Time.time;
      }
      // if there is no change and the player is not grounded, mark this as the last time player input was recorded as well
      // this prevents idle anims while using the mushroom or something
      else if (this.Controller.MoveState != PlayerMoveState.Grounded)
      {
        LastKnownMovement = Time.time;
      }

      // background input magnitude
      SetAnimFloat(_inputMagnitudeFloat, this.Controller.MoveState == PlayerMoveState.Locked ? 0f : this.Controller.Input.WorldSpaceInput.magnitude);

      // Pushing and ground distance are evaluated before rotation so they reflect this frame's
      // input even when a later branch returns early.
      EvaluatePushing();

      // distance of ground to feet
      SetGroundDistance();

      // whether burrow bumping is occurring (turns off velocity rotation)
      var isBurrowBumping = false;

      // When moving, the look direction follows the target velocity at DirectionLerpSpeed;
      // SetLookDirection also cancels any lerp target set by other code.
      Vector3 targetVelocity = this.Controller.TargetVelocity;

      if (targetVelocity.ExceedsNominalMagnitude())
      {
        // Lookdirection tend to match reality (only affects visual)
        SetLookDirection(UnityEngine.Vector3.Slerp(this._lookDirection, targetVelocity, this.DirectionLerpSpeed * Time.deltaTime));
      }
      else
      {
        if (_targetDirection != Vector3.zero && !IsInPerch)
        {
          // once at the target direction, reset the target angle so this
          // routine is no longer called.
          MoveTowardTargetDirection();
        }
      }

      // animInput uses the measured speed so friction can slow the animation, while the
      // target-speed ratio is used for the desired speed; for example, a target of 5 and an actual
      // 2.5 with AnimRunSpeed 5 give 1.0 and 0.5.
      this._targetSpeed = this.Controller.TargetVelocity.magnitude;

      // use moving speed (affected by friction) when it is less than target speed so you cannot appear to stop too quickly
      // use zero when burrow bumping so we don't take into account friction
      animInput = isBurrowBumping ? 0f : this._actualSpeed / this.AnimRunSpeed;

      // We need to get animInput/the speed of the character by another method because in walk on wall character is faster than walkspeed is
      deltaRotation = isBurrowBumping ? 0f : this._targetSpeed / this.AnimRunSpeed;

      // When perching, measured speed is replaced by the target-speed ratio.
      if (this.Controller.ControllerState == PlayerControllerState.Perching)
        animInput = deltaRotation;

      // On a walking wall the look direction faces into the wall, opposite its normal.
      if (this.Controller.ControllerState == PlayerControllerState.OnWalkingWall)
      {
        SetLookDirection(-this.Controller.GroundTracker.AltNormal);
      }

      // emergency fix to stop constant spinning to right
      if (!this.Controller.IsDead)
      {
        // follow the custom look direction instead of turning naturally
        if (this.UseExternalLookDirection)
        {
          // The external rotation is approached only while the player has XZ velocity, so standing
          // still keeps the current heading.
          if (this.Controller.GetXZVelocity().magnitude > _minSpeedToUseVelocityRotation)
          {
            this.transform.rotation = Quaternion.Slerp(this.transform.rotation, this.ExternalLookDirection, (this.Controller.JumpType != PlayerJumpType.None ? _airVisualLerpSpeed : VisualLerpSpeed) * Time.deltaTime);
          }
        }
        // turn naturally if free direction isn't set
        else if (_lookDirection != UnityEngine.Vector3.zero && this.Controller.ActionState != PlayerActionState.TailSwipe && PlayerController.Instance.ControllerState != PlayerControllerState.Rolling)
        {
          // With movement disabled, lean is cleared and the heading snaps flat, then Update
          // returns early, skipping the speed parameters, ground bools, trails and overlay fade
          // for that frame.
          if (!this.Controller.MovementEnabled)
          {
            this._leanDegrees = 0;
            this._leanRotation = Quaternion.identity;

            this._lookDirection.y = 0;
            this.VisualAnchor.transform.localRotation = Quaternion.identity;
            this.transform.rotation = Quaternion.LookRotation(_lookDirection);

            return;
          }
          // look direction on air
          if (this.Controller.MoveState == PlayerMoveState.InAir)
          {
            // In the air the heading is flattened and slerped at 10 per second, and the lean is
            // removed from VisualAnchor.
            this._lookDirection.y = 0;

            // do not lerp the direction when burrow diving unless coming from still
            if (!this.Controller.IsBurrowDiving || _lookDirection.sqrMagnitude > 0.0001f)
            {
              this.transform.rotation = Quaternion.Slerp(this.transform.rotation, Quaternion.LookRotation(_lookDirection), _airVisualLerpSpeed * Time.deltaTime);
              VisualAnchor.transform.localRotation = Quaternion.identity;
            }
          }
          // look direction on ground
          else
          {
            // On the ground the lean angle comes from the signed angle between input and the
            // current forward, ignoring input whose squared magnitude is 0.01 or less.
            float deltaDegrees = 0f;

            // using normalized input
            deltaDegrees = this.Controller.Input.WorldSpaceInput.sqrMagnitude > 0.01 ?
                                        Vector3.SignedAngle(this.Controller.Input.WorldSpaceInput, this.transform.forward, this.transform.up) :
                                        0f;

            // Lean scales with speed relative to walking speed, so standing still gives no lean.
            float speedRatio = this.Controller.GetXZVelocity().magnitude / Controller.WalkSpeed;

            // normalize the delta degrees for smoothing later
            deltaDegrees -= deltaDegrees > _minLeanAngleTurnDifference ? _minLeanAngleTurnDifference : deltaDegrees < -_minLeanAngleTurnDifference ? -_minLeanAngleTurnDifference : deltaDegrees;
            // The first 10 degrees of difference are a dead zone that is subtracted off, and the
            // rest is scaled and clamped: a 25 degree difference at walking speed becomes (25 -
            // 10) x 0.9 x 1 = 13.5 degrees, and 60 degrees reaches the 45 degree maximum.
            deltaDegrees = Mathf.Clamp(deltaDegrees * _leanAngleMultiplier * speedRatio, -_maxLeanAngle, _maxLeanAngle);

            // don't lean at all during ledge grab or if 2d mode is on
            bool doNotCalculateLean = this.Controller.IsLedgeGrabbing || this.Controller.Use2DMovement();
            deltaDegrees = doNotCalculateLean ? 0 : deltaDegrees;

            // Heading source in order: XZ velocity, otherwise input when it is not minimal and no
            // ledge is grabbed, otherwise the current rotation.
            Quaternion lookRotation = this.transform.rotation;
            if (this.Controller.GetXZVelocity().magnitude > _minSpeedToUseVelocityRotation)
            {
              lookRotation = Quaternion.LookRotation(this.Controller.GetXZVelocity());
            }
            else if (this.Controller.Input.HasNonMinimalMovementInput() && !this.Controller.IsLedgeGrabbing)
            {
              lookRotation = Quaternion.LookRotation(this.Controller.Input.WorldSpaceInput);
            }

            // the turning speed is faster when character is moving faster
            if (!this.IsQuickTurning && !this.IsSkidding)
            {
              // The step per frame is 2100 x angle / 180 x 6 x deltaTime, which equals 70 x angle
              // x deltaTime; at 60 frames per second that is about 1.17 times the remaining angle,
              // so the turn finishes in one frame, while at higher frame rates it closes a share
              // of the gap each frame.
              rot = Quaternion.RotateTowards(rot, lookRotation, _visualTurnSpeed * Mathf.Abs(Quaternion.Angle(rot, lookRotation)) / 180f * 6 * Time.deltaTime);
            }

            // smooth lean to prevent jerkiness with direction switching
            this._leanDegrees = Mathf.SmoothDamp(this._leanDegrees, deltaDegrees, ref _leanSmoothDampSpeed, _leanSmoothTime);

            // Turning is zeroed in the Run01 state and otherwise receives the negated lean with
            // very short damping.
            if (PlayerController.Instance.ControllerState != PlayerControllerState.Rolling)
            {
              if (this.Animator.GetCurrentAnimatorStateInfo(0).IsName("Run01"))
              {
                this.SetAnimFloat(this._turning, 0f);
              }
              else
              {
                this.SetAnimFloat(this._turning, -this._leanDegrees, _turnDamping, Time.deltaTime);
              }
            }

            // The root keeps the unleaned heading while VisualAnchor gets the same heading rolled
            // by the lean, so only the mesh tilts.
            this._leanRotation = rot * Quaternion.AngleAxis(this._leanDegrees, Vector3.forward);

            this.transform.rotation = rot;
            this.VisualAnchor.transform.rotation = this._leanRotation;
          }
        }
      }

      // Set animations calculate based off required game state

      // Override animation speed by script
      if (this.Controller.UseAnimSpeedOverride)
      {
        // A controller override replaces the computed speed; otherwise any ground velocity uses
        // the target ratio, and standing still uses the smaller of measured and target ratios so
        // the animation cannot show more speed than is being asked for.
        CurrentAnimSpeed = this.Controller.AnimSpeedOverride;
      }
      else
      {
        CurrentAnimSpeed = this.Controller.GroundVelocity.sqrMagnitude > 0 ? deltaRotation : Mathf.Min(animInput, deltaRotation);
      }

      DesiredAnimSpeed = deltaRotation;

      // Lerp animation speed from current to intended target speed. Force very fast convergence
      bool snapInput = this.Controller.GroundTracker.HasAltContact && this.Controller.GroundTracker.AltContact.IsWallContact;

      // Against a wall contact the desired speed is sent instead, because the measured speed stays
      // low while pushing into the wall.
      this.SetAnimFloat(this._speed, this.Controller.UseAnimSpeedOverride || !snapInput ? this.CurrentAnimSpeed : this.DesiredAnimSpeed, 0.05f, Time.deltaTime);
      this.SetAnimFloat(this._desiredSpeed, this.DesiredAnimSpeed, 0.05f, Time.deltaTime);

      // Set internal animations such as whether palyer is on ground etc and others requested by inspector
      SetAnimBools();

      // smoke trail
      if (PlayerController.Instance.ControllerState != PlayerControllerState.Rolling)
      {
        // The smoke trail GameObject is reactivated every frame here, since DeactivateAllTrails
        // and Start turn it off.
        if (this.SmokeTrail != null && this.IsInitialized)
        {
          if (!SmokeTrail.gameObject.activeSelf)
            SmokeTrail.gameObject.SetActive(true);

          // Emission runs only when grounded, not burrowing and moving faster than
          // MinSpeedForSmokeTrail; it is toggled only on change.
          var e = this.SmokeTrail.emission;

          // note: we could use velocity but we don't want to have smoke emit when being hurt
          if (!this.Controller.IsBurrowing && this.Controller.TouchingGround && this.Controller.LocalVelocity.sqrMagnitude > this.MinSpeedForSmokeTrail * this.MinSpeedForSmokeTrail)
          {
            if (!e.enabled)
              e.enabled = true;
          }
          else if (e.enabled)
            e.enabled = false;
        }

        if (this.JumpTrail != null)
        {
          if (!this.JumpTrail.gameObject.activeSelf)
            this.JumpTrail.gameObject.SetActive(true);

          // Trail length shrinks with time since the last jump; UpdateExtendedTrailTime pins that
          // time to now so the trail stays at full length.
          float lastJump = this.Controller.LastJump;

          if (UpdateExtendedTrailTime)
          {
            lastJump = Time.time;
          }
          // Tint eases toward the chosen colour at 3 per second on the trail's own material
          // instance.
          var mat = MaterialInstanceController.RequestFirstInstancedMaterial(this, this.JumpTrail);
          mat.SetColor("_TintColor", Color.Lerp(mat.GetColor("_TintColor"), UpdateExtendedTrailTime ? _extendedTrailColor : _jumpTrailColor, _trailColorLerpSpeed * Time.deltaTime));
          // Ratio of elapsed time to duration, four times faster when burrowing or sliding: with a
          // duration of 0.5, 0.25 seconds after a jump gives 0.5 and a trail time of 0.25, while
          // burrowing gives 2 and Lerp clamps the time to 0.
          float normVelocity = (this.Controller.IsBurrowing || this.Controller.ControllerState == PlayerControllerState.Sliding ? 4.0f : 1.0f) * (Time.time - lastJump) / this.DurationToKeepTrailAfterJump;
          this.JumpTrail.time = Mathf.Lerp(DurationToKeepTrailAfterJump, 0, normVelocity);
        }

        if (this.TailTrail != null)
        {
          if (!this.TailTrail.gameObject.activeSelf)
            this.TailTrail.gameObject.SetActive(true);

          if (this.TailTrail.enabled)
          {
            // Drains the tail trail lifetime toward zero, refilled by OnActionChange.
            this.TailTrail.LifeTime = Mathf.Max(0, this.TailTrail.LifeTime - this.TailTrailReductionSpeed * Time.deltaTime);
          }
        }
      }
      else
      {
        // While rolling, every trail object is switched off; the branches above turn them back on
        // once rolling ends.
        DeactivateAllTrails();
      }

      // The burst plays only on the frame sprinting starts and only with enough raw input.
      if (this.Controller.Sprinting != this._wasSprinting)
      {
        this._wasSprinting = this.Controller.Sprinting;

        if (this._wasSprinting)
        {
          // check for effect
          if (this.Controller.Input.RawInput.sqrMagnitude > this.MinInputForSprintEffect)
          {
            // play the burst only if enough input by player along with speed
            GameObject sprintEffect = EffectUtil.PlayEffect(this, this.SprintEffect);

            // The effect keeps its own rotation, offset by the player's heading so it faces the
            // run direction.
            if (sprintEffect != null)
              sprintEffect.transform.rotation = this.transform.rotation * sprintEffect.transform.rotation;
          }
        }
      }

      // Reads the falling bool back from the animator; the voice plays once after
      // FallVoxEffectDelay seconds of continuous falling and re-arms when falling stops.
      if (this._isFallingAnimBool != 0 && this.Animator.GetBool(this._isFallingAnimBool))
      {
        if (!this._fallVoxEffectTriggered)
        {
          this._fallVoxEffectTimer += Time.deltaTime;

          if (this._fallVoxEffectTimer >= this.FallVoxEffectDelay)
          {
            EffectUtil.PlayEffect(this, this.FallVoxEffect, true);
            this._fallVoxEffectTriggered = true;
          }
        }
      }
      else
      {
        this._fallVoxEffectTimer = 0.0f;
        this._fallVoxEffectTriggered = false;
      }

      UpdateTextureOverlay();
    }

    /// <summary>
    /// Switching trails off stops them from drawing a streak across the warp distance.
    /// </summary>
    public void PrepTrailsForWarp()
    {
      DeactivateAllTrails();
    }

    /// <summary>
    /// Switches off whole trail GameObjects; Update turns them back on on the next non-rolling
    /// frame.
    /// </summary>
    private void DeactivateAllTrails()
    {
      if (this.SmokeTrail != null && this.SmokeTrail.gameObject != null)
      {
        this.SmokeTrail.gameObject.SetActive(false);
      }
      if (this.JumpTrail != null && this.JumpTrail.gameObject != null)
      {
        this.JumpTrail.gameObject.SetActive(false);
      }
      if (this.TailTrail != null && this.TailTrail.gameObject != null)
      {
        this.TailTrail.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Evaluates whether to put the character in the push animation or not
    /// </summary>
    private void EvaluatePushing()
    {
      //only start pushing if push start time is greater than 0.0f and the time difference is greater than _timeUntilWallPush
      if (Controller.IsMovingIntoWall())
      {
        // The push animation needs a recorded start time more than _timeUntilWallPush seconds old;
        // a start time is recorded only when the value is negative, which happens after a frame of
        // not pushing resets it to -1.
        if (this._pushStartTime > 0.0f)
        {
          if (Time.time - this._pushStartTime > _timeUntilWallPush)
          {
            this.SetAnimBool(this._isPushingBool, true);
            return;
          }
        }

        // Until the delay has passed, the push bool stays false so brief contact with a wall does
        // not show pushing.
        this.SetAnimBool(this._isPushingBool, false);
        if (this._pushStartTime < 0.0f)
        {
          this._pushStartTime = Time.time;
        }
      }
      else
      {
        // Any frame not moving into a wall resets the timer to -1 and clears the bool.
        this.SetAnimBool(this._isPushingBool, false);
        this._pushStartTime = -1f;
      }
    }

    /// <summary>
    /// Sets the player animation to be pushing at a wall
    /// </summary>
    public void ForceWallPushing()
    {
      // Writes the animator directly, bypassing the death guard, and backdates the start time so
      // the next EvaluatePushing frame immediately keeps the push on.
      if (this.Animator == null)
      {
        return;
      }

      this.Animator.SetBool(this._isPushingBool, true);
      // With a delay of 0.5 the start time becomes now minus 0.501, so the elapsed time already
      // exceeds the threshold.
      this._pushStartTime = Time.time - _timeUntilWallPush - _minSpeedToUseVelocityRotation;
    }

    // determine how far ground is from player
    private void SetGroundDistance()
    {
      // Raycasts from the body collider centre down within 20 units; grounded gives 0, and steep
      // ground, a miss or an autoburrow surface give positive infinity.
      var bodyCollider = this.Controller.BodyCollider;
      if (this.IsOnGround)
      {
        this.SetAnimFloat(this._groundDistanceFloat, 0);
      }
      else if (this.Controller.GroundTracker.OnSteepGround)
      {
        this.SetAnimFloat(this._groundDistanceFloat, float.PositiveInfinity);
      }
      else if (UnityEngine.Physics.Raycast(bodyCollider.transform.position + bodyCollider.center, Vector3.down, out this._groundHit, _maxGroundDistanceCheck, this.Controller.GroundTracker.GroundTraceLayer))
      {
        var modifier = this._groundHit.collider.FindComponentUpwards<SurfaceModifier>();

        if (modifier != null && modifier.SurfaceMask.Contains(SurfaceType.Autoburrow))
        {
          this.SetAnimFloat(this._groundDistanceFloat, float.PositiveInfinity);
        }
        else
        {
          // The distance is measured from mid-body, so half the collider height is subtracted: a
          // hit at 3.5 with height 2 gives 2.5, clamped to 0 to 20.
          this.SetAnimFloat(this._groundDistanceFloat, Mathf.Clamp(this._groundHit.distance - bodyCollider.height / 2, 0, _maxGroundDistanceCheck));
        }
      }
      else
      {
        this.SetAnimFloat(this._groundDistanceFloat, float.PositiveInfinity);
      }
    }

    /// <summary>
    /// Blinking ends only when the current rate is the damage rate and invulnerability has ended;
    /// other rates are left alone.
    /// </summary>
    public void UpdateBlink()
    {
      if (this._currentBlinkRate == this.DamageBlinkRate && !this.Controller.Health.Invulnerable)
      {
        HelperFunctions.SetBlinkParam(this.gameObject, HelperFunctions.BlinkRate.Off);
        this._currentBlinkRate = HelperFunctions.BlinkRate.Off;
      }
    }

    /// <summary>
    /// Uses Camera.main; the direction is flattened so the character only yaws.
    /// </summary>
    public void FaceCamera()
    {
      Vector3 forward = UnityEngine.Camera.main.transform.position - this.transform.position;

      forward.y = 0;
      forward.Normalize();

      this.SetLookForward(forward);
    }

    /// <summary>
    /// Reads the last death's damage type without clearing it, so it must run before
    /// DoIntroAnimation, which clears it; only lava applies an overlay.
    /// </summary>
    public void DoIntroOverlays()
    {
      DamageType damageType = CheckpointManager.LastDamageType;

      switch (damageType)
      {
        case DamageType.Water:
          break;
        case DamageType.Lava:
          this.SetOverlayTexture(this._scorchOverlayTexture, Color.white);
          break;
        case DamageType.Slime:
          break;
        case DamageType.BottomlessPit:
          // not animated, just queue blink
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Plays the respawn sound, picks a respawn animation from the stored damage type and marks the
    /// visuals initialised either right away, after external control ends, or after the wave.
    /// </summary>
    public void DoIntroAnimation(bool wantsWave)
    {
      // A non-null override replaces the respawn sound once and is then cleared; an empty override
      // means no sound at all.
      if (PlayerController.OverrideRespawnEvent != null)
      {
        if (!string.IsNullOrEmpty(PlayerController.OverrideRespawnEvent))
        {
          PlayfulAudio.PostEventAt(PlayerController.OverrideRespawnEvent, this.transform.position);
        }

        PlayerController.OverrideRespawnEvent = null;
      }
      else
      {
        PlayfulAudio.PostEventAt("Lucky_Respawn", this.transform.position);
      }

      // Damage information is cleared right after reading, so later calls see no death.
      DamageType damageType = CheckpointManager.LastDamageType;
      CheckpointManager.ClearDeathInformation();

      // Under external control no respawn animation plays; initialisation waits in a coroutine
      // until control returns.
      if (Controller.UnderExternalControl)
      {
        this.StartCoroutine(this.InitializeOnceNotUnderExternalControl());
      }
      else
      {
        bool doWave = false;
        string animTrigger = String.Empty;

        switch (damageType)
        {
          case DamageType.Water:
            animTrigger = "RespawnWater";

            break;
          case DamageType.Lava:
            animTrigger = "RespawnLava";
            break;
          case DamageType.Slime:
            animTrigger = "RespawnSlime";
            break;
          case DamageType.BottomlessPit:
            animTrigger = "RespawnPit";
            break;
          default:
            // Default wave animation: Only if initialized is false or wantsWave is true
            bool shouldWave = !IsInitialized && wantsWave;

            // The default case waves only on first spawn with wantsWave set; a level override name
            // that is blank after trimming keeps the standard Wave trigger.
            if (shouldWave)
            {
              doWave = true;
              animTrigger = WaveAnimTrigger;

              if (GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null)
              {
                string waveAnimTriggerOverride = GameConfiguration.Instance.ActiveLevelSettings.WaveAnimTriggerOverride;

                if (!string.IsNullOrEmpty(waveAnimTriggerOverride))
                {
                  waveAnimTriggerOverride = waveAnimTriggerOverride.Trim();
                  if (!string.IsNullOrEmpty(waveAnimTriggerOverride))
                  {
                    animTrigger = waveAnimTriggerOverride;
                  }
                }
              }
            }

            break;
        }

        // The wave path sets IsInitialized at the end of its coroutine, and the other path sets it
        // right after the trigger.
        if (doWave)
        {
          this.StartCoroutine(this.DoIntroWave(animTrigger));
        }
        else
        {
          if (!String.IsNullOrEmpty(animTrigger))
          {
            this.SetAnimTrigger(animTrigger);
          }
          IsInitialized = true;
        }
      }

      // The smoke trail is reactivated only when level settings exist and the level is not an
      // underwater one.
      if (GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null && GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel != LevelSettings.LevelType.Underwater && this.SmokeTrail != null)
      {
        this.SmokeTrail.gameObject.SetActive(true);
      }
    }

    private IEnumerator InitializeOnceNotUnderExternalControl()
    {
      yield return new WaitUntil(() => !Controller.UnderExternalControl);

      IsInitialized = true;
    }

    /// <summary>
    /// Waits until no input lock exists, takes its own lock, turns the player toward the camera
    /// unless the level locks the XZ input axis, plays the wave, then after 1.4 seconds releases
    /// the lock and head-look target and marks initialisation.
    /// </summary>
    private IEnumerator DoIntroWave(string animTrigger)
    {
      while (this.Controller.HasInputLock)
      {
        yield return null;
      }

      // OnDisable removes this lock, so disabling the object mid-wave does not leave the player
      // frozen.
      this.Controller.AddInputLock(this);

      // cache this cause this is used later
      PlayerHeadLookController look = this.GetComponent<PlayerHeadLookController>();

      // Camera.main may be missing; the camera-facing step and head-look target are then skipped
      // but the wave still plays.
      if (GameConfiguration.Instance == null || GameConfiguration.Instance.ActiveLevelSettings == null || !GameConfiguration.Instance.ActiveLevelSettings.UseXzInputAxisLock)
      {
        // stop movement, face the camera
        UnityEngine.Camera cam = UnityEngine.Camera.main;
        if (cam != null)
        {
          Vector3 direction = cam.transform.position - this.Controller.transform.position;
          direction.y = 0f;
          this.Controller.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);

          // get look head at target
          if (look != null)
            look.ForcedLookTarget = cam.transform;
        }
      }

      this.SetAnimTrigger(animTrigger);
      yield return new WaitForSeconds(1.4f);


      this.Controller.RemoveInputLock(this);

      // disable look head at
      if (look != null)
        look.ForcedLookTarget = null;

      IsInitialized = true;
    }

    /// <summary>
    /// Climb blend values are damped over 0.15 seconds and written straight to the Animator,
    /// bypassing the death guard.
    /// </summary>
    public void SetClimbVector(float x, float y)
    {
      this.Animator.SetFloat(this._climbLeftRight, x, 0.15f, Time.deltaTime);
      this.Animator.SetFloat(this._climbUpDown, y, 0.15f, Time.deltaTime);
    }

    /// <summary>
    /// Hiding records every child renderer's enabled state and shows restore those states, so
    /// renderers that were already off stay off; renderers destroyed meanwhile are skipped.
    /// </summary>
    private void SetVisibleInternal(bool newState)
    {
      // Repeated calls with the same state return here, which keeps the snapshot from being
      // overwritten while already hidden.
      if (this._isVisible == newState)
        return;

      this._isVisible = newState;

      if (!newState)
      {
        this._hiddenRenderers.Clear();
        this._hiddenRenderersState.Clear();
        this._hiddenShadows.Clear();

        this.GetComponentsInChildren<Renderer>(this._hiddenRenderers);
        this.GetComponentsInChildren<CharShadow>(this._hiddenShadows);
        for (int i = 0; i < this._hiddenRenderers.Count; i++)
        {
          this._hiddenRenderersState.Add(this._hiddenRenderers[i].enabled);
        }
      }

      for (int i = 0; i < this._hiddenRenderers.Count; i++)
      {
        var r = this._hiddenRenderers[i];
        if (r == null)
          continue;

        r.enabled = newState && this._hiddenRenderersState[i];
      }

      for (int i = 0; i < this._hiddenShadows.Count; i++)
      {
        if (this._hiddenShadows[i] != null)
        {
          // Shadows are set directly to the new state, independent of the separate shadow lock.
          this._hiddenShadows[i].enabled = newState;
        }
      }
    }

    /// <summary>
    /// Notifies the costume manager only while the costume screen is active; registered as a shared
    /// trigger listener in Start.
    /// </summary>
    private void TriggerCostumeRecationComplete()
    {
      if (UIScreenCostume.Instance != null && UIScreenCostume.Instance.isActiveAndEnabled == true)
      {
        PlayerCostumeManager.Instance.NotifyCostumeReactionComplete();
      }
    }

    void OnDisable()
    {
      if (this.Controller != null)
      {
        this.Controller.RemoveInputLock(this);
      }
    }

    // initialize components
    void Start()
    {
      // Hashes the editable parameter names, resolves the controller and animator, finds the
      // trails and registers event handlers; Update depends on all of these being set.
      LastKnownMovement = Single.MinValue;

      this._isOnGroundAnimBool = Animator.StringToHash(this.IsOnGroundAnimBool);
      this._isFallingAnimBool = Animator.StringToHash(this.IsFallingAnimBool);
      this._isSlidingAnimBool = Animator.StringToHash(this.IsSlidingAnimBool);
      this._isSquishedBool = Animator.StringToHash(this.IsSquishedBool);
      this._isPushingBool = Animator.StringToHash(this.IsPushingBool);
      this._groundDistanceFloat = Animator.StringToHash(this.GroundDistanceFloat);
      this._groundAngleFloat = Animator.StringToHash(this.GroundAngleFloat);
      this._inputMagnitudeFloat = Animator.StringToHash(this.InputMagnitudeFloat);
      this._fallSpeedAnimFloat = Animator.StringToHash(this.FallSpeedAnimFloat);
      this._movementTypeAnimInt = Animator.StringToHash(this.MovementTypeAnimInt);
      this._underExternalControlAnimBool = Animator.StringToHash(this.UnderExternalControlAnimBool);
      this._tailSwipeAnimTrigger = Animator.StringToHash(this.TailSwipeAnimTrigger);
      this._airTailSwipeAnimTrigger = Animator.StringToHash(this.AirTailSwipeAnimTrigger);

      this._climbUpDown = Animator.StringToHash("ClimbUpDown");
      this._climbLeftRight = Animator.StringToHash("ClimbLeftRight");

      Controller = PlayerController.Instance;
      Animator = HelperFunctions.FindComponent<Animator>(this.transform);

      // Replaces the animator's controller when the override asset loads from Resources; if it is
      // absent, the existing controller stays.
      AnimatorOverrideController controller = Resources.Load<AnimatorOverrideController>("Animations/LuckyRev02_OverrideController");

      if (controller != null)
      {
        Animator.runtimeAnimatorController = controller;
      }

      _lerpSpeed = DirectionLerpSpeed;
      // Uses the serialized lean values; a max turn difference equal to the min would divide by
      // zero.
      _leanAngleMultiplier = _maxLeanAngle / (_maxLeanAngleTurnDifference - _minLeanAngleTurnDifference);


      // Each trail is optional; a missing child leaves its property null and Update skips it.
      var trailObj = HelperFunctions.FindChildObject(this.transform, this.JumpTrailName);
      if (trailObj != null)
      {
        this.JumpTrail = trailObj.GetComponent<TrailRenderer>();
        this.JumpTrail.enabled = true;
      }

      var tailObj = HelperFunctions.FindChildObject(this.transform, this.TailSwipeTrailName);
      if (tailObj != null)
      {
        this.TailTrail = tailObj.GetComponent<ArcTrail>();
        this.TailTrail.enabled = true;
      }

      var trailAttachObj = HelperFunctions.FindChildObject(this.transform, this.SmokeTrailName);
      if (trailAttachObj != null)
      {
        // the particle system may sit on a child object of the attach point
        var trail = (trailAttachObj.childCount > 0) ? trailAttachObj.GetChild(0) : trailAttachObj.transform;

        // The smoke system starts inactive; DoIntroAnimation or Update switch it on later.
        this.SmokeTrail = trail.GetComponent<ParticleSystem>();

        if (this.SmokeTrail != null)
        {
          this.SmokeTrail.gameObject.SetActive(false);
        }
      }

      // These handlers fire through this element's event channel; most of them ignore events until
      // IsInitialized is true.
      this.Events.RegisterEventHandler<HealthStateChangeEvent>(this.OnHealthStateChange);
      this.Events.RegisterEventHandler<PlayerControllerStateChangeEvent>(this.OnStateChange);
      this.Events.RegisterEventHandler<PlayerMoveStateChangeEvent>(this.OnMoveStateChange);
      this.Events.RegisterEventHandler<PlayerControllerActionStateChangeEvent>(this.OnActionChange);
      this.Events.RegisterEventHandler<PlayerControllerJumpEvent>(this.OnPlayerJump);
      this.Events.RegisterEventHandler<PickupController.ThrownEvent>(this.OnThrowEvent);
      this.Events.RegisterEventHandler<PlayerControllerSkidEvent>(this.OnSkidEvent);
      this.Events.RegisterEventHandler<PlayerStompEndEvent>(this.OnPlayerStompEnd);
      this.Events.RegisterEventHandler<GroundTrackerCollisionEvent>(this.OnGroundTrackerCollisionEvent);
      this.Events.RegisterEventHandler<ForceDirectionChangeEvent>(this.OnForceDirectionChange);
      this.Events.RegisterEventHandler<TriggerAnimationEvent>(this.OnTriggerAnimation);
      _characterShader = Shader.Find("Playful/Character");
      // Both look direction and target start at the current forward, so the first frame slerps to
      // where the body already faces.
      _lookDirection = _targetDirection = this.transform.forward;

      Playful.Unity.Events.SharedTrigger.Listen(this, this.TriggerCostumeRecationComplete, this._costumeReactionCompleteTrigger, -1f);
    }

    /// <summary>
    /// Name of the shared trigger listened for in Start.
    /// </summary>
    [SharedTrigger(VisualLinkType.Trigger, false)]
    public string _costumeReactionCompleteTrigger = "CostumeReactionComplete";

    public void SetAnimTriggerReset()
    {
      this.SetAnimTrigger(this.ResetAnimTriggerName);
    }

    /// <summary>
    /// Sets the trigger directly, so it still fires while the death flag is set.
    /// </summary>
    private void OnTriggerAnimation(TriggerAnimationEvent triggerAnimEvent)
    {
      this.Animator.SetTrigger(triggerAnimEvent.AnimTrigger);
    }

    private void OnCharacterVisualsHideStateChanged(bool beHidden)
    {
      this.SetVisibleInternal(!beHidden);
    }

    private void OnCharacterShadowHideStateChanged(bool beHidden)
    {
      this.SetRenderCharacterShadowInternal(!beHidden);
    }

    /// <summary>
    /// Searches children on each call, so shadow components added later are covered the next time
    /// the lock state changes.
    /// </summary>
    private void SetRenderCharacterShadowInternal(bool shouldRender)
    {
      CharShadow[] shadows = this.GetComponentsInChildren<CharShadow>();
      foreach (var shadow in shadows)
      {
        shadow.enabled = shouldRender;
      }
    }

    #region Set Animations
    // Start an damage blink
    public void StartDamageBlink(HelperFunctions.BlinkRate blinkRate = HelperFunctions.BlinkRate.Medium)
    {
      // Stores the rate as both the damage rate and the current rate, which is what lets
      // UpdateBlink turn it off when invulnerability ends.
      this.DamageBlinkRate = blinkRate;
      HelperFunctions.SetBlinkParam(this.gameObject, this.DamageBlinkRate);
      this._currentBlinkRate = this.DamageBlinkRate;
    }

    // Stop damage blink when damage blink finished otherwise don't do anything
    public void UnHurt(bool startDamageBlink = false)
    {
      // Uses the controller's visual controller reference rather than this instance, so the Hurt
      // bool goes through that component's death guard.
      this.Controller.VisualController.SetAnimBool("Hurt", false);

      if (startDamageBlink)
      {
        this.StartDamageBlink(HelperFunctions.BlinkRate.Medium);
      }
    }

    // Hurt visually/animation wise
    public void Hurt()
    {
      this.Controller.VisualController.SetAnimBool("Hurt", true);
    }
    #endregion

    #region Visual contexts
    /// <summary>
    /// Ground contact changes immediately refresh the ground bools and movement type.
    /// </summary>
    void OnGroundTrackerCollisionEvent(object e)
    {
      this.SetAnimBools();
    }
    #endregion

    #region Costume 

    /// <summary>
    /// Rebuilds the material cache from every child renderer's instanced materials; a null costume
    /// is allowed, as SetOverlayTexture uses this to build the cache on demand.
    /// </summary>
    void OnCostumeChanged(PlayerCostume newCostume)
    {
      if (this._cachedPlayerMaterials == null)
      {
        this._cachedPlayerMaterials = new List<Material>();
      }

      if (this._cachedPlayerMaterials.Count > 0)
      {
        this._cachedPlayerMaterials.Clear();
      }

      var renderers = this.GetComponentsInChildren<Renderer>();

      for (int i = 0; i < renderers.Length; i++)
      {
        var mats = MaterialInstanceController.RequestInstancedMaterials(this, renderers[i]);
        if (mats == null)
          continue;

        this._cachedPlayerMaterials.AddRange(mats);
      }
    }

    /// <summary>
    /// Only jump-trail attachments are handled; the new trail replaces the old one, whose renderer
    /// is disabled, and its time and start colour become the trail duration and tint target.
    /// </summary>
    void OnAttachmentAdded(PlayerCostume.Attachment newAttachment, GameObject go)
    {
      if (newAttachment.IsJumpTrail)
      {
        var newJumpTrail = go.GetComponent<TrailRenderer>();
        if (newJumpTrail == null)
        {
          DebugPlayful.LogError("Failed to find trail renderer in PlayerVisualController.OnAttachmentAdded");
        }
        else
        {
          if (this.JumpTrail != null)
          {
            this.JumpTrail.enabled = false;
          }


          this.DurationToKeepTrailAfterJump = newJumpTrail.time;
          this._jumpTrailColor = newJumpTrail.startColor;
          this.JumpTrail = newJumpTrail;
        }
      }
    }
    #endregion

    #region Texture Overlay
    /// <summary>
    /// Runs every frame while an overlay is active: full strength for 3 seconds, then a linear fade
    /// over 0.75 seconds, then the keyword is removed and the overlay ends.
    /// </summary>
    private void UpdateTextureOverlay()
    {
      // early out if no texture overlay is active (or no cached materials)
      if (!this._hasTextureOverlay || this._cachedPlayerMaterials == null)
      {
        return;
      }
      
      // Despite its name, this holds the time the fade begins, not an elapsed time.
      float timeSinceStart = this._textureOverlayStartTime + _textureOverlayFadeStartTime;

      // Every cached material using the character shader loses the overlay keyword; others were
      // never given it and are skipped.
      if (Time.time > timeSinceStart + _textureOverlayFadeLength)
      {
        // time to end 
        for (int i = 0; i < this._cachedPlayerMaterials.Count; ++i)
        {
          if (this._cachedPlayerMaterials[i] == null || this._cachedPlayerMaterials[i].shader != this._characterShader)
          {
            continue;
          }

          this._cachedPlayerMaterials[i].DisableKeyword("USE_TILED_OVERLAY");
        }

        this._hasTextureOverlay = false;
      }
      else
      {
        // fade it out
        float multiplier = 1f - (Time.time - timeSinceStart) / _textureOverlayFadeLength;

        // Fade multiplier example: 0.375 seconds into the fade gives 1 - 0.375 / 0.75 = 0.5.
        for (int i = 0; i < this._cachedPlayerMaterials.Count; ++i)
        {
          if (this._cachedPlayerMaterials[i] == null || this._cachedPlayerMaterials[i].shader != this._characterShader)
          {
            continue;
          }

          Vector4 vec = this._cachedPlayerMaterials[i].GetVector(this._hashTiledOverlayParams);
          vec.y = multiplier;

          this._cachedPlayerMaterials[i].SetVector(this._hashTiledOverlayParams, vec);
        }
      }
    }


    /// <summary>
    /// A null texture does nothing; otherwise the overlay restarts at full strength even if one is
    /// already fading.
    /// </summary>
    public void SetOverlayTexture(Texture tex, Color color)
    {
      if (tex == null)
      {
        return;
      }

      this._hasTextureOverlay = true;
      this._textureOverlayStartTime = Time.time;

      // Builds the material cache on demand if no costume change has filled it yet.
      if (this._cachedPlayerMaterials == null)
      {
        this.OnCostumeChanged(null);
      }

      for (int i = 0; i < this._cachedPlayerMaterials.Count; ++i)
      {
        var mat = this._cachedPlayerMaterials[i];
        if (mat == null)
        {
          continue;
        }

        if (mat.shader != this._characterShader)
        {
          continue;
        }

        // Enables the overlay, sets its texture and colour, and starts the fade multiplier in the
        // y component at 1.
        mat.EnableKeyword("USE_TILED_OVERLAY");
        mat.SetTexture(this._hashTiledOverlayTex, tex);
        mat.SetVector(this._hashTiledOverlayColor, color);

        Vector4 vec = mat.GetVector(this._hashTiledOverlayParams);
        vec.y = 1f;

        mat.SetVector(this._hashTiledOverlayParams, vec);
      }
    }
    #endregion

    #region Material Fading

    /// <summary>
    /// Renderers currently faded out; a non-empty list means a fade is active.
    /// </summary>
    private readonly List<Renderer> _fadedRenderers = new List<Renderer>();

    /// <summary>
    /// Only the first request takes effect, with its source, and later requests return here until
    /// ReleaseFadeOut empties the list; renderers that are disabled or null are left out.
    /// </summary>
    public void RequestFadeOut(UnityEngine.Object source)
    {
      if (this._fadedRenderers.Count > 0)
        return;

      this.GetComponentsInChildren(false, this._fadedRenderers);
      this._fadedRenderers.RemoveAll(r => r == null || !r.enabled);
      MaterialFadeUtility.RequestFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject, source, this._fadedRenderers);
    }

    /// <summary>
    /// Releases against the recorded renderer list using the given source, then clears the list so
    /// a new fade can be requested.
    /// </summary>
    public void ReleaseFadeOut(UnityEngine.Object source)
    {
      if (this._fadedRenderers.Count<=0)
        return;

      MaterialFadeUtility.ReleaseFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject, source, this._fadedRenderers);
      this._fadedRenderers.Clear();
    }

    #endregion
  }
}
