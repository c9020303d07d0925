/*
 * Runs the player's burrowing state: it enters the ground when raycasts ahead of and below the
 * player hit a burrowable surface, steers the player underground on each motor step, and leaves
 * the ground with an exit jump, a bump or an interaction sweep. Control arrives through
 * BurrowStateEvent handlers registered in Start, through EvaluateInput, and through Update, which
 * counts burrow time and calls Burrow to re-check the ground on each frame. BeginBurrow and
 * EndBurrow share state that must stay paired: _isBurrowing, the _didBurrowEnd one-shot guard, the
 * list of hidden renderers, global layer-collision settings and the timestamps used as cooldowns.
 * ApplyMotor, an override of PlayerMotor, computes the burrow velocity. The speed override fields
 * are static, so every instance reads the same boost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Playful.Events;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Burrow;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.Utility;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Audio;
using Playful.Unity.Config;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{
    using Physics = UnityEngine.Physics;
    /// <summary>
    /// Controller, Events, CurrentRotation, DamageFeedback and AnimSpeedOverride are not declared
    /// here and come from PlayerMotor, as do the enable and disable hooks overridden below.
    /// </summary>
    public class PlayerBurrowMotor: PlayerMotor
    {
        /// <summary>
        /// BeginBurrow reads this field, but EndBurrow and OnDestroy pass the literal
        /// "OnlyCollidesWithBurrow", so the two names must stay equal for the collision matrix to
        /// be restored.
        /// </summary>
        public static string BurrowCollisionLayer = "OnlyCollidesWithBurrow";
        public static string NonBurrowCollisionLayer = "Default";
        /// <summary>
        /// BurrowEntrySpeed is the starting speed after a dive (unless a speed override is active)
        /// or after a slide, and Awake also copies it into the static MaxBurrowSpeed.
        /// </summary>
        [Header("Speed & Time")]
        [SerializeField]
        public float BurrowEntrySpeed = 14f;
        /// <summary>
        /// In EndBurrow this is the forward part of the exit jump velocity, and an active speed
        /// override replaces it.
        /// </summary>
        [Tooltip("Burrow Exit Jump will match burrow speed if faster than this value")]
        public float BurrowExitSpeed = 10f;
        /// <summary>
        /// EndBurrow uses this height when it gets a negative exitJumpHeight, and scales it by the
        /// current surface's jump multiplier.
        /// </summary>
        public float BurrowExitJumpHeight = 2.2f;
        /// <summary>
        /// Radius of the overlap sphere that DispatchBurrowInteractionEvent sweeps on exit.
        /// </summary>
        public float BurrowExitInteractRadius = 3f;
        [SerializeField]
        private float _burrowSoftSpeed = 12f;
        /// <summary>
        /// Underground cruising speed on non-muddy surfaces, and the autopilot speed when a
        /// Destination event gives a negative AutoPilotSpeed.
        /// </summary>
        [SerializeField]
        private float _defaultBurrowSpeed = 5f;
        /// <summary>
        /// RaycastBurrowableGround picks this speed when the hit collider's SurfaceModifier reports
        /// SurfaceType.Muddy.
        /// </summary>
        [SerializeField]
        private float _muddyBurrowSpeed = 5f;

        /// <summary>
        /// The first curve maps input volatility to a final multiplier on target velocity, and the
        /// second maps input magnitude to a multiplier on target speed.
        /// </summary>
        [SerializeField]
        private AnimationCurveAsset _inputVolatilityIntoSpeedReduction, _inputMagnitudeIntoTargetSpeedReduction;

        /// <summary>
        /// When false, BeginBurrow returns before doing anything except sending the attempting
        /// event.
        /// </summary>
        [Header("General")]
        [SerializeField]
        private bool _burrowEnabled = true;
        /// <summary>
        /// Environment lets ToggleBurrow events start and stop burrowing, while Player lets
        /// BeginBurrow events start it, and each mode ignores the other event type.
        /// </summary>
        [SerializeField]
        private BurrowActivationMode _activationMode = BurrowActivationMode.Player;
        /// <summary>
        /// When true, Burrow ends the burrow on any frame where either the forward or the downward
        /// raycast finds no burrowable ground.
        /// </summary>
        [SerializeField]
        private bool _endBurrowOnRaycastFail = true;
        [SerializeField]
        private bool _burrowChecksGroundType = true;
        /// <summary>
        /// When true, each frame spent burrowing runs a tail swipe on enemies within the attack
        /// controller's stomp radius.
        /// </summary>
        [SerializeField]
        private bool _knockbackDuringBurrow = true;

        [Header("Dash Jump")]
        [SerializeField]
        private bool _angleDependent = true, _jumpAfterDash;
        [SerializeField]
        private float _dashJumpAngle = 45f;
        private float _diveSpeedBoostDuration = .8f;

        /// <summary>
        /// This object is shown while the player's own renderers are hidden underground and hidden
        /// again on exit.
        /// </summary>
        [Header("Burrow Character")]
        public GameObject _burrowCharacter;

        /// <summary>
        /// These flags decide whether EndBurrow runs the exit interaction sweep and whether it
        /// launches the exit jump or bounce.
        /// </summary>
        [SerializeField]
        private bool _damageAfterBurrow = true, _jumpAfterBurrow = true;
        /// <summary>
        /// With this off, CreateBurrowMound returns at once, so no mound is spawned.
        /// </summary>
        [Header("Mound After Exit")]
        [SerializeField]
        private bool _createBurrowMoundAfterExit = false;
        [SerializeField]
        private GameObject _burrowMoundPrefab;
        /// <summary>
        /// One-shot guard: EndBurrow sets it and only OnMotorEnabled clears it, so while the motor
        /// stays enabled at most one EndBurrow call gets past the guards.
        /// </summary>
        private bool _didBurrowEnd = false;

        /// <summary>
        /// Starts at 0.5 s, but any hit in RaycastBurrowableGround sets it to -1, which turns off
        /// the time limit in Update, so it only applies before the first ground hit.
        /// </summary>
        private float _maximumBurrowTime = 0.5f;
        /// <summary>
        /// Resolved in Start, and GetBurrowExitBlocker only uses it when it is at least 1, so a
        /// missing layer (-1) and layer 0 are both skipped.
        /// </summary>
        private int _burrowExitPreventLayer;

        /// <summary>
        /// The surface normal is refreshed by every raycast hit and read by HitBurrowableGround
        /// when the active surface changes.
        /// </summary>
        private Vector3 _lastBurrowInputVector = Vector3.zero, _lastBurrowSurfaceNormal = Vector3.zero;
        private Quaternion _lastBurrowRotation;

        /// <summary>
        /// Objects already sent the exit interaction event during this exit, so none gets it twice;
        /// EndBurrow clears the list after each exit.
        /// </summary>
        private List<GameObject> _targetsHitByBurrowEvent = new List<GameObject>();

        /// <summary>
        /// _entryPointCooldown spaces ToggleBurrow activations 0.5 s apart, and _burrowCooldown
        /// blocks BeginBurrow for 0.35 s after an exit.
        /// </summary>
        private float _entryPointCooldown = .5f, _burrowCooldown = .35f;

        /// <summary>
        /// BeginBurrow refuses to start within 0.5 s of the controller's last burrow bump; the exit
        /// time starts at -1 so the first burrow is not blocked.
        /// </summary>
        private float _burrowBumpCooldownBeforeBurrow = .5f, _lastTimeBurrowExit = -1f;

        private float _lastDashTime = -1f, _dashRecentCooldown = 1f;

        /// <summary>
        /// True from a successful BeginBurrow until an EndBurrow call that gets past its guards;
        /// Update, DisableMesh and the mesh routine all check it.
        /// </summary>
        private bool _isBurrowing = false;
        /// <summary>
        /// Built in Start from the Default and DefaultAndCamera layers; RaycastBurrowableGround and
        /// CreateBurrowMound use it.
        /// </summary>
        private LayerMask _burrowLayerMask;


        /// <summary>
        /// Position on the last frame spent underground; it gives the direction for non-burrowable
        /// notifications and the origin of the mound raycast.
        /// </summary>
        private Vector3 _lastFramePosition;

        /// <summary>
        /// The surface the player is burrowing in now; HitBurrowableGround only updates orientation
        /// when this changes, and a collision with it never ends the burrow.
        /// </summary>
        public GameObject ActiveBurrowSurface = null;

        /// <summary>
        /// Upward heights for a plain bump and for a backflip bump.
        /// </summary>
        private float _burrowBumpHeightStandard = 1.5f, _burrowBumpHeightBackFlip = 2.6f;

        /// <summary>
        /// Set when burrowing starts and when it ends, so DoBurrowEntryPoint cannot toggle again
        /// within _entryPointCooldown.
        /// </summary>
        private float _lastTimeEntryPointActivated = 0f;

        /// <summary>
        /// Squared threshold: 0.75 means a horizontal dive speed below about 0.87 units per second
        /// counts as too slow to set the burrow direction.
        /// </summary>
        private float _minimumHorizontalDiveVelocitySqMagToUseInput = .75f;

        /// <summary>
        /// Floor for the target velocity magnitude in ApplyBurrowMotor; Awake also publishes it as
        /// the static MinBurrowSpeed.
        /// </summary>
        private float _minimumBurrowSpeed = 3.85f;
        /// <summary>
        /// Wait before the player renderers are hidden after burrowing starts.
        /// </summary>
        private float _delayAfterBurrowBeforeDisablingMeshes = .1f;

        /// <summary>
        /// Reused buffer for OverlapSphereNonAlloc; it holds at most 10 colliders, so any further
        /// overlaps are not examined.
        /// </summary>
        private Collider[] _spherecastResults = new Collider[10];

        /// <summary>
        /// The last spawned mound; a new mound makes this one self-destruct.
        /// </summary>
        private GameObject _currentBurrowMound;
        /// <summary>
        /// Time is compared with _minimumBurrowTime before input may end the burrow, and distance
        /// is rounded into a stat event on exit; both reset in EndBurrow.
        /// </summary>
        private float _currentBurrowTime, _currentBurrowDistance;

        /// <summary>
        /// Chosen in Start as the first component whose RequiredLevelFX matches the active level,
        /// and may be null, so every use checks it.
        /// </summary>
        private Burrow.BurrowEffects _burrowEffects;
        /// <summary>
        /// Applied as the y velocity on every motor step so the player stays pressed to the ground
        /// while burrowing.
        /// </summary>
        private const float _constantDownwardSpeed = -10.0f;
        /// <summary>
        /// Position at the previous motor step, used to add up burrow distance and autopilot
        /// travel; EndBurrow sets it to zero.
        /// </summary>
        private Vector3 _previousPosition;

        /// <summary>
        /// Static, so a Speed event on any instance changes the boost for all of them.
        /// </summary>
        private static float _timeToEndSpeedOverride = 0.0f, _speedOverride = 0.0f;

        /// <summary>
        /// _isDisablingMeshes is true while the hide routine is pending, and _meshesDisabled is
        /// true once renderers are hidden; both clear on exit.
        /// </summary>
        private bool _isDisablingMeshes, _meshesDisabled;
        private List<Renderer> _burrowDisabledMeshes = new List<Renderer>();

        /// <summary>
        /// After a sharp turn straightens out, the multiplier is raised to _turnBoostMultiplier for
        /// _turnBoostDuration starting at _turnBoostTime, and otherwise it stays at 1.
        /// </summary>
        private float _turnBoostTime, _afterTurnBoostMultiplier = 1;
        [SerializeField]
        private float _turnBoostMultiplier = 1.2f;

        /// <summary>
        /// Autopilot state set from a Destination event: a unit direction, a distance, the distance
        /// covered so far, a speed and the event itself for its exit settings.
        /// </summary>
        private Vector3 _directionToDestination;
        private float _distanceToDestination;
        private float _autopilotDistanceTraveled, _autopilotSpeed;
        private bool _autopilotMode;
        private BurrowStateEvent _autopilotEvent;

        /// <summary>
        /// Destination events that arrive within 0.3 s of the last accepted one are ignored.
        /// </summary>
        private const float _autoPilotCooldown = .3f;

        private float _lastAutoPilotTime, _autoPilotDuration;

        /// <summary>
        /// Set when a slow dive enters the ground; ApplyBurrowMotor points the rotation along the
        /// stored velocity on its first step and then clears the flag.
        /// </summary>
        private bool _forceInitialVelocity;
        private Vector3 _forcedInitialVelocity;

        /// <summary>
        /// On each step the velocity moves toward its target by 1 - exp(-6 * 0.03333) = 1 -
        /// exp(-0.2), about 0.18 of the remaining gap.
        /// </summary>
        private const float _groundSharpness = 6.0f;

        /// <summary>
        /// For 0.4 s after entry the velocity is pinned to the entry speed along forward and the
        /// animation runs at 1.2 speed; after that, speed settles to the surface speed.
        /// </summary>
        private const float _timeAfterEntryToBeginDeceleration = .4f;
        private float _burrowBeganTime, _burrowSpeedForCurrentSurface;
        private float _targetBurrowSpeed;

        /// <summary>
        /// How long the turn boost lasts before it can be cleared.
        /// </summary>
        private float _turnBoostDuration = .13f;

        /// <summary>
        /// A dot product below 0.6 between horizontal velocity and input (more than about 53
        /// degrees apart) marks a sharp turn.
        /// </summary>
        private bool _sharpTurning = false;
        private const float _wideTurnVelocityInputOverlapDot = .6f;

        /// <summary>
        /// Input cannot end a burrow shorter than 0.35 s, and exit collision ignoring with NPCs
        /// lasts this long.
        /// </summary>
        private const float _minimumBurrowTime = .35f;
        /// <summary>
        /// Radius of the overlap sphere, half a unit above the feet, that looks for exit blockers.
        /// </summary>
        private const float _burrowExitPreventionCheckRadius = .5f;

        /// <summary>
        /// Hits from BeginBurrow's two raycasts; because of short-circuiting, the below hit is only
        /// refreshed when the forward ray succeeds.
        /// </summary>
        private RaycastHit _infoBelow = default(RaycastHit);
        private RaycastHit _infoForward = default(RaycastHit);

        [SerializeField]
        private CameraHint _burrowCameraHint;
        /// <summary>
        /// Set in Awake from the serialized speeds; with more than one instance, the last Awake
        /// wins.
        /// </summary>
        public static float MaxBurrowSpeed, MinBurrowSpeed;

        /// <summary>
        /// Returns the last requested boost even after it expires, so callers should check
        /// HasSpeedOverride first.
        /// </summary>
        public static float SpeedOverride
        {
            get { return _speedOverride; }
        }

        /// <summary>
        /// Update sets the end time to zero when the player is back on ground in the Default state,
        /// which ends the boost early.
        /// </summary>
        public static bool HasSpeedOverride
        {
            get { return Time.time < _timeToEndSpeedOverride; }
        }

        /// <summary>
        /// Publishes this instance's entry and minimum speeds to the static fields.
        /// </summary>
        private void Awake()
        {          
            MaxBurrowSpeed = BurrowEntrySpeed;
            MinBurrowSpeed = _minimumBurrowSpeed;
        }

        /// <summary>
        /// Registers the burrow event handler, resolves layers and masks, and picks the effects
        /// component that matches the active level.
        /// </summary>
        public override void Start()
        {
            base.Start();
            _burrowExitPreventLayer = LayerMask.NameToLayer("DoesNotCollideWithBurrow");
            _burrowLayerMask = (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("DefaultAndCamera"));
            Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowEvent);
            _lastFramePosition = transform.position;
            _burrowEffects = GetComponents<Burrow.BurrowEffects>().FirstOrDefault(x => x.RequiredLevelFX == GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevelFX);
        }

        /// <summary>
        /// Installs the damage callback and clears the end guard so this enable period can end a
        /// burrow once.
        /// </summary>
        public override void OnMotorEnabled()
        {
            base.OnMotorEnabled();
            DamageFeedback = OnDamageTaken;
            _didBurrowEnd = false;
        }

        /// <summary>
        /// Forces the burrow to end so hidden meshes and layer collisions are restored even when an
        /// exit blocker or autopilot would refuse.
        /// </summary>
        public override void OnMotorDisabled()
        {
            base.OnMotorDisabled();
            EndBurrow(forceEndBurrow: true);
            if (_burrowEffects != null)
            {
                _burrowEffects.OnBurrowEnd();
            }
        }

        /// <summary>
        /// Plays flash, starburst and sound at the bump point; the push-back flag is only written
        /// when no flip is requested, so a flip leaves it as it was.
        /// </summary>
        private void DoDefaultBurrowBumpFeedback(Vector3 bumpLocation, bool shouldFlip = false, bool shouldBumpBack = true)
        {
            EffectUtil.PlayEffectAt(this, BurrowBumpEffects.DefaultBurrowBumpFlashVfx, bumpLocation, false, false);
            EffectUtil.PlayEffectAt(this, BurrowBumpEffects.DefaultBurrowBumpStarBurstVfx, bumpLocation, false, false);
            EffectUtil.PlayEffectAt(this, BurrowBumpEffects.DefaultBurrowBumpSfx, bumpLocation, false, false);

            Controller.DoBurrowBumpBackFlip = shouldFlip;
            if (!Controller.DoBurrowBumpBackFlip)
            {
                Controller.DoBurrowBumpPushBack = shouldBumpBack;
            }
        }


        /// <summary>
        /// Turns off collision between the player and the target for _minimumBurrowTime, then turns
        /// it back on.
        /// </summary>
        private IEnumerator IgnoreCollisionRoutine(Transform other) {
            HelperFunctions.ToggleIgnoreCollision(Controller.transform, other, true, false);
            yield return new WaitForSeconds(_minimumBurrowTime);
            HelperFunctions.ToggleIgnoreCollision(Controller.transform, other, false, false);
        }
        
        /// <summary>
        /// Every event is accepted before it is handled, whichever type it is.
        /// </summary>
        private void OnBurrowEvent(BurrowStateEvent e)
        {        
            e.Accept();
            switch (e.StateEventType)
            {
                // Three-way collision handling: burrowable ground becomes the active surface, an
                // upward-facing unburrowable top ends the burrow, and anything else may cause a
                // bump.
                case BurrowStateEvent.BurrowStateEventType.Collision:
                    bool targetIsNpc = e.SourceObject.GetComponent<NPCElement>();
                    var bumpEffects = HelperFunctions.FindComponentUpwards<BurrowBumpEffects>(e.SourceObject);
                    var surfaceModifier = e.SourceObject.GetComponent<SurfaceModifier>();
                    // A surface is unburrowable when it has no SurfaceModifier, the modifier says
                    // it is not burrowable, or an ancestor carries BurrowBumpEffects.
                    var isNotBurrowableSurface = surfaceModifier == null || !surfaceModifier.IsBurrowable() || bumpEffects != null;
                    
                    // A normal y of at least 0.25 (within about 75 degrees of straight up) counts
                    // as floor to burrow through.
                    if (!isNotBurrowableSurface && e.Normal.y >= .25f)
                    {
                        HitBurrowableGround(e.SourceObject, e.Point, e.Normal, surfaceModifier);
                    }                    
                    else if (e.SourceObject != ActiveBurrowSurface && isNotBurrowableSurface && e.Normal.y > Controller.BurrowBumpNormalYThreshold)
                    {
                        // Hitting the top of an unburrowable object other than the active surface,
                        // with the normal steeper than the controller's threshold, ends the burrow
                        // with the default exit jump.
                        EndBurrow();
                    }                                        
                    else if (e.SourceObject.layer != LayerMask.NameToLayer("DoesNotCollideWithBurrow")
                        && e.SourceObject.layer != LayerMask.NameToLayer("Player") 
                        && HelperFunctions.FindComponentUpwards<IgnoreBurrowBump>(e.SourceObject) == null
                        && e.SourceObject.GetComponentInChildren<IgnoreBurrowBump>() == null) 
                                                                {                        
                        // Walls and obstacles off the excluded layers and without IgnoreBurrowBump
                        // land here; if the exit is blocked, the player stays underground and no
                        // bump happens.
                        if (IsBurrowExitPrevented()) break;

                        // A fresh event goes to the struck object's local events, if they differ
                        // from the player's own, so the target can accept it and ask for an exit.
                        BurrowStateEvent burrowEvent = new BurrowStateEvent(this, e.Point, e.Normal);
                        LocalEvents ev = e.SourceComponent.FindLocalEvents();
                        if (ev != null && ev != this.FindLocalEvents())
                        {
                            ev.SendEvent(burrowEvent);
                        }

                        var bumpHeight = _burrowBumpHeightStandard;
                        // A bump only happens when the target accepted the event and set
                        // ShouldExitBurrow.
                        if (burrowEvent.IsAccepted && burrowEvent.ShouldExitBurrow)
                        {
                            if (bumpEffects != null)
                            {
                                // Targets that ask for a jump end the burrow normally and skip the
                                // bump.
                                if (bumpEffects.JumpInsteadOfBump)
                                {
                                    EndBurrow();
                                    break;
                                }

                                // Objects with custom bump effects never use the inverted NPC bump
                                // direction.
                                targetIsNpc = false;
                                if (bumpEffects.OverrideBurrowBumpHeight)
                                {
                                    bumpHeight = bumpEffects.BurrowBumpHeightOverride;
                                }
                                else if (bumpEffects.DoPositiveAnimationFeedback)
                                {
                                    bumpHeight = _burrowBumpHeightBackFlip;
                                }
                            }
                            else
                            {
                                // Targets without custom effects get the default flash and sound
                                // with a backflip and the taller backflip height.
                                DoDefaultBurrowBumpFeedback(e.Point, shouldFlip: true);
                                bumpHeight = _burrowBumpHeightBackFlip;
                            }

                            BurrowBump(e.Normal, bumpHeight, targetIsNpc);                            
                        }
                        else if(targetIsNpc)
                        {
                            // An NPC that did not ask for an exit gets the bump feedback without
                            // push-back, and the burrow continues.
                            DoDefaultBurrowBumpFeedback(e.Point, shouldBumpBack: false);
                        }
                    }
                    break;
                case BurrowStateEvent.BurrowStateEventType.ToggleBurrow:
                    if (_activationMode == BurrowActivationMode.Environment)
                    {
                        DoBurrowEntryPoint(e.SourceObject, e.Point, e.Normal, e.IsBurrowMound);
                    }
                    break;
                case BurrowStateEvent.BurrowStateEventType.BeginBurrow:
                    if (_activationMode == BurrowActivationMode.Player)
                    {
                        BeginBurrow(false);
                    }
                    break;
                case BurrowStateEvent.BurrowStateEventType.EndBurrow:
                    EndBurrow();
                    break;
                case BurrowStateEvent.BurrowStateEventType.Speed:
                    // Both values are static; the boost lasts BurrowSpeedOverrideDuration seconds
                    // from now.
                    _speedOverride = e.BurrowSpeedOverride;
                    _timeToEndSpeedOverride = Time.time + e.BurrowSpeedOverrideDuration;
                    if (_burrowEffects != null)
                    {
                        _burrowEffects.OnBoostBegin();
                    }
                    break;
                case BurrowStateEvent.BurrowStateEventType.Destination:
                    // Destination events inside the cooldown are dropped completely, so an ongoing
                    // autopilot is not replaced.
                    if (Time.time - _lastAutoPilotTime < _autoPilotCooldown)
                    {
                        break;
                    }

                    _autopilotEvent = e;
                    _autopilotMode = e.AutoPilot;

                    // A negative speed in the event means the default burrow speed is used.
                    _autopilotSpeed = e.AutoPilotSpeed < 0.0f ? _defaultBurrowSpeed : e.AutoPilotSpeed;
                    _lastAutoPilotTime = Time.time;
                    _autoPilotDuration = e.AutoPilotDuration;

                    // Stores a unit direction and the straight-line distance; ApplyBurrowMotor
                    // compares the distance travelled with this distance to finish.
                    _directionToDestination = e.Destination.position - transform.position;
                    _distanceToDestination = Vector3.Magnitude(_directionToDestination);
                    _directionToDestination /= _distanceToDestination;

                    break;
            }
        }

        /// <summary>
        /// Toggles burrowing after the entry cooldown: it starts a burrow when the player is not
        /// burrowing and ends one when the player is.
        /// </summary>
        private void DoBurrowEntryPoint(GameObject burrowSurface, Vector3 point, Vector3 normal, bool isBurrowMound) {
            if (Time.time > _lastTimeEntryPointActivated + _entryPointCooldown) {
                if (Controller.ControllerState != PlayerControllerState.Burrowing) {

                    // Mound entries switch state first and face the player along the mound's
                    // forward direction before BeginBurrow runs its checks.
                    if (isBurrowMound) {
                        Controller.SetDesiredControllerState(PlayerControllerState.Burrowing);

                        Controller.VisualController.SetLookForward(burrowSurface.transform.forward);
                        _lastBurrowInputVector = burrowSurface.transform.forward;
                        CurrentRotation = Quaternion.LookRotation(burrowSurface.transform.forward, Vector3.up);
                    }

                    BeginBurrow(true);
                }
                else if (Controller.ControllerState == PlayerControllerState.Burrowing) {
                    // Passes isBurrowMound true, so no new mound is spawned; because the end is
                    // not forced, an exit blocker or autopilot can still refuse it.
                    EndBurrow(default(Vector3), -1f, true, false, false, false);
                }
            }
        }

        private void DashJump()
        {
            Controller.BurrowDiveBounce(Vector3.up, true);
        }

        /// <summary>
        /// The ray starts one unit above the player (and one unit ahead when infront is set) and is
        /// cast along -Vector3.up for maxDistance + 1, so with maxDistance 2 it reaches 2 units
        /// below the start height. Any hit, burrowable or not, also sets the surface speed, turns
        /// off the time limit and records the normal.
        /// </summary>
        private bool RaycastBurrowableGround(out RaycastHit info, float maxDistance = 1.5f, bool infront = true)
        {
            var down = Vector3.up;
            Vector3 point = gameObject.transform.position;
            if (infront)
            {
                point += 1.0f * gameObject.transform.forward;
            }
            point += down;
            maxDistance += 1.0f;
            var isBurrowable = false;

            LayerMask mask = _burrowLayerMask;
            // Before burrowing, objects on DoesNotCollideWithBurrow also stop the ray, so entry
            // checks see them.
            if (!Controller.IsBurrowing)
            {
                mask |= (1 << LayerMask.NameToLayer("DoesNotCollideWithBurrow"));    
            }

            
            if (Physics.Raycast(point, -down, out info, maxDistance, mask, QueryTriggerInteraction.Ignore))
            {
                var mod = info.collider.gameObject.GetComponent<SurfaceModifier>();
                if (mod != null && mod.GetSurfaceSettings().Type == SurfaceType.Muddy) {
                    _burrowSpeedForCurrentSurface = _muddyBurrowSpeed;
                }
                else {
                    _burrowSpeedForCurrentSurface = _defaultBurrowSpeed;
                }

                _maximumBurrowTime = -1f;

                isBurrowable = mod != null && mod.IsBurrowable();
                if (!isBurrowable) {
                    // Unburrowable hits are told, with a direction from the hit point back toward
                    // the last burrowing position.
                    info.collider.SendEvent(new BurrowStateEvent(this, info.point, (_lastFramePosition - info.point).normalized));
                }

                _lastBurrowSurfaceNormal = info.normal;
            }

            return isBurrowable;
        }

        /// <summary>
        /// Public so DelayAction can call it to give input back after a mound entry.
        /// </summary>
        public void DelayedEnableInput() {
            Controller.Input.InputEnabled = true;
        }
        
        /// <summary>
        /// The attempting event is sent before any gate so listeners can cancel; the start is
        /// refused when burrowing is off, a cooldown is running, the player is already burrowing or
        /// in a burrow jump, or is jumping other than during a burrow bump.
        /// </summary>
        private void BeginBurrow(bool isBurrowMound = true)
        {
            var ev = new PlayerControllerAttemptingBurrowEvent(PlayerController.Instance);
            Events.SendEvent(ev);
            if (!_burrowEnabled || Time.time < Controller.LastBurrowBump + _burrowBumpCooldownBeforeBurrow
                                || Time.time < _lastTimeBurrowExit + _burrowCooldown || Controller.ControllerState == PlayerControllerState.Burrowing
                                || Controller.JumpType == PlayerJumpType.BurrowJump || ev.Canceled || (Controller.IsJumping() && !Controller.IsBurrowBumping))
            {
                return;
            }

            // Ground must be burrowable both 2 units ahead and 1 unit straight below; the second
            // ray is only cast if the first passes.
            if (RaycastBurrowableGround(out _infoForward, 2.0f) && RaycastBurrowableGround(out _infoBelow, 1.0f, false))
            {
                _lastFramePosition = transform.position;
                _lastTimeEntryPointActivated = Time.time;

                var modifier = _infoBelow.collider.gameObject.GetComponentInParent<SurfaceModifier>();
                if (modifier != null)
                {
                    HitBurrowableGround(_infoBelow.collider.gameObject, _infoBelow.point, _infoBelow.normal, modifier);
                }
            }
            else
            {
                // When the checks fail, every branch asks for Sliding and the method returns
                // without starting a burrow.
                if (Controller.GroundTracker.OnAnyGround && _endBurrowOnRaycastFail && Controller.PickedUpObject == null)
                {                    
                    if (Controller.IsBurrowDiving || Controller.Velocity.y > .01f)
                    {
                        Controller.SetDesiredControllerState(PlayerControllerState.Sliding);
                    }
                    else
                    {
                        Controller.SetDesiredControllerState(PlayerControllerState.Sliding);
                    }
                }
                else
                {
                    Controller.SetDesiredControllerState(PlayerControllerState.Sliding);
                }

                return;
            }               
                        
            _forceInitialVelocity = false;
            
            Controller.SetDesiredControllerState(PlayerControllerState.Burrowing);

            //Prevent player from jumping immediately for burrow mound
            if (isBurrowMound) {
                // For mound entries, input stays off for 0.5 s and all motion is stopped so a held
                // jump cannot fire at once.
                Controller.Input.InputEnabled = false;
                HelperFunctions.DelayAction(this, DelayedEnableInput, .5f);

                Controller.SetTargetVelocity(Vector3.zero);
                Controller.SetVelocity(Vector3.zero);
            }
            // Must run before _isBurrowing is set, because DisableMesh returns early when it is
            // already true; the routine checks the flag again after its delay.
            DisableMesh();
            Controller.VisualController.AddShadowHideLock(this);

            
            // These settings change the global collision matrix for Player and PlayerPhased:
            // ignore DoesNotCollideWithBurrow and projectiles and collide with the burrow-only
            // layer. EndBurrow and OnDestroy undo them.
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("DoesNotCollideWithBurrow"), true);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer(BurrowCollisionLayer), false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Projectile"), true);
            
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerPhased"), LayerMask.NameToLayer("DoesNotCollideWithBurrow"), true);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerPhased"), LayerMask.NameToLayer(BurrowCollisionLayer), false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerPhased"), LayerMask.NameToLayer("Projectile"), true);

            Controller.VisualController.Animator.SetTrigger("BurrowBegin");
            Controller.VisualController.Animator.SetBool("Burrowing", true);
            _isBurrowing = true;
            _previousPosition = transform.position;
            // Gravity modifiers are cleared on entry and again on exit.
            Controller.ClearGravityModifier();

            // Effects receive the SurfaceModifier of the ground below, if there is one.
            if (_burrowEffects != null)
            {
                SurfaceModifier surfaceModifier = null;
                if (_infoBelow.collider != null && _infoBelow.collider.gameObject != null)
                {
                    surfaceModifier = _infoBelow.collider.gameObject.GetComponentInParent<SurfaceModifier>();
                }
                
                _burrowEffects.OnBurrowBegin(Controller.IsBurrowDiving, surfaceModifier);
            }
                      
            // After a dive, speed is the override or BurrowEntrySpeed. If horizontal speed is too
            // slow, for example (0.5, 0, 0.5) with squared magnitude 0.5, the direction comes from
            // input or the dive's starting forward, and the result is saved for ApplyBurrowMotor
            // to face on its first step.
            if (Controller.LastControllerState == PlayerControllerState.Diving)
            {
                var speed = HasSpeedOverride ? _speedOverride : BurrowEntrySpeed;
                if (Controller.GetXZVelocity().sqrMagnitude < _minimumHorizontalDiveVelocitySqMagToUseInput)
                {
                    _forceInitialVelocity = true;
                    if (Controller.Input.HasNonMinimalMovementInput())
                    {
                        Controller.SetVelocity(Controller.Input.WorldSpaceInput * speed);
                        CurrentRotation = Quaternion.LookRotation(Controller.Input.WorldSpaceInput);
                    }
                    else
                    {
                        Controller.SetVelocity(Controller.DiveInitialForward * speed);
                        CurrentRotation = Quaternion.LookRotation(Controller.DiveInitialForward);
                    }
                    
                    _forcedInitialVelocity = Controller.LocalVelocity;                    
                }
                else
                {
                    Controller.SetVelocity(Controller.GetXZVelocity().normalized * speed);
                    CurrentRotation = Quaternion.LookRotation(Controller.GetXZVelocity());
                }

                _targetBurrowSpeed = speed;
            }
            else if (Controller.LastControllerState == PlayerControllerState.Sliding)
            {
                // After a slide, the burrow starts along the current input at the full entry
                // speed.
                var targetSpeed = BurrowEntrySpeed;
                Controller.SetVelocity(Controller.Input.WorldSpaceInput * targetSpeed);
                CurrentRotation = Quaternion.LookRotation(Controller.Input.WorldSpaceInput);
                _targetBurrowSpeed = targetSpeed;
            }
            else
            {
                // Any other prior state starts at the speed picked for the surface by the last
                // raycast.
                _targetBurrowSpeed = _burrowSpeedForCurrentSurface;
            }

            // Starts the 0.4 s entry phase used by ApplyBurrowMotor and UseAnimSpeedOverride.
            _burrowBeganTime = Time.time;

            // The camera hint stays in effect while IsBurrowingOrInAir returns true.
            CameraManager.Instance.FreeLookCameraModifier.transform.SendEvent(new CameraHintEvent(this, _burrowCameraHint, IsBurrowingOrInAir));
            Controller.Events.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyBegan));
        }

        /// <summary>
        /// Layer collision settings are global and outlive this component, so they are reset to
        /// their non-burrow values here as in EndBurrow.
        /// </summary>
        private void OnDestroy()
        {
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("DoesNotCollideWithBurrow"), false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("OnlyCollidesWithBurrow"), true);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Projectile"), false);

            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerPhased"), LayerMask.NameToLayer("DoesNotCollideWithBurrow"), false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerPhased"), LayerMask.NameToLayer("OnlyCollidesWithBurrow"), true);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerPhased"), LayerMask.NameToLayer("Projectile"), false);
        }

        private bool IsBurrowingOrInAir()
        {
            return _isBurrowing || !Controller.GroundTracker.OnAnyGround;
        }

        /// <summary>
        /// Skips when a hide routine is already pending or the player is already burrowing, so the
        /// routine is never started twice.
        /// </summary>
        private void DisableMesh()
        {   if (_isBurrowing || _isDisablingMeshes) return;
            _isDisablingMeshes = true;
            StartCoroutine(DisableMeshRoutine());        
        }

        /// <summary>
        /// Also resets local rotation whenever the burrow character is shown or hidden.
        /// </summary>
        private void ToggleBurrowCharacter(bool toggle)
        {
            if (_burrowCharacter != null)
            {
                _burrowCharacter.SetActive(toggle);
                _burrowCharacter.transform.localRotation = Quaternion.identity;
            }
        }
        
        /// <summary>
        /// The draw-behind lock is taken at once and removed in EndBurrow; if the burrow ended
        /// during the delay, the routine stops without hiding anything.
        /// </summary>
        private IEnumerator DisableMeshRoutine()
        {
            Controller.VisualController.DrawBehindDisabler.AddLock(this);
            yield return new WaitForSeconds(_delayAfterBurrowBeforeDisablingMeshes);
            if (!_isBurrowing)
            {
                yield break;
            }          

            if (!_meshesDisabled)
            {
                // Only renderers that were enabled and active are recorded and hidden, so
                // EndBurrow turns back on exactly those.
                _burrowDisabledMeshes.Clear();
                var meshes = new List<Renderer>();
                meshes.AddRange(Controller.VisualController.VisualAnchor.GetComponentsInChildren<SkinnedMeshRenderer>());
                meshes.AddRange(Controller.VisualController.VisualAnchor.GetComponentsInChildren<MeshRenderer>());
                foreach (var r in meshes)
                {
                    if (r.enabled && r.gameObject.activeInHierarchy)
                    {
                        _burrowDisabledMeshes.Add(r);
                        r.enabled = false;
                    }
                }
                _meshesDisabled = true;
                _isDisablingMeshes = false;

                // The burrow character is shown once the player meshes are hidden.
                ToggleBurrowCharacter(_meshesDisabled);

            }
           
        }

        /// <summary>
        /// Each enemy-layer collider in range gets a swipe event whose direction points
        /// horizontally away from the player, with y set to 1.
        /// </summary>
        private void BurrowTailSwipe(float radius)
        {
            var findings = Physics.OverlapSphere(transform.position, radius);
            foreach (var f in findings)
            {
                if (f.gameObject.layer == LayerMask.NameToLayer("Enemy"))
                {
                    var dir = f.gameObject.transform.position - transform.position;
                    dir.y = 1f;
                    var npc = f.gameObject.GetComponent<NPCElement>();
                    npc.SendEvent(new SwipeInteractionEvent(this, f, 0, 2, dir,
                        Controller.AttackController.TailSwipeSmashSpeed, Controller.AttackController.TailSwipeNoTargetSpeed, null, null, false));
                }
            }
        }

        /// <summary>
        /// Airtime is the full up-and-down time of a normal jump, 2v/g; for example a jump speed of
        /// 10 under gravity -9.81 gives about 2.04 s. The sphere is centred one unit above the
        /// feet.
        /// </summary>
        private void DispatchBurrowInteractionEvent(float radius)
        {
            var findings = Physics.OverlapSphere(transform.position + Vector3.up, radius);
            //find jump speed
            var normalBurrowJumpHeight =
                PlayerController.Instance.NormalJumpHeight * PlayerController.Instance.GroundTracker.SurfaceInfo.JumpMultiplier;
            var jumpSpeed = PlayerController.CalculateJumpSpeed(normalBurrowJumpHeight);
            var burrowAirtime = (2 * jumpSpeed) / (-Physics.gravity.y); 
            
            var ev = new ExitBurrowInteractionEvent(this, Controller.Velocity.normalized, burrowAirtime);
            var hasHitWhiffThisFrame = false;

            foreach (var f in findings)
            {//If the burrow event is sent twice to the same object, the object might not damage itself correctly. Check to see if it's ignored
                if (_targetsHitByBurrowEvent.Contains(f.gameObject))
                {
                    continue;
                }
                //fixing a bug where the burrow event would kill all children of the player
                if (HelperFunctions.IsDeepChildOf(f.transform, transform)) continue;

                if (f.transform == transform) continue;                
                
                // Only colliders with an attached rigidbody are hit, and the event goes to the
                // rigidbody's object.
                var rb = f.attachedRigidbody;
                if (rb == null) continue;

                rb.SendEvent(ev);
                _targetsHitByBurrowEvent.Add(f.gameObject);                
                
                var npc = rb.GetComponent<NPCElement>();
                // Hostile NPCs get a short collision ignore, and the first one hit in a call
                // triggers a single time-slow.
                if (npc != null && npc.EnemyTypeValue != NPCElement.EnemyType.PassiveWildlife)
                {
                    StartCoroutine(IgnoreCollisionRoutine(rb.transform));
                    if (!hasHitWhiffThisFrame)
                    {
                        hasHitWhiffThisFrame = true;
                        TimeController.SlowTimeSwipe();
                    }
                    
                }
            }
        }

        /// <summary>
        /// Returns what blocks an exit: a collider on the prevent layer without a rigidbody, that
        /// collider's rigidbody when it is kinematic, or any PreventBurrowExit component. A
        /// non-kinematic rigidbody on that layer does not block on its own.
        /// </summary>
        public Component GetBurrowExitBlocker()
        {
            int found = Physics.OverlapSphereNonAlloc(transform.position + 0.5f*Vector3.up, _burrowExitPreventionCheckRadius, _spherecastResults);
            for (int i=0; i<found; ++i) {
                var col = _spherecastResults[i];
                if (_burrowExitPreventLayer >= 1 && col.gameObject.layer == _burrowExitPreventLayer)
                {
                    var rb = col.attachedRigidbody;
                    if (rb == null) return col;
                    if (rb.isKinematic) return rb;
                }

                var pme = col.GetComponent<PreventBurrowExit>();
                if (pme != null)
                {
                    return pme;
                }
            }
            return null;
        }

        private bool IsBurrowExitPrevented()
        {
            return GetBurrowExitBlocker() != null;
        }

        /// <summary>
        /// Runs on each frame while burrowing is under way. The downward check here reaches only
        /// 0.75 units, shorter than at entry. Because EndBurrow can refuse, the player may still be
        /// burrowing afterwards, and then the last position is recorded.
        /// </summary>
        private void Burrow()
        {
            if (_isBurrowing)
            {                
                if (_knockbackDuringBurrow)
                {
                    BurrowTailSwipe(Controller.AttackController.BurrowExitStompRadius);
                }

                if (_endBurrowOnRaycastFail) {
                    RaycastHit info;
                    if (!RaycastBurrowableGround(out info, 2.0f) || !RaycastBurrowableGround(out info, .75F, false)) {
                        EndBurrow();
                    }
                }
            }
            

            if (_isBurrowing)
            {
                _lastFramePosition = gameObject.transform.position;
            }

            if (Controller.ControllerState != PlayerControllerState.Burrowing)
            {
                EndBurrow();
            }         
        }
                
        /// <summary>
        /// The guard is consumed before the _isBurrowing check, so a call made while not burrowing
        /// still uses up this enable period's single end and only runs the end swipe.
        /// </summary>
        private void EndBurrow(Vector3 jumpDirection = default(Vector3), float exitJumpHeight = -1.0f, bool isBurrowMound = false, bool skipBurrowCheck = false, bool overrideVelocity = false, bool forceEndBurrow = false)
        {
            if (_didBurrowEnd)
            {
                return;
            }

            if (!forceEndBurrow)
            {
                if (IsBurrowExitPrevented() || _autopilotMode) return;
            }

            _didBurrowEnd = true;
            
            if (skipBurrowCheck || _isBurrowing)
            {

                if (!isBurrowMound)
                {
                    // Mounds appear 0.1 s after exit, except for mound-triggered exits.
                    HelperFunctions.DelayAction(this, delegate () { CreateBurrowMound(transform.position); }, 0.1f);
                }

                if (exitJumpHeight < 0)
                {
                    exitJumpHeight = BurrowExitJumpHeight;
                }

                // Recorded renderers are turned back on, skipping any that were destroyed
                // meanwhile.
                if (_meshesDisabled)
                {
                    foreach (var r in _burrowDisabledMeshes)
                    {
                        if (r != null)
                        {
                            r.enabled = true;
                        }
                    }
                }

                _meshesDisabled = false;
                _isDisablingMeshes = false;

                ToggleBurrowCharacter(_meshesDisabled);

                ActiveBurrowSurface = null;

                Controller.VisualController.RemoveShadowHideLock(this);
                Controller.VisualController.DrawBehindDisabler.RemoveLock(this);

                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("DoesNotCollideWithBurrow"), false);
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("OnlyCollidesWithBurrow"), true);
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Projectile"), false);
                
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerPhased"), LayerMask.NameToLayer("DoesNotCollideWithBurrow"), false);
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerPhased"), LayerMask.NameToLayer("OnlyCollidesWithBurrow"), true);
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerPhased"), LayerMask.NameToLayer("Projectile"), false);

                // Only a controller still in Burrowing is sent back to Default, so a state it
                // already moved to is kept.
                if (Controller.ControllerState == PlayerControllerState.Burrowing) {
                    Controller.SetDesiredControllerState(PlayerControllerState.Default);
                }                

                // The interaction sweep runs before the jump, so its event direction comes from
                // the velocity still underground.
                if (_damageAfterBurrow)
                {
                    DispatchBurrowInteractionEvent(BurrowExitInteractRadius);
                }
                
                if (_jumpAfterBurrow) {
                    // A zero direction, the default, becomes straight up.
                    if (jumpDirection.Equals(Vector3.zero)) {
                        jumpDirection = Vector3.up;
                    }

                    var height = (exitJumpHeight) * Controller.GroundTracker.SurfaceInfo.JumpMultiplier;
                    var speed = PlayerController.CalculateJumpSpeed(height);

                    // Bumps pass overrideVelocity and get a bounce along jumpDirection; normal
                    // exits jump forward at the exit speed plus upward jump speed.
                    if (overrideVelocity)
                    {
                        Controller.SendEvent(new BounceInteractionEvent(this, jumpDirection * speed, true, PlayerJumpType.BurrowJump, false, -500.0f));
                    }
                    else
                    {
                        var baseSpeed = HasSpeedOverride ? SpeedOverride : BurrowExitSpeed;
                        var velocity = transform.forward * baseSpeed + Vector3.up * PlayerController.CalculateJumpSpeed(height);
                        Controller.JumpWithVelocity(velocity, PlayerJumpType.BurrowJump, true, true, false);
                    }
                }
                
                Controller.VisualController.Animator.SetTrigger("BurrowEnd");
                Controller.VisualController.Animator.SetBool("Burrowing", false);
                
                Controller.ClearGravityModifier();

                Controller.ResetDiveCooldown = true;

                _isBurrowing = false;
                // These timestamps start the entry-point and re-burrow cooldowns.
                _lastTimeEntryPointActivated = Time.time;
                _lastTimeBurrowExit = Time.time;

                var worldMap = TypeRegistry.Resolve<IWorldMapManager>();
                var trackerObj = TypeRegistry.Resolve<IStatTracker>();
                // Burrowed distance is rounded to whole units and posted with the current level
                // and region.
                trackerObj.ForcePostStatEvent(new DistanceBurrowedStatEvent(Mathf.RoundToInt(_currentBurrowDistance), worldMap.GetCurrentLevelId(), worldMap.GetCurrentRegionId()), string.Empty);

                _previousPosition = Vector3.zero;
                _currentBurrowTime = 0f;
                _currentBurrowDistance = 0;

                _targetsHitByBurrowEvent.Clear();

                Controller.Events.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyEnded));
            }

            // Runs whenever EndBurrow gets past its guards, even when no burrow was under way.
            Controller.AttackController.DoBurrowEndSwipe();
        }

        /// <summary>
        /// Casts one unit down from half a unit above the last burrowing position; the old mound is
        /// set to self-destruct, and the new one faces horizontally from the controller toward the
        /// hit point.
        /// </summary>
        private void CreateBurrowMound(Vector3 initialPosition)
        {
            if (!_createBurrowMoundAfterExit)
            {
                
                return;
            }
            RaycastHit hit;
            var didRaycast = Physics.Raycast(_lastFramePosition + Vector3.up * .5f, Vector3.down, out hit, 1f, _burrowLayerMask);
            if (didRaycast)
            {
                if (_currentBurrowMound != null)
                {
                    var sd = _currentBurrowMound.GetComponent<SelfDestruct>();
                    if (!sd)
                    {
                        sd = _currentBurrowMound.AddComponent<SelfDestruct>();
                    }
                    sd.enabled = true;
                    _currentBurrowMound = null;
                }

                Vector3 lookDir = Vector3.ProjectOnPlane(hit.point - Controller.transform.position, Vector3.up);
                lookDir.Normalize();
                Quaternion rotation = Quaternion.LookRotation(lookDir, Vector3.up);
                _currentBurrowMound = Instantiate(_burrowMoundPrefab, hit.point, rotation);
            }
        }

        /// <summary>
        /// Orientation is only updated when the surface changes. A normal with near-zero y (|y| at
        /// most 0.01) becomes the stored normal, and any other surface takes the last raycast
        /// normal as the input vector and resets the normal to up.
        /// </summary>
        private void HitBurrowableGround(GameObject ground, Vector3 point, Vector3 normal, SurfaceModifier surfaceModifier)
        {   
            if (ground != ActiveBurrowSurface)
            {
                if (Math.Abs(normal.y) <= 0.01f)
                {
                    _lastBurrowSurfaceNormal = normal;
                    _lastBurrowInputVector = new Vector3(0.0f, 0.0f, 0.0f);                
                    _lastBurrowRotation = Quaternion.LookRotation(Vector3.up, _lastBurrowSurfaceNormal);
                }
                else
                {
                    _lastBurrowInputVector = _lastBurrowSurfaceNormal;
                    _lastBurrowSurfaceNormal = Vector3.up;                    
                }
                
                ActiveBurrowSurface = ground;
                Controller.GroundTracker.ActiveBurrowSurfaceModifier = ActiveBurrowSurface.GetComponentInParent<SurfaceModifier>();
            }
        }

        /// <summary>
        /// Installed as DamageFeedback. Unless the damage brings its own bump, the player gets the
        /// default feedback and bumps at normal jump height. The player moves to the PlayerPhased
        /// layer for the invulnerable time, and the blink only runs when health is below maximum.
        /// </summary>
        private void OnDamageTaken(HealthStateChangeEvent e) {

            if (!e.DamageInteractionEvent.HasCustomBurrowBumpFeedback)
            {
                DoDefaultBurrowBumpFeedback(transform.position, false);                
                BurrowBump(e.DamageInteractionEvent.Direction, Controller.NormalJumpHeight);
            }

            TemporaryLayerToggle.ApplyToObject(gameObject, LayerMask.NameToLayer("PlayerPhased"), e.InvulnerableDuration, 1 << LayerMask.NameToLayer("Player"));
            
            var vfx = EffectUtil.PlayEffectAt(gameObject.transform, "Player/DamageTaken", transform.position + new Vector3(0f, 1f, 0f), true, true);
            vfx.AddComponent<UnscaledTimeParticleSystem>();
            PlayfulAudio.PostEventAt("Vox_Hurt", transform.position);

            if (e.NewState != Controller.Health.MaxHealth) {
                Controller.VisualController.StartDamageBlink(HelperFunctions.BlinkRate.Medium);
            }
        }

        /// <summary>
        /// Computes the burrow velocity, then aims the visual model along the resulting local
        /// velocity.
        /// </summary>
        public override bool ApplyMotor()
        {
            ApplyBurrowMotor();
            Controller.VisualController.SetLookForwardLerpTarget(Controller.LocalVelocity);
            return false;
        }

        /// <summary>
        /// Speeds the animation to 1.2 during the 0.4 s entry phase.
        /// </summary>
        public override bool UseAnimSpeedOverride() {
            if (Time.time < _burrowBeganTime + _timeAfterEntryToBeginDeceleration) {
                AnimSpeedOverride = 1.2f;
                return true;
            }
            return false;
        }

        /// <summary>
        /// During the entry phase, velocity is pinned along forward at the entry speed; afterwards
        /// the target drops to the surface speed, which the blend below reaches gradually.
        /// </summary>
        private bool ApplyBurrowMotor() {            
            if (Time.time > _burrowBeganTime + _timeAfterEntryToBeginDeceleration) {
                _targetBurrowSpeed = _burrowSpeedForCurrentSurface;
            } else {
                Controller.SetVelocity(transform.forward * _targetBurrowSpeed);
            }

            float targetSpeed = _targetBurrowSpeed;            
            Vector3 targetDirection = Controller.Input.HasNonMinimalMovementInput() ? Controller.Input.WorldSpaceInput : transform.forward;

            if (_forceInitialVelocity) {
                _forceInitialVelocity = false;
                CurrentRotation = Quaternion.LookRotation(_forcedInitialVelocity);                
            }
            Vector3 targetVelocity;
            // Without input the target is transform.forward, of length 1, which the floor below
            // raises to 3.85 in the same direction.
            if (Controller.Input.HasNonMinimalMovementInput()) {
                targetVelocity = targetDirection * targetSpeed * _inputMagnitudeIntoTargetSpeedReduction.AnimCurve.Evaluate(targetDirection.magnitude);
            }
            else {
                targetVelocity = transform.forward;
            }

            // A sharp turn is flagged when velocity and input differ by more than about 53
            // degrees. Once they line up again with steady input, a 1.2 boost starts, and it
            // clears after 0.13 s of alignment.
            bool postSharpTurning = _afterTurnBoostMultiplier > 1.1f;
            var xzVelocityInputOverlap = Vector3.Dot(Controller.GetXZVelocity().normalized, Controller.Input.WorldSpaceInput.normalized);
            if (_sharpTurning && xzVelocityInputOverlap >= _wideTurnVelocityInputOverlapDot && !postSharpTurning &&
                Controller.Input.InputVolatility < PlayerInputManager.SignificantVolatility) {
                _afterTurnBoostMultiplier = _turnBoostMultiplier;
                _turnBoostTime = Time.time;
            }

            if (xzVelocityInputOverlap < _wideTurnVelocityInputOverlapDot) {
                _sharpTurning = true;
            }
            else if (_sharpTurning && postSharpTurning && Time.time > _turnBoostTime + _turnBoostDuration) {                
                _sharpTurning = false;
                _afterTurnBoostMultiplier = 1;
            }            

            if (_burrowEffects != null) {
                _burrowEffects.UpdateTurnMudSpray(_sharpTurning);
            }

            // Lifts any slower target to the minimum speed while keeping its direction.
            if (targetVelocity.magnitude < _minimumBurrowSpeed) {
                targetVelocity = targetVelocity.normalized * _minimumBurrowSpeed;
            }

            // An active override replaces the magnitude but keeps the direction.
            if (HasSpeedOverride) {
                targetVelocity = targetVelocity.normalized * _speedOverride;
            }

            targetVelocity *= _afterTurnBoostMultiplier;
            targetVelocity *= _inputVolatilityIntoSpeedReduction.AnimCurve.Evaluate(Controller.Input.InputVolatility);
            
            // Side-scrolling levels blend linearly, and other levels use Slerp, which also turns
            // the direction smoothly.
            if (GameConfiguration.Instance.ActiveLevelSettings.InSideScrollLevel)
            {
                Controller.SetVelocity(Vector3.Lerp(Controller.LocalVelocity, targetVelocity, 1 - Mathf.Exp(-_groundSharpness * .03333f)));
            }
            else
            {
                Controller.SetVelocity(Vector3.Slerp(Controller.LocalVelocity, targetVelocity, 1 - Mathf.Exp(-_groundSharpness * .03333f)));
            }

            //Encapsulate autopilot code to reduce complexity of common cases
            if (_autopilotMode) {
                // While autopilot runs, velocity is set directly toward the destination, and it
                // ends on covering the distance or after the duration.
                targetVelocity = _directionToDestination * _autopilotSpeed;
                //The velocity would be lerping, which would slow down the player at the end. Since _autopilotDistanceTraveled should be accurate to the CharacterController's collision result velocity, we won't lerp
                Controller.SetVelocity(_directionToDestination * _autopilotSpeed);
                _autopilotDistanceTraveled += (transform.position - _previousPosition).magnitude;
                if (_autopilotDistanceTraveled > _distanceToDestination || Time.time - _lastAutoPilotTime > _autoPilotDuration) {
                    EndAutopilot();
                }
            }

            // Burrow distance adds up the actual movement between motor steps.
            _currentBurrowDistance += Vector3.Distance(transform.position, _previousPosition);
            _previousPosition = transform.position;

            // Both the target and the current velocity get the constant downward y, and the shared
            // Velocity y is synced to match.
            targetVelocity.y = _constantDownwardSpeed;
            Controller.SetTargetVelocity(targetVelocity);
            Vector3 vel = Controller.LocalVelocity;
            vel.y = _constantDownwardSpeed;
            Controller.SetVelocity(vel);
            Controller.Velocity.y = Controller.LocalVelocity.y;                        
            return true;
        }

        /// <summary>
        /// Autopilot mode is cleared before EndBurrow runs, because EndBurrow refuses to end while
        /// autopilot is on; input is given back as well.
        /// </summary>
        private void EndAutopilot() {
            _autopilotMode = false;
            _autopilotDistanceTraveled = 0;
            Controller.Input.InputEnabled = true;            
            if (_autopilotEvent == null || _autopilotEvent.EndBurrowOnCompletion) {
                EndBurrow();
            }
            if (!string.IsNullOrEmpty(_autopilotEvent.ExitTrigger)) {
                SharedTrigger.Send(_autopilotEvent.SourceComponent, _autopilotEvent.ExitTrigger, gameObject, ClockworkTriggerType.Manual);
            }
        }

        public override void EvaluateInput()
        {
            // Reads as (button released and no autoburrow) or jump pressed; the end request is
            // only sent after the minimum burrow time.
            if(!Controller.Input.BurrowPressed && !Controller.ShouldAutoburrow() || Controller.Input.JumpDown)
            {
                if (_currentBurrowTime > _minimumBurrowTime)
                {
                    Controller.Collider.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.EndBurrow));
                }
            }
        }
        
        /// <summary>
        /// The given normal is replaced by Vector3.up, so the direction comes only from velocity:
        /// moving along +x gives about (-0.71, 0.71, 0), and an NPC hit flips it to about (0.71,
        /// -0.71, 0).
        /// </summary>
        private void BurrowBump(Vector3 normal, float height, bool hitNpc = false)
        {
            normal = Vector3.up;
            var jumpDirection = (normal.normalized - PlayerController.Instance.Velocity.normalized).normalized;
            if (hitNpc)
            { //Rounds out the movement if player collided with an NPC
                jumpDirection *= -1f;
            }

            Controller.BeginBurrowBump(hitNpc);
            // overrideVelocity makes EndBurrow launch a bounce instead of a forward exit jump.
            EndBurrow(jumpDirection, height, overrideVelocity:true);
        }

        public void Update()
        {
            
            if (_isBurrowing)
            {
                _currentBurrowTime += Time.deltaTime;
                // The time limit only applies while _maximumBurrowTime is positive, that is,
                // before any raycast has hit ground.
                if (_maximumBurrowTime > 0 && _currentBurrowTime > _maximumBurrowTime)
                {
                    EndBurrow();
                }
                else
                {                    
                    this.Burrow();
                }
            }
            else if(Controller.GroundTracker.HasAnyContacts && Controller.ControllerState == PlayerControllerState.Default) {
                // Being on ground in the Default state cancels a leftover speed boost.
                _timeToEndSpeedOverride = 0;
            }

            if (_isBurrowing)
            {                
                // Leaving the Burrowing state or locking movement ends the burrow with
                // skipBurrowCheck.
                if (Controller.ControllerState != PlayerControllerState.Burrowing || Controller.MoveState == PlayerMoveState.Locked) {
                    EndBurrow(skipBurrowCheck: true);
                }
            }

            // Stamps the controller's last burrow-dive time on each frame the controller reports a
            // burrow dive.
            if (Controller.IsBurrowDiving)
            {
               Controller.LastBurrowDive = Time.time;
            }
        }              

        private IEnumerator DisableAutoPilotAfterTime(float waitTime) {
            yield return new WaitForSeconds(waitTime);
            _autopilotMode = false;
        }

        public enum BurrowActivationMode {
            Environment,
            Player
        }

        /// <summary>
        /// Always reports no gravity override, since vertical speed is fixed by ApplyBurrowMotor.
        /// </summary>
        public override bool UseGravityOverride()
        {
            return false;
        }
    }
}
