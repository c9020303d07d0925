/*
 * Runs a charging NPC through a four-state cycle. It idles until a target is acquired, winds up
 * while turning toward a point past the target, charges at that point with the ground motor, then
 * recovers before idling again. DoUpdate advances the cycle each frame unless the NPC is stunned,
 * and each state change goes through SetChargeState so OnChargeStateChanged updates animation,
 * dirt, burrow effects, targeting, squish rules and kinematic state together. Collisions and
 * player contacts during a charge lead to DoStun, which bashes nearby objects, may launch the NPC
 * back, then stuns it or sends it to recovery. A swipe during a charge reverses its direction, and
 * a detached dirt object is tweened in and out to mark the above-ground position.
 */
using System.Collections.Generic;
using UnityEngine;
using Playful.Events;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Burrow;
using Playful.SuperLucky.Effects;

namespace Playful.SuperLucky.Gameplay.Npc
{
    public class NpcBurrowChargeController : NPCControllerElement
    {
        private enum ChargeState
        {
            Idle,
            WindUp,
            Charging,
            Recovery
        }
        
        /// <summary>
        /// Small scale passed to the dirt tweens alongside the base scale.
        /// </summary>
        private const float TinyScale = 0.01f;
        /// <summary>
        /// Contacts whose normal has an upward component at or above this count as ground and do
        /// not stop a charge.
        /// </summary>
        private const float VerticalNormalThreshold = 0.9f;

        [SerializeField]
        private float _chargeRange = 10f;
        [SerializeField]
        private float _chargeSpeed = 30f;
        [SerializeField]
        private float _chargeClosingDistance = 1f;
        [SerializeField]
        private float _burrowBashRadius = 2f;
        [SerializeField]
        private float _stunLength = 4f;
        [SerializeField]
        private float _invulnerableDurationAfterStun = 0.25f;
        [SerializeField]
        private float _forwardOffsetOnReversal = 1f;
        [SerializeField]
        private float _rotationSpeed = 360f;
        [SerializeField]
        private float _dirtTweenInDuration = 0.35f;
        [SerializeField]
        private float _dirtTweenOverscale = 1.2f;
        [SerializeField]
        private bool _reverseDirectionOnSwipe = true;
        [SerializeField]
        private float _windUpDuration = 0.5f;
        [SerializeField]
        private float _recoveryLength = 1f;
        [SerializeField]
        private BurrowEffects _burrowEffects;
        [SerializeField]
        private ResponseDiesBySquishingElement _squisher;
        /// <summary>
        /// Window after a charge begins or reverses during which wall contacts do not stun.
        /// </summary>
        [SerializeField]
        private float _recentlyChargingCooldown = 0.5f;
        [SerializeField]
        private bool _damagePlayerInBurrow = true;
        [SerializeField]
        private bool _canBeSquishedDuringCharge = true;
        [SerializeField]
        private GameObject _dirt;
        [SerializeField]
        private string _isChargingBoolName;
        [SerializeField]
        private GameObject _toHideWhileIdle;
        [SerializeField]
        private bool _beKinematicWhileIdle;
        [SerializeField]
        private float _knockbackDistanceOnChargeHit;
        [SerializeField]
        private float _knockbackHeightOnChargeHit;
        /// <summary>
        /// When set, a charging NPC hurts a non-burrowing player on any physics contact.
        /// </summary>
        [SerializeField]
        private bool _anyContactHarmfulDuringCharge;

        private NPCTargetPlayerElement _targeting;
        private Rigidbody _body;
        private GameObject _chargeTarget;
        /// <summary>
        /// Point the charge drives toward, fixed during Charging except when ChangeDirection
        /// replaces it.
        /// </summary>
        private Vector3 _chargePosition;
        private Vector3 _currentPosition;
        private Vector3 _lastPosition;
        private int _enemyLayer;
        private int _playerLayer;
        private int _isChargingBoolId;
        
        private GroundWaypointMotor _groundMotor;
        /// <summary>
        /// Dirt scale captured after the dirt is unparented; the show tween grows back to it.
        /// </summary>
        private Vector3 _baseDirtScale;
        private Quaternion _baseDirtRotation;
        /// <summary>
        /// Last requested dirt visibility, starting true to match the dirt being activated in
        /// Start.
        /// </summary>
        private bool _wantsDirtVisible = true;
        
        private ChargeState _chargeState;
        /// <summary>
        /// Time.time when the current state began; wind-up, recovery and RecentlyStartedCharging
        /// measure from it.
        /// </summary>
        private float _stateBeginTime;
        
