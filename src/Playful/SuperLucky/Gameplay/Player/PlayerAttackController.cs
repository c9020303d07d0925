/*
 * Drives the player's attacks: ground and air tail swipes with a three-step combo, stomps that
 * hover, dive and then hit an area on landing, and kicks against NPCs. Each move is gated by
 * timestamps compared with Time.time and by the PlayerController's action and move states. Swipe
 * and stomp hits go through ApplyTailSwipeImpactOverTime, a coroutine that sweeps a capsule and
 * point triggers for one or more frames and sends swipe events to what it finds. A stomp runs in
 * order: Stomp sets the Stomping state, OnActionStateChange schedules DoStompBegin after
 * StompDelay to start the dive, and DoStompEnd plays the landing hits. The _stompEnded flag is
 * shared by these steps so the landing fires once per stomp and damage can cancel a pending dive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.Events;
using Playful.Unity.Audio;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
    /// <summary>
    /// Encapsulates the actions the player can take against objects in the world.
    /// </summary>
    public class PlayerAttackController : Element
    {
        #region Properties

        /// <summary>
        /// Hit test that other code can call for an object touched during a swipe; it returns true
        /// if the object counts as hit, either because its body was already hit or because it
        /// accepted the swipe event. It is assigned when each impact pass starts and set to null
        /// when a pass ends.
        /// </summary>
        public Func<GameObject, bool> OnCollisionWhileSwiping { get; private set; }
        /// <summary>
        /// True from the moment a stomp begins until DoStompBegin runs StompDelay seconds later;
        /// StompEndRoutine reads it so that a cancelled dive is not re-armed.
        /// </summary>
        [HideInInspector]
        public bool HoveringForStomp { get; private set; }
        /// <summary>
        /// Time.time of the last landing that ran DoStompEnd; it drives both the stomp grace window
        /// and the stomp cooldown.
        /// </summary>
        [HideInInspector]
        public float LastStomp { get; private set; }

        /// <summary>
        /// Also true for StompGrace seconds after landing: with LastStomp at 10 and StompGrace 0.1
        /// it stays true until 10.1, so swipe events and effects created just after landing are
        /// still treated as stomping.
        /// </summary>
        public bool IsStomping
        {
            get
            {
                return Controller.ActionState == PlayerActionState.Stomping || Time.time < LastStomp + StompGrace;
            }
        }

        /// <summary>
        /// Needs the player off the ground or burrowing, and more than StompCooldown seconds since
        /// the last landing.
        /// </summary>
        private bool CanStomp
        {
            get
            {
                return (!Controller.TouchingGround || Controller.ControllerState == PlayerControllerState.Burrowing)
                    && Time.time > LastStomp + StompCooldown;
            }
        }

        /// <summary>
        /// _nextTailSwipeTime is advanced only by ground swipes and CancelTailSwipe, so air swipes
        /// add no cooldown of their own.
        /// </summary>
        private bool CanTailSwipe
        {
            get
            {
                return Time.time >= _nextTailSwipeTime && Controller.TailSwipeEnabled && !Controller.IsBurrowing;
            }
        }

        private bool CanKick
        {
            get
            {
                return Time.time >= _nextKickTime && KickEnabled;
            }
        }

        #endregion

        #region Kick Things

        private const float KickYOffset = 0.1f;
        private const float KickYRange = 1f;

        [Header("Kick")]

        public bool KickEnabled = false;
        private PlayerController Controller;

        /// <summary>
        /// Earliest Time.time at which CanTailSwipe allows another swipe.
        /// </summary>
        private float _nextTailSwipeTime;
        /// <summary>
        /// Set once the current stomp's landing has run or the stomp was cancelled; while it is
        /// set, DoStompEnd does nothing and DoStompBegin skips the dive. Stomp clears it, and
        /// StompEndRoutine clears it again after the area event unless a hover is still pending.
        /// </summary>
        private bool _stompEnded;
        public float TailSwipePlayerSlowBeginRatio = 0;
        private float _nextKickTime = 0;
        private int _tailswipeLayerMask;
        private const string _swipeRumbleProfilePath = "RumbleProfiles/PlayerSwipe";
        private RumbleProfile _swipeRumbleProfile;
        public float TailSwipeTime = 0;          // Time of last Tail Swipe
        private const float AirSwipeYOffset = 0f;
        private const float AirSwipeYRangeBonus = 1f;
        private const float GroundSwipeYRangeBonus = 1f;
        private const float AirTailSwipeDuration = 0.25f;

        [Header("Tail Swipe")]
        public float AttackWalkSpeed = 2f;
        public float TailSwipeRange = 2.5f;
        public float TailSwipeStunDuration = 2f;
        public float TailSwipeSmashSpeed = 35f;
        public float TailSwipeNoTargetSpeed = 15f;
        public float TailSwipePlayerSlowDuration = 0.7f;
        public float TailSwipePlayerSlowEndRatio = 1f;
        [HideInInspector]
        public int TailSwipeCombo = -1;
        private const float _tailSwipeComboDecayDurationShort = .72f;
        private const float _tailSwipeComboDecayDurationLong = .48f;
        private const float _tailSwipeStateDurationShort = 0.25f;
        private const float _tailSwipeStateDurationLong = .33f;
        private const float _tailSwipeRumbleIntensityLarge = .22f;
        private const float _tailSwipeRumbleIntensitySmall = .12f;
        /// <summary>
        /// Deadline for chaining the next ground swipe; a swipe later than this restarts the combo
        /// at step 0.
        /// </summary>
        private float _tailSwipeComboDecayTime = 0f;
        public float TailSwipeRefreshSlow = .5f;
        public float TailSwipeRefreshFast = .28f;
   
        [Header("Stomp")]

        public float StompSpeed = 26f;
        public float StompRadius = 4f;          // Radius of swipe used to get hit stomp targets
        public float BurrowExitStompRadius = 1.5f;          // Radius of swipe used to get hit stomp targets
        public float StompAreaOfEffect = 4f;    // Distance that stomp ground effects travel
        public float StompCooldown = 0.25f;     // Delay between successive hover states
        public float StompDelay = 0.3f;
        public float StompGrace = 0.1f;
        public float StompYOffset = 0.4f;      // Stomp hits are from a sphere lifted this much above the ground
        public float StompForce = 20f;          // Impulse applied on velocity on bash stomp
        private const float StompRadiusMultiplier = 1.5f;
        private const float StompSwipeYOffset = -0.2f;

        public float KickRefresh = 0.5f;              // Cooldown between kicks

        public const string KickSound = "CharKick";
        private const float KickEffectHeightRatio = .5f;
        private const float KickEffectForwardOffset = 2f;

        #endregion

        private void Start()
        {
            Controller = GetComponentInChildren<PlayerController>();
            // Inverting the two layer bits gives a mask that matches every layer except those two;
            // it is used for the swipe capsule overlap.
            _tailswipeLayerMask = ~(1 << LayerMask.NameToLayer("OnlyCollidesWithBurrow") | 1 << LayerMask.NameToLayer("NoPhysics"));
            _swipeRumbleProfile = Resources.Load<RumbleProfile>(_swipeRumbleProfilePath);
        }

        /// <summary>
        /// If the controller still reports Stomping, DoStompEnd runs its landing, which is a no-op
        /// when _stompEnded is already set. Entering Stomping starts the hover and schedules the
        /// dive StompDelay seconds later.
        /// </summary>
        public void OnActionStateChange(PlayerActionState newState)
        {
            if (Controller.ActionState == PlayerActionState.Stomping)
            {
                DoStompEnd();
            }
            if (newState == PlayerActionState.Stomping)
            {
                HoveringForStomp = true;
                HelperFunctions.DelayAction(this, DoStompBegin, StompDelay);
            }
        }

        /// <summary>
        /// Taking damage mid-stomp cancels it without a landing. Setting _stompEnded before
        /// clearing the state makes any DoStompEnd call a no-op and stops the pending DoStompBegin
        /// from diving.
        /// </summary>
        public void OnHealthStateChange(HealthStateChangeEvent e)
        {
            if (e.IsDamaging)
            {
                if (Controller.ActionState == PlayerActionState.Stomping)
                {
                    _stompEnded = true;
                    Controller.ActionState = PlayerActionState.None;
                }
            }
        }

        /// <summary>
        /// A bounce ends a stomp with a full landing: the flag is cleared so the guard in
        /// DoStompEnd lets it run. An active tail swipe is cancelled with the slow refresh.
        /// </summary>
        public void OnBounceInteraction(BounceInteractionEvent e)
        {
            if (Controller.ActionState == PlayerActionState.Stomping)
            {
                Controller.ActionState = PlayerActionState.None;
                _stompEnded = false;
                DoStompEnd();
            }
            if (Controller.ActionState == PlayerActionState.TailSwipe)
            {
                CancelTailSwipe();
            }
        }

        /// <summary>
        /// Cancelling charges the longer TailSwipeRefreshSlow cooldown, counted from now.
        /// </summary>
        private void CancelTailSwipe()
        {
            Controller.ActionState = PlayerActionState.None;
            _nextTailSwipeTime = Time.time + TailSwipeRefreshSlow;
        }


        /// <summary>
        /// The default zero requiredDirection applies no direction filter to the swipe's hits.
        /// </summary>
        public void TailSwipe(Vector3 requiredDirection = default(Vector3))
        {
            if (CanTailSwipe)
            {
                bool inAir = Controller.MoveState == PlayerMoveState.InAir;
                // In the air the combo is pinned to 0 and the decay deadline is set to now, so a
                // ground swipe on a later frame starts over at step 0. No cooldown is set here.
                if (inAir)
                {
                    TailSwipeCombo = 0;
                    _tailSwipeComboDecayTime = Time.time;
                }
                else
                {
                    // Worked example: a fresh swipe at t=0 gets step 0, with the next swipe
                    // allowed at 0.28 and a deadline of 0.76. A swipe at 0.5 is step 1 (next 0.78,
                    // deadline 1.26). At 1.0 it is step 2 (next 1.5, deadline 1.5+0.72=2.22). At
                    // 1.6 the step wraps back to 0.
                    if (Time.time > _tailSwipeComboDecayTime)
                        TailSwipeCombo = 0;
                    else
                        TailSwipeCombo = TailSwipeCombo == 2 ? 0 : TailSwipeCombo + 1;

                    float refreshTime = TailSwipeCombo <= 1 ? TailSwipeRefreshFast : TailSwipeRefreshSlow;
                    _nextTailSwipeTime = Time.time + refreshTime;
                    _tailSwipeComboDecayTime = _nextTailSwipeTime + (TailSwipeCombo == 2 ? _tailSwipeComboDecayDurationShort : _tailSwipeComboDecayDurationLong);

                }
                StartCoroutine(Controller.Input.RumbleForSeconds(TailSwipeCombo == 2 ? _tailSwipeRumbleIntensityLarge : _tailSwipeRumbleIntensitySmall, .15f));

                // Air swipes redirect the player: with real stick input the player faces it and
                // moves at AirTailSwipeSpeed along it; otherwise the target velocity is set to
                // zero.
                if (Controller.MoveState == PlayerMoveState.InAir)
                {
                    if (Controller.Input.HasNonMinimalMovementInput())
                    {
                        Controller.VisualController.SetLookForward(Controller.Input.WorldSpaceInput);
                        Controller.SetTargetXZVelocity(Controller.Input.WorldSpaceInput * Controller.AirTailSwipeSpeed);
                    }
                    else
                    {
                        Controller.SetTargetVelocity(Vector3.zero);
                    }
                }

                TailSwipeTime = Time.time;

                Controller.ActionState = PlayerActionState.TailSwipe;

                // The impact sequence runs as a coroutine and clears the TailSwipe state only when
                // its sweep ends.
                StartCoroutine(DoTailSwipeImpactSequence(requiredDirection));
            }
        }

        /// <summary>
        /// Returns true only when the kick lands. NPCs are refused if they are dead, already
        /// knocked back, not kickable, or motor or health invulnerable. A non-lethal kick also
        /// needs an NPC that can be stunned.
        /// </summary>
        public bool Kick(NPCElement npc, Vector3 direction, bool lethal = true, float intensity = 1f)
        {
            if (!KickEnabled)
                return false;

            if (!CanKick)
                return false;

            if (npc.IsMotorInvulnerable() || (npc.Health != null && npc.Health.Invulnerable))
                return false;

            if (npc.IsAlive && (lethal || npc.CanBeStunned) && npc.CanBeKicked && !npc.KnockedBack)
            {
                if (Controller.JumpType == PlayerJumpType.AirStunJump)
                    Controller.JumpType = PlayerJumpType.Normal;

                // Damage of 1 is sent first. If that leaves no health, or the NPC has no health
                // component, the NPC is scheduled to die after 0.5 s; the stun and knockback
                // events follow either way.
                npc.Events.SendEvent(new DamageInteractionEvent(PlayerController.Instance, DamageType.Kicked, 1, DeathType.Kicked, direction, 0.5f));

                if (npc.Health == null || npc.Health.CurrentHealth <= 0)
                    npc.DieSoon(DeathType.Kicked, 0.5f);

                var stunEvent = new StunInteractionEvent(PlayerController.Instance, 0, DamageType.Kicked, DeathType.Kicked, new Vector3());
                npc.Events.SendEvent(stunEvent);

                // Knockback goes along the player's facing; the direction argument only feeds the
                // damage event.
                var knockbackEvent = new KnockbackInteractionEvent(PlayerController.Instance, 0, transform.forward, DeathType.Kicked, 0f);
                npc.Events.SendEvent(knockbackEvent);

                TimeController.SlowTimeKick();

                PlayfulAudio.PostEventAt(KickSound, transform.position);

                DoKickEffect(npc.gameObject, npc.transform.position - transform.position);
                // The cooldown is set only when a kick lands, so a refused attempt can be retried
                // at once.
                _nextKickTime = Time.time + KickRefresh;
                Controller.VisualController.TriggerKick();

                StartCoroutine(Controller.Input.RumbleForSeconds(1, 0.15f));

                npc.CooldownPlayerInteraction();

                return true;
            }
            return false;
        }

        public void DoBurrowEndSwipe()
        {
            // Burrow needs to create a tail swipe at his position since the animation requires a lot of offsets
            var direction = Vector3.zero;
            // Dividing by TailSwipeRange makes the capsule radius (TailSwipeRange × strength)
            // equal BurrowExitStompRadius: 1.5 / 2.5 = 0.6, and 2.5 × 0.6 = 1.5. Duration 0 makes
            // this a single-frame sweep, the zero direction disables direction filtering, and the
            // collider height is added to the capsule's top.
            var strength = BurrowExitStompRadius / TailSwipeRange;
            var extraY = Controller.Collider.height;
            ApplyTailSwipeImpact(direction, strength, 0, 0, extraY);
        }

        /// <summary>
        /// Runs a stomp landing at most once per stomp, guarded by _stompEnded. It records
        /// LastStomp, which opens the grace window and the cooldown, sends the area event over
        /// several frames, drops a held NPC, optionally slows time, and then does a single-frame
        /// sweep.
        /// </summary>
        public void DoStompEnd(bool slowTime = true)
        {
            if (!_stompEnded)
            {
                LastStomp = Time.time;

                StartCoroutine(StompEndRoutine());
                _stompEnded = true;

                if (Playful.Unity.Config.ConfigUtility.IsBoolSet("powerStomp"))
                {
                    // With the default values the radius is 2.5 × 1.5 × 4 = 15.
                    float distance = TailSwipeRange * StompRadiusMultiplier * 4f;
                    HelperFunctions.DamageInRadius(this.gameObject, distance, false);
                }

                if (Controller.PickedUpObject && Controller.PickedUpObject.GetComponent<NPCElement>() != null)
                {
                    Controller.TryDropPickup();
                }

                if (slowTime)
                    TimeController.SlowTime(0.25f, 0.3f, 0);
                // A radius multiplier of 1.5 gives a radius of 3.75 with the default range,
                // centred 0.2 below the player. Duration 0 makes it one pass.
                ApplyTailSwipeImpact(Vector3.zero, StompRadiusMultiplier, StompSwipeYOffset);
            }
        }

        /// <summary>
        /// Runs StompDelay seconds after the hover starts. If the stomp was cancelled in the
        /// meantime the dive is skipped, but the hover flag is cleared either way.
        /// </summary>
        private void DoStompBegin()
        {
            if (!_stompEnded)
            {
                Controller.Velocity = Vector3.down * StompSpeed;
            }

            HoveringForStomp = false;
        }

        /// <summary>
        /// Clearing _stompEnded here arms both DoStompBegin's dive and DoStompEnd's landing for
        /// this stomp.
        /// </summary>
        public void Stomp()
        {
            if (CanStomp)
            {
                Controller.ActionState = PlayerActionState.Stomping;
                _stompEnded = false;
                Controller.Input.MarkStompUsed();
            }
        }

        /// <summary>
        /// Sends one AreaOfEffectEvent to each non-trigger collider within StompAreaOfEffect that
        /// is not on this GameObject, and waits a frame after every third delivery, so ten
        /// colliders take four frames. The null check skips colliders destroyed while the routine
        /// waited.
        /// </summary>
        private IEnumerator StompEndRoutine()
        {
            var hit = 0; 
            //spread AOE over multiple frames, to prevent hitchy gameplay
            var aoe = new AreaOfEffectEvent(transform.position);
            foreach (var collider in UnityEngine.Physics.OverlapSphere(aoe.Origin, StompAreaOfEffect))
            {
                if (collider != null && !collider.isTrigger && gameObject != collider.gameObject)
                {
                    collider.SendExplicitEvent(aoe);
                    hit++;

                    if (hit >= 3)
                    {
                        hit = 0;
                        yield return null;
                    }
                }
            }

            // Re-arms DoStompEnd only after every collider has received the event, unless a hover
            // is still pending, whose dive must stay cancelled.
            if (!HoveringForStomp)
                _stompEnded = false;
        }

        /// <summary>
        /// One swipe pass. The lists record what this pass has already hit, so each body, collider,
        /// point trigger and event node is handled once across all frames of the pass. With a
        /// duration of 0 it sweeps once; otherwise it sweeps every frame until the duration ends.
        /// </summary>
        private IEnumerator ApplyTailSwipeImpactOverTime(Vector3 requiredDirection, float radiusMultiplier = 1f, float yOffset = 0f, float duration = 0f, float additionalMaxY = 0f)
        {
            var hitColliders = new List<Collider>();
            var hitPointTriggers = new List<PointTrigger>();
            var hitBodies = new List<Rigidbody>();
            var hitNodes = new List<Playful.Unity.Events.EventNode>();
            var targetedObjects = new List<GameObject>();

            // Each frame, drop a bunch of collision checks
            float endTime = Time.time + duration;
            // A squared length above 0.1, a length of about 0.32, turns on the front-only filter.
            bool requiresDirection = requiredDirection.sqrMagnitude > 0.1f;
            bool hadAHit = false;
            bool hadDamage = false;
            bool playedAHit = false;

            // Given to each swipe event so its receivers can mark a Rigidbody, Collider or
            // PointTrigger as already handled, and the pass then skips it. Other object types are
            // ignored.
            Action<UnityEngine.Object> ignoreCallback = obj =>
            {
                    if (obj == null)
                    return;
                var rb = obj as Rigidbody;
                if (rb != null)
                {
                    hitBodies.Add(rb);
                    return;
                }
                var collider = obj as Collider;
                if (collider != null)
                {
                    hitColliders.Add(collider);
                    return;
                }
                var pointTrigger = obj as PointTrigger;
                if (pointTrigger != null)
                {
                    hitPointTriggers.Add(pointTrigger);
                    return;
                }
            };
                
            // Lets hits reported from outside the sweep during this pass go through the same event
            // and feedback path. A body already hit returns true without a second event.
            OnCollisionWhileSwiping = go=>
            {
                //avoid double hits !
                var targetBody = go.GetComponent<Rigidbody>();
                if (targetBody != null && hitBodies.Contains(targetBody))
                    return true;

                var evt = CreateSwipeEvent(ignoreCallback, targetedObjects, go);
                go.transform.SendEvent(evt);

                if (evt.IsAccepted)
                {
                    Controller.DoSwipeReaction(go.transform, evt.SwipeResultReaction);
                    DoPositiveHitFeedback(go);

                    if (!hadDamage && evt.HasAcceptedDamage)
                    {
                        hadDamage = true;
                        TimeController.SlowTimeSwipe();
                    }

                    hadAHit = true;
                    return true;
                }

                return false;
            };

            // Time.time advances only between frames, so the loop runs once per frame until
            // endTime.
            while (Time.time <= endTime)
            {
                var swipeOrigin = transform.position + Vector3.up * yOffset;

                //Collider fields for overlap
                var topOfHitCapsule = swipeOrigin;
                // The capsule top sits 0.4 plus additionalMaxY above the body's top, and the bottom
                // is raised 0.4 above the body's base. With extents 1 and no extra height, the
                // capsule spans −0.6 to +1.4 around the origin.
                topOfHitCapsule.y += Controller.BodyCollider.bounds.extents.y + 0.4f + additionalMaxY;
                var botOfHitCapsule = swipeOrigin;
                botOfHitCapsule.y -= Controller.BodyCollider.bounds.extents.y - 0.4f;

                var cols = UnityEngine.Physics.OverlapCapsule(botOfHitCapsule, topOfHitCapsule,
                    TailSwipeRange * radiusMultiplier, _tailswipeLayerMask, QueryTriggerInteraction.Collide);
                var swipeMin = botOfHitCapsule.y;
                var swipeMax = topOfHitCapsule.y;

                // Created fresh each frame, so one sound name plays at most once per frame.
                var hitSounds = new HashSet<string>();
                var range = TailSwipeRange;
                // Point triggers have no collider, so they are found by a separate query and
                // marked as hit by hand.
                foreach (var target in PointTrigger.OverlapSphere(swipeOrigin, range * radiusMultiplier, requiredDirection))
                {
                    //check for already hit
                    if (hitPointTriggers.Contains(target))
                        continue;

                    //Manual addition because it has no collider
                    hitPointTriggers.Add(target);

                    var localEvent = target.FindLocalEvents();
                    if (localEvent == null || hitNodes.Contains(localEvent.Events))
                        continue;
                    hitNodes.Add(localEvent.Events);

                    var evt = CreateSwipeEvent(ignoreCallback, targetedObjects, target.gameObject);

                    target.SendEvent(evt);
                    localEvent.Events.SendEvent(new PlayerTriggerEvent(Controller, null, true));

                    // The event has already been sent at this point; a body hit earlier in this
                    // pass only skips the effects and sound below.
                    var body = target.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        if (hitBodies.Contains(body))
                            continue;
                        hitBodies.Add(body);
                    }

                    // Effects and sound play for objects with no Trinket or with an enabled one; a
                    // disabled Trinket gets neither.
                    var trinket = target.gameObject.GetComponent<Trinket>();
                    if (trinket != null && trinket.enabled)
                    {
                        DoKickEffect(target.gameObject, target.transform.position - swipeOrigin);
                        DoSwipeObjectSound(target.gameObject, hitSounds);
                    }
                    else if (trinket == null)
                    {
                        DoKickEffect(target.gameObject, target.transform.position - swipeOrigin);
                        DoSwipeObjectSound(target.gameObject, hitSounds);
                    }

                    if (evt.IsAccepted)
                    {
                        if (!hadDamage && evt.HasAcceptedDamage)
                        {
                            hadDamage = true;
                            TimeController.SlowTimeSwipe();
                        }

                        hadAHit = true;

                        CheckForAirSwipeEffect(target.gameObject);
                    }
                }

                for (int i = 0; i < cols.Length; i++)
                {
                    var col = cols[i];

                    if (col == null)
                        continue;

                    var body = col.attachedRigidbody;
                    if (body != null && hitBodies.Contains(body))
                        continue;
                      
                    var localEvent = col.FindLocalEvents();
                    if (localEvent == null || hitNodes.Contains(localEvent.Events))
                        continue;

                    if (HelperFunctions.IsDeepChildOf(col.transform, transform))
                        continue;

                    if (col.transform == transform)
                        continue;

                    if (hitColliders.Contains(col))
                        continue;

                    var colBounds = col.bounds;

                    // Front-only filter: a collider whose bounds centre lies behind the swipe
                    // origin relative to requiredDirection (negative dot product) is skipped, for
                    // example a target centred 1 unit behind the player when requiredDirection
                    // points forward.
                    if (requiresDirection)
                    {
                        var dir = colBounds.center - swipeOrigin;
                        if (Vector3.Dot(dir, requiredDirection) < 0)
                            continue;
                    }

                    // Bounds entirely below swipeMin or entirely above swipeMax are a miss.
                    // Colliders with no body or a kinematic body are recorded so later frames skip
                    // them, while a dynamic body stays eligible and can be hit once it moves into
                    // range.
                    if (colBounds.max.y < swipeMin || colBounds.min.y > swipeMax)
                    {
                        //dont add rigidbodies and characters becaue they need a minimum Capsule Intersection
                        if (body == null || body.isKinematic)
                            hitColliders.Add(col);
                        if (body != null && body.isKinematic)
                            hitBodies.Add(body);
                    }
                    else
                    {
                        // Within range, only colliders with a Rigidbody receive the swipe. Others
                        // are skipped without being recorded, so they are tested again each frame.
                        if (body == null)
                            continue;

                        // The node and body are recorded before the event is sent, so no later
                        // check in this pass hits them again, even if the event is refused.
                        hitNodes.Add(localEvent.Events);
                        hitBodies.Add(body);

                        var evt = CreateSwipeEvent(ignoreCallback, targetedObjects, body.gameObject, col);
                    
                        localEvent.Events.SendEvent(evt);

                        if (evt.IsAccepted)
                        {
                            if (!hadDamage && evt.HasAcceptedDamage)
                            {
                                hadDamage = true;
                                TimeController.SlowTimeSwipe();
                            }

                            hadAHit = true;
                            Controller.DoSwipeReaction(body.transform, evt.SwipeResultReaction);
                            DoKickEffect(body.gameObject, body.position - swipeOrigin);
                            DoSwipeObjectSound(body.gameObject, hitSounds);
                            CheckForAirSwipeEffect(body.gameObject);
                        }
                    }
                }

                // Rumble plays once per pass, on the first frame with an accepted hit.
                if (hadAHit && !playedAHit)
                {
                    playedAHit = true;
                    StartCoroutine(Controller.Input.RumbleForSeconds(0.5f, 0.1f));
                }

                // A zero duration means a single sweep with no frame wait.
                if (duration <= 0f)
                    break;

                // Only accept one sweep per frame!
                yield return null;
            }

            // Cleared so that no external hit is routed into a finished pass.
            OnCollisionWhileSwiping = null;
        }

        /// <summary>
        /// Feedback used by OnCollisionWhileSwiping; its sound is not checked against the frame's
        /// hitSounds.
        /// </summary>
        public void DoPositiveHitFeedback(GameObject target)
        {
            DoKickEffect(target, target.transform.position - transform.position);
            DoSwipeObjectSound(target);
            CheckForAirSwipeEffect(target);
        }

        /// <summary>
        /// Starts a pass without waiting for it; callers continue at once.
        /// </summary>
        private void ApplyTailSwipeImpact(Vector3 requiredDirection, float radiusMultiplier = 1f, float yOffset = 0f, float duration = 0f, float additionalMaxY = 0f)
        {
            StartCoroutine(ApplyTailSwipeImpactOverTime(requiredDirection, radiusMultiplier, yOffset, duration, additionalMaxY));
        }

        /// <summary>
        /// Waits one frame before reading state, then runs the sweep to completion before ending
        /// the TailSwipe state.
        /// </summary>
        private IEnumerator DoTailSwipeImpactSequence(Vector3 requiredDirection)
        {
            yield return null;
            // The sweep lasts 0.33 s on combo step 2 and 0.25 s otherwise, or AirTailSwipeDuration
            // when airborne in the Default controller state. Both range bonuses add 1 to the
            // capsule's top.
            bool inAir = Controller.MoveState == PlayerMoveState.InAir && Controller.ControllerState == PlayerControllerState.Default;
            float duration = TailSwipeCombo == 2 ? _tailSwipeStateDurationLong : _tailSwipeStateDurationShort;
            if (inAir)
                duration = AirTailSwipeDuration;
            yield return StartCoroutine(ApplyTailSwipeImpactOverTime(requiredDirection, 1f, inAir ? AirSwipeYOffset : 0f, duration,
                inAir ? AirSwipeYRangeBonus : GroundSwipeYRangeBonus));
            EndTailSwipe();
        }

        /// <summary>
        /// Leaves the state alone if something else replaced TailSwipe during the sweep.
        /// </summary>
        private void EndTailSwipe()
        {
            if (Controller.ActionState == PlayerActionState.TailSwipe)
                Controller.ActionState = PlayerActionState.None;
        }

        /// <summary>
        /// The direction is the normalized vector from the player to the hit object, including any
        /// height difference; with no object it falls back to GetSwipeDirection. Unity's normalized
        /// returns zero for a near-zero vector, so an object at the player's position gets a zero
        /// direction. IsStomping marks the event as a stomp hit.
        /// </summary>
        private SwipeInteractionEvent CreateSwipeEvent(Action<UnityEngine.Object> ignoreCallback, List<GameObject> targetedObjects, GameObject hitObject = null, Collider hitCollider = null)
        {
            var power = 1;
            var swipeDirection = hitObject != null ? 
                (hitObject.transform.position - transform.position).normalized :
                GetSwipeDirection();
            
            return new SwipeInteractionEvent(this, hitCollider, power, 0, swipeDirection,
                TailSwipeSmashSpeed, TailSwipeNoTargetSpeed,
                ignoreCallback, targetedObjects, IsStomping);
        }

        /// <summary>
        /// Uses stick input if there is any, else the player's facing, flattened to the horizontal
        /// plane and normalized.
        /// </summary>
        private Vector3 GetSwipeDirection()
        {
            Vector3 direction = Controller.Input.WorldSpaceInput.sqrMagnitude > 0 ? Controller.Input.WorldSpaceInput : transform.forward;
            direction.y = 0f;
            return direction.normalized;
        }

        /// <summary>
        /// Air hits outside a stomp trigger SpinJump(true). If the hit object has BallPhysics, or
        /// is an NPC whose ball projectile prefab has it, time is also slowed.
        /// </summary>
        private void CheckForAirSwipeEffect(GameObject hit)
        {
            if (IsStomping)
                return;

            if (Controller.MoveState == PlayerMoveState.InAir)
            {
                // slow time for a tiny bit
                Controller.SpinJump(true);
                if (hit != null)
                {
                    BallPhysics ball = hit.GetComponent<BallPhysics>();
                    if (ball == null)
                    {
                        NPCElement npc = hit.GetComponent<NPCElement>();
                        if (npc != null && npc.BallProjectilePrefab != null)
                            ball = npc.BallProjectilePrefab.GetComponent<BallPhysics>();
                    }

                    if (ball != null)
                        TimeController.SlowTime(0.5f, 0.15f);
                }

            }
        }

        #region Effect functions

        /// <summary>
        /// Plays the Impact effect, unless the object overrides it, at a position the caller
        /// chooses.
        /// </summary>
        public void DoKickEffectAt(GameObject go, Vector3 position)
        {
            string effect = EffectOverride.GetEffect(go, EffectEventType.TailSwipe, "Player/Impact");
            EffectUtil.PlayEffectAt(go.transform, effect, position);
        }

        /// <summary>
        /// The effect sits half the body height above the player and 2 units along
        /// horizontalOffset's direction: with a height of 2 it plays 1 unit up and 2 units toward
        /// the target. The offset's length is ignored, and a zero offset puts the effect straight
        /// above the player. Swipes use AirSmash and stomps use Impact, and EffectOverride can
        /// replace either per object.
        /// </summary>
        private void DoKickEffect(GameObject go, Vector3 horizontalOffset)
        {
            var kickPosition = transform.position + Vector3.up * Controller.BodyCollider.height * KickEffectHeightRatio + horizontalOffset.normalized * KickEffectForwardOffset;
            if (!IsStomping)
            {
                string effect = EffectOverride.GetEffect(go, EffectEventType.TailSwipe, "Player/AirSmash");
                EffectUtil.PlayEffectAt(go.transform, effect, kickPosition);
            }
            else
            {
                string effect = EffectOverride.GetEffect(go, EffectEventType.TailSwipe, "Player/Impact");
                EffectUtil.PlayEffectAt(go.transform, effect, kickPosition);
            }
        }

        /// <summary>
        /// Looks up the object's tail-swipe sound with CharTailHit passed as the default, and an
        /// empty result plays nothing. When playedSounds is given, a name already in it is skipped.
        /// A SoundOverride with PlaySoundOnTarget attaches the sound to the target; otherwise it
        /// plays at the player's position.
        /// </summary>
        private void DoSwipeObjectSound(GameObject go, HashSet<string> playedSounds = null)
        {
            var sound = SoundOverride.GetSound(go, SoundEventType.TailSwipe, "CharTailHit");
            if (string.IsNullOrEmpty(sound))
                return;
            if (playedSounds != null && !playedSounds.Add(sound))
                return;

            var playAtTarget = false;
            var overrideComponent = go.GetComponent<SoundOverride>();
            if (overrideComponent != null)
                playAtTarget = overrideComponent.PlaySoundOnTarget;

            if (playAtTarget)
                PlayfulAudio.PostEventAttached(sound, go.transform);
            else
                PlayfulAudio.PostEventAt(sound, transform.position);
        }

        #endregion

    }
}
