/*
 * Drives one enemy or creature: it turns incoming player interactions (bonk, bounce, throw, swipe,
 * burrow exit, damage) into damage, stun and knockback events sent on its own Events channel. It
 * also runs a small state machine whose setter calls OnStateChange for every side effect of
 * entering Stunned, Dying or Dead. Each FixedUpdate first decays any timed knockback and then runs
 * DoUpdate, which counts down waits and stuns and hands control to the active or passive
 * controller. Start caches the Rigidbody and sibling components and registers the event handlers,
 * so physics and interaction calls made before Start find those references null. Death grants
 * score, spawns pickups, a ball projectile and debris, fires telemetry and destroys the
 * GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Playful.Events;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Burrow;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Npc;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Telemetry;
using Playful.SuperLucky.Triggerable;
using Playful.Unity;
using Playful.Unity.Events;
using Playful.Unity.Physics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Ballistics = Playful.Unity.Physics.Ballistics;
using EnemyKilledEvent = Playful.SuperLucky.Telemetry.TelemetryClientWrapper.EnemyKilledEvent;

/// <summary>
/// Acts as both a targetable and a shimmer-granting object: Source always reports this GameObject
/// and ignores writes, and ShimmerSpawnCount is 1 only when CreatesCoinOnDeath is set.
/// </summary>
[RequireComponent(typeof(LocalEvents))]
public class NPCElement : Element, ITargetable, IGrantShimmers
{
    /// <summary>
    /// Unity stores this enum in assets by integer value, so inserting or reordering members
    /// changes what existing prefabs hold. Die also sends the member name to telemetry through
    /// ToString. PassiveWildlife skips swipes and the BounceInteractionReceiver, and Wriggle gets a
    /// temporary layer change in Start.
    /// </summary>
    public enum EnemyType
    {
        Unknown,
        BadPole,
        BatSwooper,
        BigChasingSteggie,
        BigEmber,
        BigSteggie,
        BomBat,
        BoxMonster,
        BuzzKill,
        ChasingSteggie,
        Crumble,
        Ember,
        EmberGrand,
        EmberTiny,
        FlipFlap,
        Flutter,
        GolemBaby,
        KingCrumble,
        PumpkinHead,
        PumpkinHeadHead,
        Steggie,
        Underfoot,
        WildWeed,
        Wriggle,
        Garlic,
        Cucumber,
        Mimic,
        FeralGhost,
        BurrowBot,
        PassiveWildlife
    }

    // ---------- Static Values ----------

    public const float MinKnockbackSpeed = 10f;
    public const float MaxKnockbackSpeed = 100f;

    /// <summary>
    /// Also reused as the death pieces' spawn height offset, as the extra delay before a return
    /// tween is disabled, and as the minimum contact-normal y that ends a knockback in
    /// OnCollisionStay, so changing it affects all of these.
    /// </summary>
    public const float PickupSpawnDelayAfterDeath = 0.25f;
    /// <summary>
    /// Spawn radius given to EffectUtil.ExplodePrefabFromArea for the coin dropped when
    /// CreatesCoinOnDeath is set.
    /// </summary>
    public const float CollectableSpawnRadius = 4f;

    /// <summary>
    /// Only StrongReactionBounceHeight is read in this class; OnBonkInteraction passes it as both
    /// height arguments of the bounce sent back to the source.
    /// </summary>
    public const float ReactionBounceHeight = 3f;
    public const float StrongReactionBounceHeight = 3f;

    /// <summary>
    /// Both are base values for Score.GetComboValue: KillScore is scaled by Combo on death, and
    /// JuggleScore by the stun count in StunFor.
    /// </summary>
    public const int KillScore = 100;
    public const int JuggleScore = 20;

    /// <summary>
    /// The duration is also the DieSoon delay for DeathOnStunned swipes and the remaining-stun
    /// threshold for the straightening animation. The radius doubles as the coin spawn radius
    /// argument and as the 0.1 s wait after a knockback before a stunned NPC's horizontal velocity
    /// is locked.
    /// </summary>
    public const float StunShakeTweenDuration = 0.5f;
    public const float StunShakeTweenRadius = 0.1f;

    /// <summary>
    /// Height of the hop performed when a knockback ends on a floor-like contact, if
    /// JumpAfterKnockback is set.
    /// </summary>
    public const float KnockbackJumpHeight = 1f;
    public const float DefaultAlertJumpHeight = 1f;

    /// <summary>
    /// Length of the player-interaction cooldown window, and also the blend time handed to
    /// LerpMotorModifier when flipping and unflipping.
    /// </summary>
    public const float ShortInteractionCooldown = 0.15f;

    /// <summary>
    /// Scene names checked in Start; a Wriggle spawned in one of them starts on the
    /// NoPlayerCollision layer.
    /// </summary>
    private static readonly string[] _scenesToDisablePlayerCollisionDuringSpawn = { "FTON_Arena" };

    // ---------- Fields ----------
    [SerializeField]
    private EnemyType _enemyType;

    /// <summary>
    /// When set, BeginDying disables every Collider on this object and its children as soon as the
    /// NPC enters Dying.
    /// </summary>
    [SerializeField]
    private bool _disableCollisionOnDeath;

    /// <summary>
    /// When set, every handled swipe also starts DieSoon, so the NPC dies StunShakeTweenDuration
    /// later whether or not damage was accepted.
    /// </summary>
    public bool DeathOnStunned;
    /// <summary>
    /// Read by ReleaseConstraints: instead of clearing all constraints it leaves rotation frozen,
    /// so a stunned NPC can be pushed but not tumble.
    /// </summary>
    public bool OnlyReleasePositionConstratins;
    /// <summary>
    /// UseGravityOnStun turns gravity on while constraints are released. ReturnToOldPosOnRecover
    /// lets ReapplyConstraints briefly enable the sibling TweenTo.
    /// </summary>
    public bool UseGravityOnStun;
    public bool ReturnToOldPosOnRecover;
    public bool GrantsJugglePoints;
    [Tooltip("If checked, NPC uses normals instead of positioning to determine if it can be squished.")]
    public bool IsLarge;
    public bool KnockbackAfterDamaging = false;
    public bool TauntAfterDamaging = false;
    /// <summary>
    /// Set from code rather than the inspector. When set, death spawns one Collectable/PhysicalCoin
    /// and ShimmerSpawnCount reports 1.
    /// </summary>
    [HideInInspector]
    public bool CreatesCoinOnDeath = false;
    public bool CaresAboutFallingAllTheTime;
    /// <summary>
    /// Set by SetKnockbackState(true) and cleared whenever KnockedBack becomes false. While it is
    /// set, OnCollisionEnter bonks whatever the NPC hits.
    /// </summary>
    [HideInInspector]
    public bool Thrown;
    /// <summary>
    /// When set, Die sends no EnemyKilledEvent telemetry.
    /// </summary>
    [HideInInspector]
    public bool MostlyHarmless;

    // ---------- Headers ----------

    //Controllers
    [Header("Controllers")] public NPCControllerElement PassiveController;
    /// <summary>
    /// DoUpdate runs ActiveController when it is assigned and falls back to PassiveController
    /// otherwise, so only one controller updates per step. IsMotorInvulnerable compares
    /// ActiveController's exact type, so a subclass of NpcBurrowChasingController does not count.
    /// </summary>
    public NPCControllerElement ActiveController;

    /// <summary>
    /// StunFor returns false without doing anything when CanBeStunned is off.
    /// </summary>
    [Header("Combat")]
    public bool CanBeStunned = true;
    /// <summary>
    /// Wait applied, beat-snapped through WaitFor, when the NPC leaves Stunned while still alive.
    /// </summary>
    public float WaitDurationAfterStun = 0.25f;
    /// <summary>
    /// When set, entering Stunned turns the NPC upside down and leaving it turns the NPC back
    /// upright.
    /// </summary>
    public bool FlipsWhenStunned = true;
    public bool SpinsWhenStunned = true;
    /// <summary>
    /// Besides releasing Rigidbody constraints on stun, this decides whether rotation is
    /// re-levelled after a stun. When it is off, DoUpdate zeroes horizontal velocity while the NPC
    /// is stunned.
    /// </summary>
    public bool ReleaseConstraintsOnStun = true;
    /// <summary>
    /// CanBeKicked, KnockedBackNearSquish and CanBeBounceTarget are configuration flags that no
    /// method in this class reads.
    /// </summary>
    public bool CanBeKicked = true;
    [Tooltip("NPC is knocked back when near another NPC that is squished (jumped on)")]
    public bool KnockedBackNearSquish = true;
    /// <summary>
    /// When set, a bonk is consumed and answered with an upward bounce event sent back to the
    /// bonking source.
    /// </summary>
    public bool BounceSourceOnBonk = true;
    /// <summary>
    /// Copied into BounceInteractionReceiver once in Start, so changing it afterwards has no effect
    /// on that receiver.
    /// </summary>
    public bool BounceOnSwipe = true;
    public bool CanBeBounceTarget = true;

    //OnDeath
    [Header("OnDeath")]
    [FormerlySerializedAs("CanBePickedUp")]
    public bool SpawnsBallProjectile;
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the older field names loading into these
    /// fields.
    /// </summary>
    [FormerlySerializedAs("PickupPrefab"), Tooltip("Prefab that persists after death that becomes an interactable projectile for the player")]
    public GameObject BallProjectilePrefab;
    /// <summary>
    /// Played only when the spawned projectile has a BallPhysics component and this string is not
    /// null or empty.
    /// </summary>
    [FormerlySerializedAs("PickupEffectOnSpawn"), Tooltip("An effect to play and attach to the pickup on spawn.  Pickup must have BallPhysics")]
    public string BallProjectileSpawnEffect;
    /// <summary>
    /// Every entry is instantiated once on death, placed 0.25 above the NPC and offset randomly by
    /// up to 1 on x and z.
    /// </summary>
    [Tooltip("Prefab pieces that spawn after death that have collision, but no other interaction")]
    public GameObject[] DeathPieces;
    /// <summary>
    /// Bound for the random horizontal velocity and for each random angular velocity component
    /// given to both the ball projectile and the death pieces.
    /// </summary>
    [Tooltip("Maximum velocity to shoot out death pieces")]
    public float DeathPieceMaxVelocity = 5f;
    /// <summary>
    /// On death its DoEffect runs after PickupSpawnDelayAfterDeath, at the position captured when
    /// Die ran and with a random yaw. A trigger death sets it to null when
    /// _dontDispenseRewardIfKilledByTrigger is on.
    /// </summary>
    [Tooltip("Pickups on death and how they're deployed")]
    public PickupSpawnData _pickupSpawnData;

    /// <summary>
    /// Only consulted inside the SharedTrigger death callback registered in Start.
    /// </summary>
    [SerializeField]
    private bool _dontDispenseRewardIfKilledByTrigger;

    //Alert
    [Header("Alert")]
    public bool WaitAfterAlert = true;
    /// <summary>
    /// Wait applied by OnTargetChange when a non-null target is acquired and WaitAfterAlert is set.
    /// </summary>
    public float WaitDurationAfterAlert = 1f;
    public bool JumpsOnAlert = true;
    public bool WaitsAfterDamaging = true;
    /// <summary>
    /// JumpAfterKnockback is read when a knockback lands. JumpsOnAlert and WaitsAfterDamaging are
    /// configuration flags that no method in this class reads.
    /// </summary>
    public bool JumpAfterKnockback = true;

    //Movement
    [Header("Movement")]
    public bool LookRotationIsHorizontal = true;
    /// <summary>
    /// While WaitRemaining is positive, DoUpdate zeroes x and z velocity so the motor stands still.
    /// WaitAsIfThrown turns this off for the duration of its wait.
    /// </summary>
    public bool LockHorizontalVelocityWhileWaiting = true;
    public bool CaresAboutFallingWithTarget = true;
    /// <summary>
    /// When false, ChaseTarget reports null even though Target is still tracked.
    /// </summary>
    public bool ChaseEnabled = true;

    /// <summary>
    /// Combined with the level's DisableScoring setting in KillScoreEnabled.
    /// </summary>
    [SerializeField]
    private bool _killScoreEnabled = true;

    /// <summary>
    /// Seconds after Start before a Wriggle on the spawn layer moves to DoesNotCollideWithBurrow.
    /// </summary>
    private const float _hackWriggleLayerResetDuration = 0.5f;

    /// <summary>
    /// Each listed Behaviour is disabled when the NPC enters Dying; null entries are skipped.
    /// </summary>
    [SerializeField]
    private List<Behaviour> _componentsToDisableOnDeathBegin;

    /// <summary>
    /// Returns ifNotNpc when the component's GameObject has no NPCElement. Otherwise it returns
    /// true for Dying, Dead or Stunned.
    /// </summary>
    public static bool CheckTargetStunnedOrDead(Component comp, bool ifNotNpc = false)
    {
        var npc = comp.GetComponent<NPCElement>();
        if (npc == null)
            return ifNotNpc;

        return !npc.IsAlive || npc.IsStunned;
    }

    // ---------- Properties ----------
    public bool IsPlayerInteractionOnCooldown
    {
        // Example: CooldownPlayerInteraction at Time.time 10 keeps this true until 10.15. Because
        // the start time is 0 before any call, it also reads true during the first 0.15 s of game
        // time.
        get { return Time.time < _lastInteractionCooldownBegin + ShortInteractionCooldown; }
    }

    public Vector3 UpVector { get; set; } = Vector3.up;

    /// <summary>
    /// Assigned in Start from a sibling CharacterHealth. Swipes report Bonk when it exists and
    /// Chain when it does not.
    /// </summary>
    public CharacterHealth Health { get; private set; }

    public bool IsCloseToEdge { get; set; }

    /// <summary>
    /// Stamped every time KnockedBack is set to true. OnCollisionStay waits 0.2 s after it, and the
    /// stunned velocity lock waits 0.1 s after it.
    /// </summary>
    public float LastKnockback { get; private set; }

    /// <summary>
    /// Timed knockback state, armed by KnockbackFromPosition or SetKnockbackState and consumed by
    /// UpdateKnockback. _knockbackEndTime of 0 means no timed knockback is pending.
    /// </summary>
    private float _knockbackDuration;
    private float _knockbackEndTime;
    private float _knockbackSpeed;
    private float _knockbackSpeedOriginal;
    /// <summary>
    /// A point one unit from the NPC toward the knockback origin; UpdateKnockback pushes the NPC
    /// directly away from it.
    /// </summary>
    private Vector3 _repelPosition;

    // IMPORTANT: never use directly, use "KnockedBack" so revert's variables are properly modified
    private bool _knockedBack;

    /// <summary>
    /// Setting true records LastKnockback. Setting false clears Thrown and restores the Rigidbody
    /// drag saved in Start, which SetKnockbackState had zeroed.
    /// </summary>
    public bool KnockedBack
    {
        get { return _knockedBack; }
        set
        {
            _knockedBack = value;
            if (_knockedBack)
                LastKnockback = Time.time;
            else
                RevertThrownState();
        }
    }

    public EnemyType EnemyTypeValue
    {
        get { return _enemyType; }
    }

    /// <summary>
    /// The state held before the last change; DoUpdate returns here when a stun runs out.
    /// </summary>
    public NPCState PreviousState
    {
        get { return _previousState; }
    }

    private GameObject _target;
    /// <summary>
    /// Recorded on each state change. DoUpdate uses it to notice that a once-set target has since
    /// been destroyed, because a destroyed Unity object compares equal to null.
    /// </summary>
    private bool _targetHasReference;
    private float _lastInteractionCooldownBegin;
    /// <summary>
    /// Rigidbody settings saved by ReleaseConstraints and restored by ReapplyConstraints.
    /// _constraintsReleased guards both, so a second release cannot overwrite the saved originals
    /// with the already-released values.
    /// </summary>
    private RigidbodyConstraints _oldConstraints;
    private bool _wasKinematic;
    private bool _constraintsReleased;
    private bool _wasUseGravity;
    /// <summary>
    /// Drag read in Start. SetKnockbackState zeroes drag and RevertThrownState puts this value
    /// back.
    /// </summary>
    private float _groundedDrag;
    /// <summary>
    /// Makes the straightening animation near the end of a stun fire once. It is cleared when a
    /// stun begins with FlipsWhenStunned set.
    /// </summary>
    private bool _hasDoneStunTween;

    private Quaternion _stunRotation;
    /// <summary>
    /// A quaternion with w equal to 0 means no flip is pending. Flip computes the rotation only
    /// then, and UnFlip clears it back to all zeros.
    /// </summary>
    private Quaternion _flippedRotation;
    private bool _isFlipped;

    //NPC states
    private NPCState _previousState;
    private NPCState _state;
    private SwipeInteractionEvent _lastSwipeEvent;
    private NPCVisualElement _visual;
    /// <summary>
    /// The position-shake tween. It is removed before a new shake, when a stun starts, and on
    /// entering Dying.
    /// </summary>
    private AbstractGoTween _activeTween;
    /// <summary>
    /// Set at the end of the first Die so the ball projectile and death pieces spawn only once.
    /// </summary>
    private bool _spawnedDeathPrefabs;

    /// <summary>
    /// True from Awake and then refreshed by the repeated DelayedWork action registered in Start.
    /// </summary>
    public bool InVisualSimulationRange { get; private set; }
    public DeathType DeathType { get; private set; }

    /// <summary>
    /// Assigning the current value does nothing, so StunFor offers forceRetriggerStateChange to
    /// rerun OnStateChange. Each real change records the previous state, snapshots whether a target
    /// was set, then runs OnStateChange.
    /// </summary>
    public NPCState State
    {
        get { return _state; }
        set
        {
            if (_state != value)
            {
                _previousState = _state;
                _state = value;
                _targetHasReference = _target != null;
                OnStateChange();
            }
        }
    }

    public float StateBeginTime { get; private set; }

    /// <summary>
    /// Cached on first read through HelperFunctions.EnsureComponent, so callers can use it before
    /// Start.
    /// </summary>
    public NPCVisualElement Visual
    {
        get
        {
            if (_visual == null)
                _visual = HelperFunctions.EnsureComponent<NPCVisualElement>(this);
            return _visual;
        }
    }

    /// <summary>
    /// Stunned counts as alive; only Dying and Dead do not.
    /// </summary>
    public bool IsAlive
    {
        get { return State != NPCState.Dead && State != NPCState.Dying; }
    }

    /// <summary>
    /// Controllers, waits and target tracking run only when this is true; DoUpdate handles Stunned
    /// in a separate branch.
    /// </summary>
    public bool ShouldSimulate
    {
        get { return IsAlive && State != NPCState.Stunned; }
    }

    public bool IsStunned
    {
        get { return State == NPCState.Stunned; }
    }

    public bool IsFlipped
    {
        get { return _isFlipped; }
    }

    public ArenaTrigger ParentArena { get; set; }

    public Vector3 Waypoint { get; set; }

    public NPCWaypointMotor ActiveMotor { get; set; }

    /// <summary>
    /// Counted down by DoUpdate only while ShouldSimulate is true, so a wait is paused during a
    /// stun.
    /// </summary>
    public float WaitRemaining { get; set; }

    /// <summary>
    /// DoUpdate counts this down only when it is finite and positive. Infinity or NaN keeps the NPC
    /// stunned until something changes State.
    /// </summary>
    public float StunRemaining { get; set; }

    /// <summary>
    /// Combo is copied from the player's combo on entering Dying while the player is in the air,
    /// and it scales the kill score. StunCombo counts stuns for juggle points and resets when a
    /// knockback lands.
    /// </summary>
    public int Combo { get; set; }
    public int StunCombo { get; set; }

    /// <summary>
    /// Frame number of the last Jump that actually changed velocity.
    /// </summary>
    public int LastJumpFrame
    {
        get; private set;
    }

    /// <summary>
    /// Reads GameConfiguration.Instance.ActiveLevelSettings, so it expects a configured level.
    /// </summary>
    public bool KillScoreEnabled
    {
        get
        {
            // kind of gross
            return _killScoreEnabled && !GameConfiguration.Instance.ActiveLevelSettings.DisableScoring;
        }
        set
        {
            _killScoreEnabled = value;
        }
    }

    public bool IsWaiting
    {
        get { return WaitRemaining > 0f; }
    }

    public GameObject ChaseTarget
    {
        get { return ChaseEnabled ? _target : null; }
    }

    /// <summary>
    /// When set, Start listens on SharedTrigger for _deathTrigger, and firing it kills the NPC with
    /// DeathType.Kicked.
    /// </summary>
    [SerializeField]
    private bool _dieOnTrigger;

    [SerializeField]
    private string _deathTrigger;

    private bool _isBurrowing;
    /// <summary>
    /// Every write, even of the same value, notifies NpcDamageBurrowInteraction when one was found
    /// in Start.
    /// </summary>
    public bool IsBurrowing
    {
        get { return _isBurrowing; }
        set {
            _isBurrowing = value;
            if (_burrowDamageInteraction != null)
            {
                _burrowDamageInteraction.NpcBurrowStateChanged();
            }
        }
    }

    /// <summary>
    /// Proxies ResponseKillsPlayerOnHitElement. Before Start, or without that component, it reads
    /// false and writes are dropped.
    /// </summary>
    public bool CanDamagePlayer
    {
        get
        {
            if (_killPlayerOnHit != null)
            {
                return _killPlayerOnHit.CanDamagePlayer;
            }

            return false;
        }

        set
        {
            if (_killPlayerOnHit != null)
            {
                _killPlayerOnHit.CanDamagePlayer = value;
            }
        }
    }

    public SwipeInteractionEvent LastSwipeEvent
    {
        // for use outside of dying class, say burrow bot
        get { return _lastSwipeEvent;  }
    }

    public int ShimmerSpawnCount
    {
        get { return CreatesCoinOnDeath ? 1 : 0; }
    }

    public int SpecialSpawnCount
    {
        get { return 0; }
    }

    /// <summary>
    /// OnTargetChange runs on a real change, or when null is assigned while a target reference was
    /// recorded at the last state change.
    /// </summary>
    public GameObject Target
    {
        get { return _target; }
        set
        {
            if (_target != value || (value == null && _targetHasReference))
            {
                _target = value;
                OnTargetChange();
            }
        }
    }

    public GameObject Source
    {
        get { return gameObject; }
        set { }
    }

    public GameObject Killer { get; private set; }

    public void SetKiller(GameObject killer)
    {
        this.Killer = killer;
    }

    /// <summary>
    /// Only replaces the field; decisions Start already made from the type, such as the bounce
    /// receiver and the Wriggle layer, are not redone.
    /// </summary>
    public void SetEnemyType(EnemyType enemyType)
    {
        _enemyType = enemyType;
    }

    #region State

    /// <summary>
    /// Null until Start. KnockbackFromPosition expects a Rigidbody, since UpdateKnockback writes
    /// its velocity without checking.
    /// </summary>
    private Rigidbody _rigidbody;

    private ResponseKillsPlayerOnHitElement _killPlayerOnHit;

    private NpcDamageBurrowInteraction _burrowDamageInteraction;

    /// <summary>
    /// The sibling TweenTo found in Start, used to return to the old position when
    /// ReturnToOldPosOnRecover is set.
    /// </summary>
    private TweenTo _reapplyConstraintsTweenTo;

    private float _spawnTime;

    private bool _needsHackWriggleLayerReset;

    #endregion

    #region Movement

    // Call this method to initiate the knockback effect
    public void KnockbackFromPlayer()
    {
        // Needs PlayerController.Instance. It uses speed 9 (0.9 × MinKnockbackSpeed) over 0.6 s.
        KnockbackFromPosition(PlayerController.Instance.transform.position, MinKnockbackSpeed * .9f, .6f);
    }

    /// <summary>
    /// Ignored while a timed knockback is still running. Example: NPC at the origin and source at
    /// (3,0,4) gives a repel point of (0.6,0,0.8), so UpdateKnockback pushes along (-0.6,0,-0.8)
    /// with a small downward y.
    /// </summary>
    public void KnockbackFromPosition(Vector3 origin, float speed, float duration)
    {
        if (_knockbackEndTime > Time.time)
            return;

        Vector3 difference = origin - transform.position;

        _repelPosition = transform.position + difference.normalized;
        _knockbackDuration = duration;
        _knockbackEndTime = Time.time + duration;
        _knockbackSpeedOriginal = speed;
        _knockbackSpeed = speed;
    }

    /// <summary>
    /// Returns Vector3.zero with no target. A player target is asked for GetBestTargetingPosition
    /// with the given deltaTime instead of its raw position.
    /// </summary>
    public Vector3 GetTargetPosition(float _deltaTime = 0f)
    {
        if (Target == null)
            return Vector3.zero;

        // fkn hack
        var pc = Target.GetComponent<PlayerController>();
        if (pc != null)
            return pc.GetBestTargetingPosition(_deltaTime);

        return Target.transform.position;
    }

    /// <summary>
    /// With LookRotationIsHorizontal the y component is dropped, so the NPC turns only about the
    /// vertical axis.
    /// </summary>
    public Quaternion GetLookRotation(Vector3 direction)
    {
        if (LookRotationIsHorizontal)
            direction.y = 0;

        return Quaternion.LookRotation(direction);
    }

    public void CooldownPlayerInteraction()
    {
        this._lastInteractionCooldownBegin = Time.time;
    }

    /// <summary>
    /// Called through the KnockedBack setter when it becomes false.
    /// </summary>
    private void RevertThrownState()
    {
        Thrown = false;

        if (_rigidbody != null)
            _rigidbody.drag = _groundedDrag;

    }

    /// <summary>
    /// Does nothing without a non-kinematic Rigidbody. Drag is zeroed so the flight is not slowed.
    /// A positive duration lets UpdateKnockback end it at that time; otherwise the end time is
    /// cleared and only a floor contact in OnCollisionStay ends it.
    /// </summary>
    public void SetKnockbackState(bool thrown = false, float duration = 0f)
    {
        if (_rigidbody == null || _rigidbody.isKinematic)
            return;
        _rigidbody.drag = 0;
        KnockedBack = true;
        if (Visual != null)
            Visual.TriggerKnockback();

        if (thrown)
            Thrown = true;

        if (duration > 0f)
        {
            _knockbackEndTime = Time.time + duration;
            _knockbackDuration = duration;
        }
        else
        {
            _knockbackEndTime = 0f;
        }
    }

    /// <summary>
    /// True only while ActiveController is exactly an NpcBurrowChasingController that reports it is
    /// burrowing; every interaction handler except burrow exit and damage bails out then.
    /// </summary>
    public bool IsMotorInvulnerable()
    {
        if (ActiveController != null && ActiveController.GetType() == typeof(NpcBurrowChasingController))
        {
            var burrowController = (NpcBurrowChasingController)ActiveController;

            return burrowController.IsBurrowing();
        }

        return false;
    }

    #endregion

    #region Interaction

    /// <summary>
    /// Damage, stun and knockback events are each sent on this NPC's Events, with combo 1 and the
    /// knockback pointing away from the bonker. The bonk counts as accepted if any of the three was
    /// accepted.
    /// </summary>
    private void OnBonkInteraction(BonkInteractionEvent e)
    {
        if (IsMotorInvulnerable())
            return;

        if (BounceSourceOnBonk)
        {
            e.Consume();
            e.SendBack(new BounceInteractionEvent(this, transform.up, StrongReactionBounceHeight, StrongReactionBounceHeight,
                false, PlayerJumpType.PlatformBounce));
        }
        var damageEvent = new DamageInteractionEvent(e.SourceComponent, DamageType.Bonked, 1, DeathType.Damage,
            Vector3.zero);

        Events.SendEvent(damageEvent);

        var stunEvent = new StunInteractionEvent(e.SourceComponent, 1, DamageType.Bonked, DeathType.Damage,
            Vector3.zero);

        Events.SendEvent(stunEvent);

        KnockbackInteractionEvent kbEvent =
            new KnockbackInteractionEvent(e.SourceComponent, 1, (transform.position - e.SourceComponent.transform.position).normalized,
                DeathType.Damage, 0.0f);
        Events.SendEvent(kbEvent);

        if (damageEvent.IsAccepted || stunEvent.IsAccepted || kbEvent.IsAccepted)
            e.Accept();
    }

    /// <summary>
    /// Throws the NPC into the thrown knockback state first, then sends the three events with zero
    /// direction. The caller's event is accepted if any of them was.
    /// </summary>
    private void OnBounceInteraction(BounceInteractionEvent e)
    {
        if (IsMotorInvulnerable())
            return;

        SetKnockbackState(true);

        var damageEvent = new DamageInteractionEvent(e.SourceComponent, DamageType.BouncedOn, 1, DeathType.Damage,
            new Vector3());
        Events.SendEvent(damageEvent);

        var stunEvent = new StunInteractionEvent(e.SourceComponent, 1, DamageType.BouncedOn, DeathType.Damage,
            new Vector3());

        Events.SendEvent(stunEvent);

        KnockbackInteractionEvent kbEvent =
            new KnockbackInteractionEvent(e.SourceComponent, 1, new Vector3(), DeathType.Damage, 0.0f);
        Events.SendEvent(kbEvent);

        if (damageEvent.IsAccepted || stunEvent.IsAccepted || kbEvent.IsAccepted)
            e.Accept();
    }

    /// <summary>
    /// Only enters the thrown knockback state; the throw event itself is never accepted here.
    /// </summary>
    private void OnThrowInteraction(ThrowInteractionEvent e)
    {
        if (IsMotorInvulnerable())
            return;

        SetKnockbackState(true);
    }

    /// <summary>
    /// PassiveWildlife ignores swipes. Otherwise the swipe is accepted and stored for
    /// PassSwipeEventToDeathObjects, then damage, stun and knockback follow the swipe direction and
    /// combo. The NPC wobbles only when none of the three was accepted.
    /// </summary>
    private void OnSwipeInteraction(SwipeInteractionEvent e)
    {
        if (IsMotorInvulnerable() || EnemyTypeValue == EnemyType.PassiveWildlife)
            return;

        e.Accept();
        _lastSwipeEvent = e;
        var damageEvent = new DamageInteractionEvent(e.SourceComponent, DamageType.TailSwiped, e.DamageAmount,
            DeathType.Swiped, e.Direction);
        Events.SendEvent(damageEvent);

        if (DeathOnStunned)
            DieSoon(DeathType.Swiped, StunShakeTweenDuration);

        if (damageEvent.IsAccepted)
            e.AcceptDamage();

        var stunEvent = new StunInteractionEvent(e.SourceComponent, e.ComboNumber, DamageType.TailSwiped,
            DeathType.Swiped,
            e.Direction);
        Events.SendEvent(stunEvent);

        if (stunEvent.IsAccepted)
            e.AcceptDamage();

        var kbEvent = new KnockbackInteractionEvent(e.SourceComponent, e.ComboNumber, e.Direction, DeathType.Swiped,
            0.0f);
        Events.SendEvent(kbEvent);

        if (!(damageEvent.IsAccepted || stunEvent.IsAccepted || kbEvent.IsAccepted))
            Visual.TriggerWobble();

        e.SwipeResultReaction = Health ? SwipeResultReaction.Bonk : SwipeResultReaction.Chain;
    }

    /// <summary>
    /// Unlike the other handlers, the damage event names this NPC as its source and carries the
    /// burrower's direction and time in the air. Stun and knockback use combo 2.
    /// </summary>
    private void OnExitBurrowInteraction(ExitBurrowInteractionEvent e)
    {
        var damageEvent = new DamageInteractionEvent(this, DamageType.BurrowedJump, 1, DeathType.Damage,
            e.SourceDirection, e.SourceTimeInAir);
        Events.SendEvent(damageEvent);

        var stunEvent = new StunInteractionEvent(e.SourceComponent, 2, DamageType.BurrowedJump, DeathType.Damage,
            Vector3.zero);
        Events.SendEvent(stunEvent);

        var kbEvent = new KnockbackInteractionEvent(e.SourceComponent, 2, Vector3.zero, DeathType.Damage, 0.0f);
        Events.SendEvent(kbEvent);

        if (damageEvent.IsAccepted || stunEvent.IsAccepted || kbEvent.IsAccepted)
            e.Accept();
    }

    /// <summary>
    /// Without a CharacterHealth, damage events are ignored here.
    /// </summary>
    private void OnDamageInteraction(DamageInteractionEvent e)
    {
        if (Health != null)
            Health.OnDamageInteraction(e);
    }

    #endregion

    #region Actions

    /// <summary>
    /// The duration is first snapped to the nearest full music beat, and any earlier shake is
    /// removed so two tweens never move the transform at once.
    /// </summary>
    public void Shake(float duration)
    {
        duration = MusicClockSubscriber.DurationToNearestBeat(duration, BeatType.Full);

        if (_activeTween != null)
            Go.removeTween(_activeTween);
        _activeTween = Go.to(transform, duration, new GoTweenConfig().shake(Vector3.one * StunShakeTweenRadius, GoShakeType.Position));
    }

    /// <summary>
    /// Never shortens a wait, since it keeps the larger value. NPCBeginWaitingEvent is sent only on
    /// the change from not waiting to waiting; for example, with 0.3 s left a call for 1 s extends
    /// the wait to 1 s without a new event.
    /// </summary>
    public void WaitFor(float duration, bool useBeat = true)
    {
        if (useBeat)
            duration = MusicClockSubscriber.DurationToNearestBeat(duration, BeatType.Full);

        bool wasWaiting = WaitRemaining > 0f;
        WaitRemaining = Mathf.Max(WaitRemaining, duration);

        if (WaitRemaining > 0f && !wasWaiting)
        {
            Events.SendEvent(new NPCBeginWaitingEvent(this));
        }
    }

    /// <summary>
    /// The velocity lock and the visual's CanSetCurrentSpeed are toggled through
    /// HelperFunctions.ToggleValue only when currently set, so a flag that starts false is never
    /// switched on here.
    /// </summary>
    public void WaitAsIfThrown(float duration)
    {
        if (LockHorizontalVelocityWhileWaiting)
        {
            HelperFunctions.ToggleValue<bool>((state) => LockHorizontalVelocityWhileWaiting = state, false, true, duration);
        }
        WaitFor(duration, true);

        var visual = Visual;
        if (visual != null && visual.CanSetCurrentSpeed)
        {
            HelperFunctions.ToggleValue<bool>((state) => visual.CanSetCurrentSpeed = state, false, true, duration);
        }
    }

    public void CreateShimmerFlyoff()
    {
        WorldPickup.CreateShimmerFlyoff(transform.position);
    }

    /// <summary>
    /// Replaces the whole velocity, horizontal included; it does nothing for a missing or kinematic
    /// Rigidbody.
    /// </summary>
    public void Jump(Vector3 jumpVelocity)
    {
        if (_rigidbody == null || _rigidbody.isKinematic)
            return;
        LastJumpFrame = Time.frameCount;
        _rigidbody.velocity = jumpVelocity;

        if (Visual != null)
            Visual.TriggerJump();
    }

    /// <summary>
    /// Keeps horizontal velocity and sets only y to the speed Ballistics computes for reaching the
    /// height under the current gravity.
    /// </summary>
    public void Jump(float height)
    {
        if (_rigidbody == null || _rigidbody.isKinematic)
            return;
        LastJumpFrame = Time.frameCount;
        float jumpSpeed = Ballistics.CalculateVerticalSpeed(height, -Physics.gravity.y);

        Vector3 velocity = _rigidbody.velocity;
        velocity.y = jumpSpeed;
        _rigidbody.velocity = velocity;

        if (Visual != null)
            Visual.TriggerJump();
    }

    /// <summary>
    /// Saves the current constraints, kinematic flag and gravity once, then makes the body dynamic.
    /// Calling it again before ReapplyConstraints changes nothing.
    /// </summary>
    public void ReleaseConstraints()
    {
        if (_rigidbody != null && !_constraintsReleased)
        {
            _constraintsReleased = true;
            _oldConstraints = _rigidbody.constraints;
            _wasKinematic = _rigidbody.isKinematic;
            _wasUseGravity = _rigidbody.useGravity;
            _rigidbody.constraints = RigidbodyConstraints.None;

            if (OnlyReleasePositionConstratins)
            {
                _rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
            }

            _rigidbody.isKinematic = false;

            if (UseGravityOnStun && !_rigidbody.useGravity)
                _rigidbody.useGravity = true;
        }
    }

    /// <summary>
    /// Restores exactly what ReleaseConstraints saved. With ReturnToOldPosOnRecover, the TweenTo is
    /// enabled and a coroutine disables it after its tween time plus 0.25 s.
    /// </summary>
    public void ReapplyConstraints()
    {
        if (_rigidbody != null && _constraintsReleased)
        {
            _constraintsReleased = false;
            _rigidbody.isKinematic = _wasKinematic;
            _rigidbody.constraints = _oldConstraints;
            _rigidbody.useGravity = _wasUseGravity;

            if (ReturnToOldPosOnRecover && _reapplyConstraintsTweenTo != null)
            {
                _reapplyConstraintsTweenTo.enabled = true;
                StartCoroutine(DisableTweenAfterTime(_reapplyConstraintsTweenTo,
                    _reapplyConstraintsTweenTo.GetTweenTime() + PickupSpawnDelayAfterDeath));
            }
        }
    }

    IEnumerator DisableTweenAfterTime(TweenTo returnTween, float time = 1f)
    {
        yield return new WaitForSeconds(time);

        returnTween.enabled = false;
    }

    /// <summary>
    /// Rigidbodies of the ball projectile and death pieces spawned on death. Only non-kinematic
    /// bodies are added, and PassSwipeEventToDeathObjects reads this list.
    /// </summary>
    private List<UnityEngine.Object> _spawnedObjects = new List<UnityEngine.Object>();

    /// <summary>
    /// Spawns 2 units above the NPC. The first velocity assignment only supplies the upward speed
    /// for a 2-unit rise, which the second keeps while adding random x and z within
    /// ±DeathPieceMaxVelocity.
    /// </summary>
    private void SpawnBallProjectile()
    {
        if (SpawnsBallProjectile && BallProjectilePrefab != null && !_spawnedDeathPrefabs)
        {
            HelperFunctions.ToggleAllColliders(transform, false, true);

            GameObject spawnedObject = Instantiate(BallProjectilePrefab, transform.position + Vector3.up*2, transform.rotation);
            Rigidbody spawnedBody = spawnedObject.GetComponent<Rigidbody>();

            if (spawnedBody != null && !spawnedBody.isKinematic)
            {
                spawnedBody.velocity = Vector3.up * Ballistics.CalculateVerticalSpeed(2f, -Physics.gravity.y);
                spawnedBody.velocity = new Vector3(UnityEngine.Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), spawnedBody.velocity.y, UnityEngine.Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity));
                spawnedBody.angularVelocity = new Vector3(UnityEngine.Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), UnityEngine.Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), UnityEngine.Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity));

                BallPhysics ballPhysics = spawnedObject.GetComponent<BallPhysics>();

                if (ballPhysics)
                {
                    ballPhysics.ActivateBounceTracking(0);

                    if (!string.IsNullOrEmpty(BallProjectileSpawnEffect))
                    {
                        EffectUtil.PlayEffect(ballPhysics, BallProjectileSpawnEffect);
                    }
                }

                _spawnedObjects.Add(spawnedBody);
            }
        }
    }

    /// <summary>
    /// Only acts while alive. Entering Dying runs OnStateChange's dying work: audio stops, the
    /// shake is removed and listed components are disabled.
    /// </summary>
    public void BeginDying(DeathType deathType)
    {
        if (IsAlive)
        {
            DeathType = deathType;
            State = NPCState.Dying;

            if(_disableCollisionOnDeath)
            {
                Collider[] colliders = GetComponentsInChildren<Collider>();
                for (int i = 0; i < colliders.Length; ++i)
                    colliders[i].enabled = false;
            }
        }
    }

    public void Die(DamageInteractionEvent damageCause)
    {
        Die(damageCause.DeathType, damageCause.DamageType);
    }

    /// <summary>
    /// Repeated calls after Dead return at once. An NPC that is still alive passes through Dying
    /// first, so the dying work also runs on instant deaths. Setting Dead runs OnStateChange, which
    /// calls Destroy; Unity destroys the object at the end of the frame, so the spawning and
    /// telemetry below still run.
    /// </summary>
    public void Die(DeathType deathType, DamageType damageType = DamageType.Default)
    {
        if (State == NPCState.Dead)
            return;

        DeathType = deathType;

        if (IsAlive)
            State = NPCState.Dying;

        if (_pickupSpawnData != null)
        {
            Vector3 position = transform.position;
            // Position is captured now so the delayed pickup effect appears where the NPC died,
            // 0.25 s later, with a random rotation about the vertical axis.
            StaticCoroutine.Do(() =>
            {
                _pickupSpawnData.DoEffect(position, Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up));
            }, PickupSpawnDelayAfterDeath);
        }

        State = NPCState.Dead;

        SpawnBallProjectile();
        SpawnDeathPrefabs();
        PassSwipeEventToDeathObjects();
        _spawnedDeathPrefabs = true;

        // When the visual plays no death effect, an attached SelfDestruct is enabled instead.
        if (Visual.DeathEffectEnabled == false)
        {
            if (GetComponent<SelfDestruct>() != null)
                GetComponent<SelfDestruct>().enabled = true;
        }

        if (!MostlyHarmless)
        {
            EnemyKilledEvent killedEvent = new EnemyKilledEvent();
            killedEvent.SetValues(_enemyType.ToString(), damageType.ToString(), deathType.ToString(), Combo);
            TelemetryClientWrapper.FireEvent(killedEvent);
        }
    }

    /// <summary>
    /// Each piece toggles colliders through HelperFunctions.ToggleAllColliders and gets the same
    /// upward-plus-random launch as the ball projectile.
    /// </summary>
    private void SpawnDeathPrefabs()
    {
        if (_spawnedDeathPrefabs)
            return;

        for (int i = 0; i < DeathPieces.Length; ++i)
        {
            HelperFunctions.ToggleAllColliders(transform, false, true);

            Vector3 spawnPos = transform.position + Vector3.up * PickupSpawnDelayAfterDeath;
            spawnPos.x += UnityEngine.Random.Range(-1f, 1f);
            spawnPos.z += UnityEngine.Random.Range(-1f, 1f);

            GameObject spawnedObject = Instantiate(DeathPieces[i], spawnPos, transform.rotation);
            Rigidbody spawnedBody = spawnedObject.GetComponent<Rigidbody>();

            if (spawnedBody != null && !spawnedBody.isKinematic)
            {
                spawnedBody.velocity = Vector3.up * Ballistics.CalculateVerticalSpeed(2f, -Physics.gravity.y);
                spawnedBody.velocity = new Vector3(UnityEngine.Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), spawnedBody.velocity.y, UnityEngine.Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity));
                spawnedBody.angularVelocity = new Vector3(UnityEngine.Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), UnityEngine.Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), UnityEngine.Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity));

                _spawnedObjects.Add(spawnedBody);
            }
        }
    }

    /// <summary>
    /// Each spawned Rigidbody gets a fresh swipe event from the player, aimed horizontally from the
    /// player to that body, sent 0.01 s later. It needs PlayerController.Instance. An entry that is
    /// not a live Rigidbody reuses the previous event, and a destroyed entry is skipped.
    /// </summary>
    public void PassSwipeEventToDeathObjects()
    {
        SwipeInteractionEvent swipeEvent = _lastSwipeEvent;

        if(_spawnedObjects.Count > 0)
        {
            for (int i = 0; i < _spawnedObjects.Count; ++i)
            {
                UnityEngine.Object spawnedObj = _spawnedObjects[i];

                Rigidbody spawnedRb = spawnedObj as Rigidbody;
                if (spawnedRb != null)
                {
                    Vector3 dir = spawnedRb.transform.position - PlayerController.Instance.transform.position;
                    dir.y = 0f;

                    swipeEvent = new SwipeInteractionEvent(PlayerController.Instance, spawnedRb.GetComponent<Collider>(), 0, 1, dir,
                        PlayerController.Instance.AttackController.TailSwipeSmashSpeed, PlayerController.Instance.AttackController.TailSwipeNoTargetSpeed, null, null, false);
                }

                if (spawnedObj == null)
                    continue;

                swipeEvent.Ignore(spawnedObj);

                Component spawnedComponent = spawnedObj as Component;

                if (spawnedComponent != null)
                {
                    StaticCoroutine.Do(() =>
                    {
                        spawnedComponent.SendEvent(swipeEvent);
                    }, 0.01f);
                }
            }
        }
    }

    /// <summary>
    /// Only forwards when a motor exists and is enabled; the parameterless overload uses the stored
    /// Waypoint.
    /// </summary>
    public void ApplyMotor(Vector3 waypoint, float deltaTime)
    {
        if (ActiveMotor != null && ActiveMotor.enabled)
            ActiveMotor.ApplyMotor(waypoint, deltaTime);
    }

    public void ApplyMotor(float deltaTime)
    {
        ApplyMotor(Waypoint, deltaTime);
    }

    public void SetTargetSpeed(float speed)
    {
        if (ActiveMotor != null)
            ActiveMotor.TargetSpeed = speed;
    }

    public void SetAccellerationOverride(float accel)
    {
        if (ActiveMotor != null)
            ActiveMotor.SetAccellerationOverride(accel);
    }

    public void ClearAccelerationOverride()
    {
        if (ActiveMotor != null)
            ActiveMotor.ClearAccelerationOverride();
    }

    #endregion

    /// <summary>
    /// Example for juggle points: the first stun moves StunCombo from 0 to 1 and grants nothing,
    /// the second grants GetComboValue(0, 20), and the third grants GetComboValue(1, 20).
    /// StunRemaining is overwritten, not extended. TweenTo position and rotation tweens are removed
    /// so they do not fight the released physics body.
    /// </summary>
    public bool StunFor(float duration, bool forceRetriggerStateChange = false)
    {
        if (!CanBeStunned)
            return false;

        if (State == NPCState.Dying || State == NPCState.Dead)
            return false;

        if (GrantsJugglePoints && StunCombo++ >= 1)
            Score.Grant(Score.GetComboValue(StunCombo - 2, JuggleScore), transform.position);

        if (_activeTween != null)
        {
            Go.removeTween(_activeTween);
            _activeTween = null;
        }

        StunRemaining = duration;

        if (ReleaseConstraintsOnStun)
            ReleaseConstraints();

        if (State == NPCState.Stunned)
        {
            if (forceRetriggerStateChange)
                OnStateChange();
        }
        else
        {
            State = NPCState.Stunned;
        }

        TweenTo tween = GetComponentInChildren<TweenTo>();
        if (tween != null)
        {
            if (tween.GetPostionTween() != null)
                Go.removeTween(tween.GetPostionTween());

            if (tween.GetRotationTween() != null)
                Go.removeTween(tween.GetRotationTween());
        }

        return true;
    }

    private void DestroyNPC()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Stamps StateBeginTime and broadcasts NPCStateChangedEvent for every change. Dead grants
    /// score, drops the optional coin and destroys the object. Dying silences audio, captures the
    /// player's air combo and disables components. The last block handles leaving or entering
    /// Stunned.
    /// </summary>
    private void OnStateChange()
    {
        StateBeginTime = Time.time;

        Events.SendEvent(new NPCStateChangedEvent(this));

        if (State == NPCState.Dead)
        {
            if (KillScoreEnabled)
            {
                Score.Grant(Score.GetComboValue(Combo, KillScore), transform.position);
            }

            if (CreatesCoinOnDeath)
            {
                EffectUtil.ExplodePrefabFromArea("Collectable/PhysicalCoin", 1, transform.position + Vector3.up, StunShakeTweenRadius, CollectableSpawnRadius);
            }

            DestroyNPC();
        }
        else if (State == NPCState.Dying)
        {
            // Stops every sound playing on each AkGameObj under this NPC through the Wwise sound
            // engine.
            AkGameObj[] gameObjs = GetComponentsInChildren<AkGameObj>();
            for(int i = 0; i < gameObjs.Length; ++i)
            {
                AkSoundEngine.StopAll(gameObjs[i].gameObject);
            }

            if (_activeTween != null)
            {
                Go.removeTween(_activeTween);
                _activeTween = null;
            }

            // there was a bug where a burrow riff gave player another combo
            if(KillScoreEnabled && PlayerController.Instance != null && PlayerController.Instance.MoveState == PlayerMoveState.InAir)
            {
                Combo = PlayerController.Instance.Combo;
                PlayerController.Instance.ComboSingle();
            }

            if (_componentsToDisableOnDeathBegin != null)
            {
                for (int i = 0; i < _componentsToDisableOnDeathBegin.Count; i++)
                {
                    var component = _componentsToDisableOnDeathBegin[i];

                    if (component == null)
                    {
                        continue;
                    }

                    component.enabled = false;
                }
            }
        }

        // Any state other than Stunned clears StunRemaining. Coming back alive from Stunned
        // applies the post-stun wait, restores constraints and upright rotation, and re-levels the
        // facing onto the horizontal plane.
        if (State != NPCState.Stunned)
        {
            StunRemaining = 0.0f;
            if (IsAlive && PreviousState == NPCState.Stunned)
            {
                WaitFor(WaitDurationAfterStun);
                ReapplyConstraints();

                if (FlipsWhenStunned)
                    UnFlip();

                if (ReleaseConstraintsOnStun)
                    transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(transform.forward, Vector3.up), Vector3.up);
            }
        }
        else if (FlipsWhenStunned)
        {
            _hasDoneStunTween = false;
            Flip(-1.0f);
        }
    }

    public void SetStunRotation(Quaternion stunRotation)
    {
        _stunRotation = stunRotation;
    }

    /// <summary>
    /// With the default -1 the NPC stays flipped until UnFlip. The flipped rotation is the
    /// horizontal facing turned 180 degrees about the x axis and is computed only once per flip, so
    /// a repeated Flip reuses it.
    /// </summary>
    public void Flip(float duration = -1)
    {
        _isFlipped = true;
        Vector3 lookDir = transform.forward;
        lookDir.y = 0;

        if (_flippedRotation.w == 0)
            _flippedRotation = Quaternion.LookRotation(lookDir) * Quaternion.AngleAxis(-180, Vector3.right);

        LerpMotorModifier.ApplyTo(gameObject, _flippedRotation, ShortInteractionCooldown);

        if (duration > 0f)
            HelperFunctions.DelayAction(this, () => UnFlip(), duration);
    }

    /// <summary>
    /// Blends from the stored flipped rotation turned back 180 degrees, then clears it. Without a
    /// stored flip only the flag changes.
    /// </summary>
    public void UnFlip()
    {
        _isFlipped = false;
        if (_flippedRotation.w != 0)
        {
            LerpMotorModifier.ApplyTo(gameObject, _flippedRotation * Quaternion.AngleAxis(180, Vector3.right), ShortInteractionCooldown);
            _flippedRotation.Set(0f, 0f, 0f, 0f);
        }
    }

    /// <summary>
    /// Broadcasts NPCTargetChangedEvent, and acquiring a target also starts the alert wait.
    /// </summary>
    private void OnTargetChange()
    {
        Events.SendEvent(new NPCTargetChangedEvent(this));
        if (Target != null && WaitAfterAlert)
        {
            WaitFor(WaitDurationAfterAlert);
        }
    }

    #region MonoBehaviour

    private void Awake()
    {
        InVisualSimulationRange = true;
    }

    /// <summary>
    /// Drag is read before the Wriggle change below raises it, so the next RevertThrownState
    /// restores the original drag. The repeated DelayedWork action keeps InVisualSimulationRange
    /// current.
    /// </summary>
    private void Start()
    {
        _spawnTime = Time.time;
        _rigidbody = GetComponent<Rigidbody>();
        _killPlayerOnHit = GetComponent<ResponseKillsPlayerOnHitElement>();
        _burrowDamageInteraction = GetComponent<NpcDamageBurrowInteraction>();
        _reapplyConstraintsTweenTo = GetComponent<TweenTo>();

        if (_rigidbody != null)
            _groundedDrag = _rigidbody.drag;

        if (_dieOnTrigger)
        {
            SharedTrigger.Listen(this, () => {
                if (_dontDispenseRewardIfKilledByTrigger) {
                    _pickupSpawnData = null;
                }
                Die(DeathType.Kicked);
            }, _deathTrigger);
        }

        Health = GetComponent<CharacterHealth>();

        // hack
        ActiveMotor = GetComponent<NPCWaypointMotor>();

        Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);
        Events.RegisterEventHandler<BounceInteractionEvent>(OnBounceInteraction);
        Events.RegisterEventHandler<ThrowInteractionEvent>(OnThrowInteraction);
        Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
        Events.RegisterEventHandler<DamageInteractionEvent>(OnDamageInteraction);
        Events.RegisterEventHandler<ExitBurrowInteractionEvent>(OnExitBurrowInteraction);

        // if specified, add the still-can-suqash component
        if (EnemyTypeValue != EnemyType.PassiveWildlife) {
            var bounceInteractionReceiver = HelperFunctions.EnsureComponent<BounceInteractionReceiver>(this);
            bounceInteractionReceiver.BouncesOnSwipe = BounceOnSwipe;
        }

        // hack until we determine how the base issue is (probably colliders aren't set up correctly for these enemies in burrow arenas)
        if (EnemyTypeValue == EnemyType.Wriggle) {
            if (_scenesToDisablePlayerCollisionDuringSpawn.Contains(SceneManager.GetActiveScene().name)) {
                // Spawns the Wriggle on a layer without player collision, heavier and with more
                // drag. DoUpdate moves it to DoesNotCollideWithBurrow 0.5 s after Start.
                gameObject.layer = LayerMask.NameToLayer("NoPlayerCollision");
                _rigidbody.mass = 50;
                _rigidbody.drag = 5;
            
                _needsHackWriggleLayerReset = true;  
            }
        }

        DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckSimulationRange));
    }

    private void CheckSimulationRange()
    {
        InVisualSimulationRange = this.ShouldVisuallySimulate();
    }

    /// <summary>
    /// A thrown NPC first bonks what it hits. Only if that bonk is silent or accepted does it send
    /// the collision event, take 1 thrown damage unless the player is holding it, and run the
    /// contact logic. An unthrown NPC sends only the collision event.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (Thrown)
        {
            BonkInteractionEvent bonkEvent = new BonkInteractionEvent(this);

            collision.transform.SendEvent(bonkEvent);

            // Check Bonk Event
            if (bonkEvent.IsSilentOrAccepted)
            {
                CollisionInteractionEvent col = new CollisionInteractionEvent(this, collision);

                collision.transform.SendEvent(col);

                // Check if we ever received collision event, for example, in Stride if this object is falling into danger
                if (col.IsSilentOrAccepted)
                {
                    if (!PlayerController.IsHolding(transform))
                        Events.SendEvent(new DamageInteractionEvent(this, DamageType.Thrown, 1,
                            DeathType.Damage, new Vector3()));

                    OnCollisionStay(collision);
                }
            }
        }
        else
        {
            CollisionInteractionEvent col = new CollisionInteractionEvent(this, collision);

            collision.transform.SendEvent(col);

            if (col.IsSilentOrAccepted)
                OnCollisionStay(collision);
        }
    }

    /// <summary>
    /// Player contact goes to the kill-on-hit component and the burrow bump effects. The rest ends
    /// a knockback on a floor-like contact. While UpdateKnockback is driving a timed push it sets
    /// KnockedBack every step and keeps refreshing LastKnockback, so the 0.2 s gate holds landing
    /// off until the push ends.
    /// </summary>
    private void OnCollisionStay(Collision collision)
    {
        if (collision.transform.CompareTag("Player"))
        {
            if (PlayerController.Instance.IsDead)
                return;

            if (_killPlayerOnHit != null)
            {
                _killPlayerOnHit.HandlePlayerCollision(PlayerController.Instance, collision.impulse.normalized);
            }

            var burrowBumpEffects = GetComponentInChildren<BurrowBumpEffects>();
            if (burrowBumpEffects != null && PlayerController.Instance.IsBurrowing)
            {
                burrowBumpEffects.DoCustomBurrowBumpFeedback(transform.position);
            }
        }

        if (!KnockedBack)
            return;

        if (Time.time < LastKnockback + 0.2f)
            return;

        ContactPoint contact = collision.contacts[0];

        Vector3 impactDirection = contact.normal;
        // When the reported other collider belongs to this NPC, the normal is negated so it is
        // read from the NPC's side.
        if (contact.otherCollider.transform == transform || contact.otherCollider.transform.IsDeepChildOf(transform))
        {
            // special case, thrown collides with self
            // doing this rather than ignoring the collision as we still need the bonk to occur
            impactDirection = -impactDirection;
        }

        // Normals with y below 0.25 are walls, slopes steeper than about 75 degrees, or ceilings,
        // and do not end the knockback; a floor with normal y near 1 does.
        if (impactDirection.y < PickupSpawnDelayAfterDeath)
        {
            return;
        }

        KnockedBack = false;
        StunCombo = 0;

        if (LookRotationIsHorizontal && !IsFlipped)
        {
            Vector3 lookDir = transform.forward;
            lookDir.y = 0;

            transform.rotation = Quaternion.LookRotation(lookDir);
        }

        Events.SendEvent(new NPCKnockbackImpactEvent(this));

        if (JumpAfterKnockback && _rigidbody != null && !_rigidbody.isKinematic)
        {
            Jump(KnockbackJumpHeight);
            // stop spinning out when done tumbling
            _rigidbody.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Below the level's DeathY the NPC dies by falling; later frames return early from Die once it
    /// is Dead. Alive NPCs either count down a wait or run one controller. Stunned NPCs count down
    /// the stun and then return to the previous state.
    /// </summary>
    private void DoUpdate(float deltaTime)
    {
        if (GameConfiguration.Instance == null)
            return;
        if (GameConfiguration.Instance.ActiveLevelSettings == null)
            return;
        if (transform.position.y < GameConfiguration.Instance.ActiveLevelSettings.DeathY)
        {
            Die(DeathType.Fall, DamageType.Kicked);
        }

        if (_needsHackWriggleLayerReset) {
            if (Time.time - _spawnTime > _hackWriggleLayerResetDuration) {
                _needsHackWriggleLayerReset = false;
                gameObject.layer = LayerMask.NameToLayer("DoesNotCollideWithBurrow");
            }
        }

        if (ShouldSimulate)
        {
            // if our target's gone, report the change
            if (_targetHasReference && _target == null)
            {
                _targetHasReference = false;
                _target = null;
                Events.SendEvent(new NPCTargetChangedEvent(this));
            }

            if (WaitRemaining > 0f)
            {
                WaitRemaining -= deltaTime;

                if (WaitRemaining <= 0)
                    Events.SendEvent(new NPCFinishedWaitingEvent(this));
                else if (LockHorizontalVelocityWhileWaiting && _rigidbody != null && !_rigidbody.isKinematic && !KnockedBack)
                {
                    // Force the motor to stand still horizontally
                    Vector3 velocity = _rigidbody.velocity;
                    velocity.x = velocity.z = 0;
                    _rigidbody.velocity = velocity;
                }
            }
            else if (ActiveController != null)
            {
                ActiveController.DoUpdate(deltaTime);
            }
            else if (PassiveController != null)
            {
                PassiveController.DoUpdate(deltaTime);
            }
        }
        else if (State == NPCState.Stunned)
        {
            // Without released constraints, a stunned NPC is held in place horizontally once 0.1 s
            // has passed since the last knockback and no knockback is active.
            if(!KnockedBack && !ReleaseConstraintsOnStun && _rigidbody != null && !_rigidbody.isKinematic && Time.time > LastKnockback + StunShakeTweenRadius)
            {
                Vector3 velocity = _rigidbody.velocity;
                velocity.x = velocity.z = 0;
                _rigidbody.velocity = velocity;
            }

            // stun for infinity, {NaN, Positive, Negative} is reserved for NPCs that should't timeout (Crumbles while faceup, for example)
            if (!float.IsInfinity(StunRemaining) && !float.IsNaN(StunRemaining) &&  StunRemaining > 0f)
            {
                StunRemaining -= deltaTime;

                // buffer for players that hold onto an npc
                if (StunRemaining <= 0f)
                {
                    // While held or still knocked back, the stun is kept alive at 0.001 s, so
                    // recovery happens on the first step after release.
                    if (PlayerController.IsHolding(transform) || KnockedBack)
                        StunRemaining = 0.001f;
                    else
                        State = PreviousState;
                }
                // play the snap back animation
                else
                {
                    // trigger "straightening" animation towards the end of 'being stunned'
                    if (!_hasDoneStunTween && StunRemaining < StunShakeTweenDuration && !KnockedBack && !PlayerController.IsHolding(transform))
                    {
                        // The straightening animation starts once the stun has under 0.5 s left,
                        // unless the NPC is knocked back or held.
                        _hasDoneStunTween = true;
                        if (Visual != null)
                            Visual.TriggerReset();
                    }

                }
            }
        }

        if (Visual != null)
            Visual.UpdateAnimSpeed();
    }

    // unity
    private void FixedUpdate()
    {
        // Inside FixedUpdate Unity's Time.deltaTime returns the fixed step, so knockback decay and
        // countdowns advance per physics step.
        UpdateKnockback();

        DoUpdate(Time.deltaTime);
    }

    /// <summary>
    /// Speed drops linearly by the original speed divided by the duration each second. For example,
    /// 9 over 0.6 s loses 15 per second and reaches 0 at the end. After the end time, velocity is
    /// zeroed and KnockedBack cleared once.
    /// </summary>
    private void UpdateKnockback()
    {
        if (Time.time < _knockbackEndTime && _knockbackDuration > 0)
        {
            Vector3 dir = transform.position - _repelPosition;

            _knockbackSpeed -= _knockbackSpeedOriginal * (1 / _knockbackDuration) * Time.deltaTime;

            if (_knockbackSpeed > 0)
            {
                dir.Normalize();
                dir.y = -0.1f;

                _rigidbody.velocity = dir * _knockbackSpeed;

                KnockedBack = true;
                if(Visual != null)
                    Visual.TriggerKnockback();
            }
        }
        else if (_knockbackEndTime > 0)
        {
            _rigidbody.velocity = Vector3.zero;
            KnockedBack = false;
            _knockbackEndTime = 0f;
        }
    }

    /// <summary>
    /// BeginDying runs immediately and Die after the delay. If the GameObject is deactivated or
    /// destroyed first, Unity stops the coroutine and Die is never reached.
    /// </summary>
    public void DieSoon(DeathType deathType = DeathType.Damage, float time = 0.5f)
    {
        StartCoroutine(DieSoonRoutine(deathType, time));
    }

    private IEnumerator DieSoonRoutine(DeathType deathType, float time)
    {
        BeginDying(deathType);
        yield return new WaitForSeconds(time);
        Die(deathType);
    }

    #endregion
}