        void Start()
        {
            _isChargingBoolId = Animator.StringToHash(_isChargingBoolName);
            _body = GetComponent<Rigidbody>();
            _targeting = GetComponent<NPCTargetPlayerElement>();
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipe);
            Events.RegisterEventHandler<NPCStateChangedEvent>(OnNPCStateChanged);
            Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);

            // Null when the active motor is not a GroundWaypointMotor, which disables the edge
            // check while charging.
            _groundMotor = NPC.ActiveMotor as GroundWaypointMotor;

            if (_dirt != null)
            {
                // The rotation is read while still parented so it is relative to the NPC.
                // Unparenting leaves the dirt in place as the NPC moves, so OnDestroy has to
                // remove it.
                _baseDirtRotation = _dirt.transform.localRotation;
                _dirt.transform.parent = null;
                _dirt.SetActive(true);
                _baseDirtScale = _dirt.transform.localScale;
            }
            
            if (_squisher != null)
            {
                _squisher.OnDamagePlayer += OnDamagePlayer;
            }

            // _chargeState already holds Idle here, so calling the handler directly applies the
            // idle setup that SetChargeState would skip as no change.
            OnChargeStateChanged(ChargeState.Idle);
        }

        private void OnPlayerCollision(PlayerCollisionEvent e)
        {
            if (e.CollisionType != PlayerCollisionType.Physics || NPC.IsStunned)
            {
                return;
            }

            // Contact counts as a charge hit only when charging and _anyContactHarmfulDuringCharge
            // is set.
            var isCharging = GetIsCharging() && _anyContactHarmfulDuringCharge;
            if (!isCharging && !_damagePlayerInBurrow)
            {
                return;
            }

            var player = e.Controller;
            // A player that was burrow diving is never hurt by this contact.
            if (player == null || player.WasBurrowDiving)
            {
                return;
            }
            
            // A burrowing player is hurt only with _damagePlayerInBurrow, and a player above
            // ground only by a harmful charge.
            if (player.IsBurrowing)
            {
                if (!_damagePlayerInBurrow)
                {
                    return;
                }
            }
            else
            {
                if (!isCharging)
                {
                    return;
                }
            }
            
            var damageEvent = new DamageInteractionEvent(this, player.IsBurrowing ? DamageType.Burrow : DamageType.Default, 1, DeathType.Damage);
            player.Events.SendEvent(damageEvent);
            // Hitting the player stuns this NPC as well.
            DoStun();
        }

        void OnDestroy()
        {
            if (_dirt != null)
            {
                Destroy(_dirt);
            }
            if (_squisher != null)
            {
                _squisher.OnDamagePlayer -= OnDamagePlayer;
            }
        }
        
        void Update()
        {
            if (NPC.IsWaiting)
            {
                SetChargeState(ChargeState.Idle);
            }

            // An idle NPC with _beKinematicWhileIdle becomes kinematic here once any knockback is
            // over, covering the case OnChargeStateChanged skipped.
            if (_beKinematicWhileIdle && !NPC.KnockedBack && _body != null && !_body.isKinematic && _chargeState == ChargeState.Idle)
            {
                _body.isKinematic = true;
            }
        }
        
        private bool GetIsCharging()
        {
            return _chargeState == ChargeState.Charging;
        }

        private void OnDamagePlayer()
        {
            // Called by the squisher; damaging the player mid-charge stuns the NPC as well.
            if (GetIsCharging())
            {
                DoStun();
            }
        }
        
        private void OnChargeStateChanged(ChargeState previousState)
        {
            // The Animator bool is true during both WindUp and Charging. The update is skipped
            // when the hashed id is 0 or no animator exists.
            if (_isChargingBoolId != 0 && NPC.Visual != null && NPC.Visual.Animator != null)
            {
                NPC.Visual.Animator.SetBool(_isChargingBoolId, _chargeState == ChargeState.WindUp || _chargeState == ChargeState.Charging);
            }
            
            // The dirt is hidden while charging or knocked back.
            ShowDirt(_chargeState != ChargeState.Charging && !NPC.KnockedBack);

            if (previousState == ChargeState.Charging)
            {
                _burrowEffects.OnBurrowEnd();
                NPC.Visual.TriggerReset();
            }

            if (_targeting != null)
            {
                // New targets are acquired only while idle, so the charge target stays fixed
                // during a cycle.
                _targeting.CanAcquireTarget = _chargeState == ChargeState.Idle;
            }
            
            if (_chargeState == ChargeState.WindUp)
            {
                NPC.Visual.TriggerTaunt();
            }
            else if (_chargeState == ChargeState.Charging)
            {
                NPC.Visual.TriggerAttack();
                _burrowEffects.OnBurrowBegin(false, null);
            }
            else if (_chargeState == ChargeState.Recovery)
            {
                // Clearing the target makes Idle wait for a fresh acquisition instead of winding
                // up again at once.
                NPC.Target = null;
            }
            
            if (_squisher != null)
            {
                // The squisher cannot hurt the player only while a kinematic-while-idle NPC is
                // idle. Squishing is blocked during WindUp and Charging only when
                // _canBeSquishedDuringCharge is off.
                _squisher.CanDamagePlayer = !_beKinematicWhileIdle || _chargeState != ChargeState.Idle;
                _squisher.CanBeSquished = _canBeSquishedDuringCharge || !(_chargeState == ChargeState.WindUp || _chargeState == ChargeState.Charging);
            }

            if (_toHideWhileIdle != null)
            {
                _toHideWhileIdle.SetActive(_chargeState != ChargeState.Idle);
            }
            
            if (_body != null)
            {
                bool setKinematic = _beKinematicWhileIdle && _chargeState == ChargeState.Idle;
                // The body is not switched to kinematic while knocked back, so the knockback can
                // play out; Update applies it later.
                if (!setKinematic || !NPC.KnockedBack)
                {
                    _body.isKinematic = setKinematic;
                }
            }
        }
        
        private void SetChargeState(ChargeState state)
        {
            // Re-entering the current state does nothing, so its begin time is not reset.
            if (_chargeState == state)
            {
                return;
            }

            _stateBeginTime = Time.time;
            var previousState = _chargeState;
            _chargeState = state;
            OnChargeStateChanged(previousState);
        }

        private bool RecentlyStartedCharging
        {
            get
            {
                // With a 0.5 s cooldown, a charge begun at 10.0 s counts as recent until 10.5 s.
                return _chargeState == ChargeState.Charging && Time.time < _stateBeginTime + _recentlyChargingCooldown;
            }
        }

        private void ShowDirt(bool state)
        {
            // Nothing happens when visibility is unchanged or no dirt exists.
            if (_wantsDirtVisible == state || _dirt == null)
            {
                return;
            }
            _wantsDirtVisible = state;
            // The dirt is activated for both directions, so it stays visible while the hide tween
            // plays.
            _dirt.SetActive(true);
            if (state)
            {
                // Showing places the dirt at the NPC with its original relative rotation before
                // scaling it in.
                _dirt.transform.SetPositionAndRotation(transform.position, transform.rotation * _baseDirtRotation);
                ScaleTo.PlayTween(_dirt.transform, _baseDirtScale, TinyScale, _dirtTweenOverscale, _dirtTweenInDuration, true, false, true);
            }
            else
            {
                var tween = ScaleTo.PlayTween(_dirt.transform, _baseDirtScale, TinyScale, _dirtTweenOverscale, _dirtTweenInDuration, false, false, true);
                tween.setOnCompleteHandler(t =>
                {
                    // If a show request arrives before the shrink ends, the dirt stays active.
                    if (!_wantsDirtVisible)
                    {
                        _dirt.SetActive(false);
                    }
                });
            }
        }
        
        private void OnNPCStateChanged(NPCStateChangedEvent e)
        {
            // Entering or leaving a stun, or dying, aborts any wind-up, charge or recovery.
            if (e.NPC.PreviousState == NPCState.Stunned || e.NPC.State == NPCState.Stunned || !e.NPC.IsAlive)
            {
                SetChargeState(ChargeState.Idle);
            }
        }
        
        /// <summary>
        /// Turns the NPC to the flattened direction, steps it forward by _forwardOffsetOnReversal
        /// and aims a new charge point _chargeRange ahead. Restarting the state timer also renews
        /// RecentlyStartedCharging.
        /// </summary>
        private void ChangeDirection(Vector3 direction)
        {
            direction.y = 0;
            transform.rotation = Quaternion.LookRotation(direction);
            var forward = transform.forward;
            transform.position += forward * _forwardOffsetOnReversal;
            NPC.Waypoint = _chargePosition = transform.position + forward * _chargeRange;
            _stateBeginTime = Time.time;

            if (_body != null && !_body.isKinematic)
            {
                // A dynamic body keeps its speed but is redirected along the new forward.
                _body.velocity = forward * _body.velocity.magnitude;
            }
        }
        
        private void OnSwipe(SwipeInteractionEvent e)
        {
            if (!_reverseDirectionOnSwipe)
            {
                return;
            }

            // Only a live, unstunned, charging NPC is reversed; otherwise the swipe is left
            // unaccepted.
            if (NPC.State == NPCState.Stunned || !GetIsCharging())
            {
                return;
            }

            if (!NPC.IsAlive)
            {
                return;
            }
            
            e.Accept();
            // The new heading points away from whoever swiped, flattened to the horizontal plane.
            var direction = transform.position - e.SourceObject.transform.position;
            direction.y = 0;
            ChangeDirection(direction);
            
            TimeController.SlowTimeKick();
            NPC.Health.MakeInvulnerable(_invulnerableDurationAfterStun);
        }

        protected void OnCollisionEnter(Collision collision)
        {
            // First contact goes through the same checks as continuing contact.
            OnCollisionStay(collision);
        }

        /// <summary>
        /// Returns -1 when the object is not another charger, 0 for no stun and 1 to stun this NPC.
        /// A charger behind is ignored, and one ahead stuns if it is not charging or is charging
        /// head-on. For example, facing +Z with the other ahead at +Z and facing -Z gives 1; if the
        /// other also faces +Z the result is 0.
        /// </summary>
        private int EvaluateBump(GameObject go)
        {
            var otherCharge = go.GetComponent<NpcBurrowChargeController>();
            if (otherCharge == null)
            {
                return -1;
            }
        
            var forward = transform.forward;
            var d = go.transform.position - transform.position;
            d.y = 0;

            if (Vector3.Dot(d, forward) < 0)
            {
                return 0;
            }

            if (!otherCharge.GetIsCharging())
            {
                return 1;
            }

            return Vector3.Dot(forward, otherCharge.transform.forward) < 0 ? 1 : 0;
        }
        
        protected void OnCollisionStay(Collision collision)
        {
            // Contacts only matter while charging.
            if (!GetIsCharging())
            {
                return;
            }

            var bump = EvaluateBump(collision.gameObject);
            if (bump >= 0)
            {
                if (bump == 1)
                {
                    DoStun();
                }
            }
            else
            {
                // A burrowing player in the path is forced out of its burrow; other player
                // contacts are ignored here.
                if (collision.gameObject.CompareTag("Player"))
                {
                    var playerController = collision.gameObject.GetComponent<PlayerController>();
                    if (playerController == null || !playerController.IsBurrowing)
                    {
                        return;
                    }
                    playerController.Events.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.EndBurrow));
                }
                else
                {
                    // Only the first contact is checked. A floor normal (dot 1) passes, while a
                    // wall normal (dot near 0) stuns unless the charge just started or reversed.
                    if (!RecentlyStartedCharging && Vector3.Dot(Vector3.up, collision.contacts[0].normal) < VerticalNormalThreshold)
                    {
                        DoStun();
                    }
                }
            }
        }

        /// <summary>
        /// Sends one Bump event to each GameObject within _burrowBashRadius, skipping this
        /// transform and colliders HelperFunctions.IsDeepChildOf places under it. The list keeps an
        /// object with several colliders from being hit twice.
        /// </summary>
        private void DoBurrowInteraction()
        {
            var interactionEvent = new BurrowInteractionEvent(this, BurrowInteractionType.Bump);
            var toggled = new List<GameObject>();
            foreach (var collider in UnityEngine.Physics.OverlapSphere(transform.position, _burrowBashRadius))
            {
                if (toggled.Contains(collider.gameObject))
                {
                    continue;
                }

                if (HelperFunctions.IsDeepChildOf(collider.transform, transform))
                {
                    continue;
                }
                
                if (collider.transform == transform)
                {
                    continue;
                }

                collider.SendEvent(interactionEvent);
                toggled.Add(collider.gameObject);
            }
        }
        
        private void DoStun()
        {
            // An already stunned NPC ignores further stun triggers.
            if (NPC.State == NPCState.Stunned)
            {
                return;
            }
            
            if (GetIsCharging())
            {
                // Only a hit mid-charge bashes nearby objects.
                DoBurrowInteraction();
            }

            if (_body != null && !_body.isKinematic)
            {
                // When the body is dynamic and either distance is set, it is launched toward a
                // point behind and above the NPC, then SetKnockbackState is called.
                if (_knockbackDistanceOnChargeHit > 0 || _knockbackHeightOnChargeHit > 0)
                {
                    HelperFunctions.LaunchAt(_body, transform.position - transform.forward * _knockbackDistanceOnChargeHit + Vector3.up * _knockbackHeightOnChargeHit, true, 5f);
                    NPC.SetKnockbackState(false, 0f);
                }
            }
            
            // An NPC that cannot be stunned goes straight to recovery instead.
            if (NPC.CanBeStunned)
            {
                NPC.StunFor(_stunLength, false);
                NPC.Health.MakeInvulnerable(_invulnerableDurationAfterStun);
            }
            else
            {
                SetChargeState(ChargeState.Recovery);
            }
        }
        
        private void UpdateIdle(float deltaTime)
        {
            if (NPC.Target == null)
            {
                // With no target, a kinematic-while-idle NPC stays still; others run
                // UpdatePassive.
                if (!_beKinematicWhileIdle)
                {
                    UpdatePassive(deltaTime);
                }
            }
            else
            {
                // The target is copied, so a later change to NPC.Target does not alter the
                // wind-up.
                _chargeTarget = NPC.Target;
                SetChargeState(ChargeState.WindUp);
            }
        }
        
        private void UpdateWindUp(float deltaTime)
        {
            // Aims _chargeRange past the target along the line from the NPC. With the NPC at the
            // origin, the target at (4,0,0) and a range of 10, the aim is (14,0,0).
            var targetPosition = _chargeTarget.transform.position + (_chargeTarget.transform.position - transform.position).normalized * _chargeRange;

            var look = targetPosition - transform.position;
            look.y = 0;
            // Turns at most _rotationSpeed degrees per second toward the flattened aim.
            NPC.transform.rotation = Quaternion.RotateTowards(NPC.transform.rotation, Quaternion.LookRotation(look, Vector3.up), _rotationSpeed * Time.deltaTime);
            
            // The aim is refreshed every wind-up frame, so the charge uses the last value when the
            // timer runs out.
            NPC.Waypoint = _chargePosition = targetPosition;
            if (Time.time > _stateBeginTime + _windUpDuration)
            {
                SetChargeState(ChargeState.Charging);
            }
        }
        
        private void UpdateCharging(float deltaTime)
        {
            NPC.Waypoint = _chargePosition;
            NPC.SetTargetSpeed(_chargeSpeed);
            NPC.ApplyMotor(deltaTime);

            var toPosition = _chargePosition - transform.position;
            toPosition.y = 0;
            // Recovery starts once the horizontal distance to the charge point is under
            // _chargeClosingDistance, compared squared, or when the ground motor reports an edge.
            if (Vector3.SqrMagnitude(toPosition) < _chargeClosingDistance * _chargeClosingDistance || (_groundMotor != null && _groundMotor.IsCloseToEdge))
            {
                SetChargeState(ChargeState.Recovery);
            }
        }
        
        private void UpdateRecovery(float deltaTime)
        {
            NPC.SetTargetSpeed(0);
            // Horizontal velocity is zeroed but vertical velocity kept, so the NPC stops sliding
            // while gravity still acts.
            if (!_beKinematicWhileIdle && _body != null && !_body.isKinematic)
            {
                var velocity = _body.velocity;
                velocity.x = velocity.z = 0;
                _body.velocity = velocity;
            }

            if (Time.time > _stateBeginTime + _recoveryLength)
            {
                SetChargeState(ChargeState.Idle);
            }
        }
        
        public override void DoUpdate(float deltaTime)
        {
            // A stunned NPC's cycle is not advanced.
            if (NPC.State == NPCState.Stunned)
            {
                return;
            }
            
            switch (_chargeState)
            {
                case ChargeState.Idle:
                    UpdateIdle(deltaTime);
                    break;
                case ChargeState.WindUp:
                    UpdateWindUp(deltaTime);
                    break;
                case ChargeState.Charging:
                    UpdateCharging(deltaTime);
                    break;
                case ChargeState.Recovery:
                    UpdateRecovery(deltaTime);
                    break;
            }
        }

        public void OnDrawGizmos()
        {
            // Red shows the charge range and magenta the bash radius.
            Gizmos.color = Color.red;
            HelperFunctions.DrawGizmoWireCircle(transform.position, _chargeRange);
            Gizmos.color = Color.magenta;
            HelperFunctions.DrawGizmoWireCircle(transform.position, _burrowBashRadius);
        }
    }
}
