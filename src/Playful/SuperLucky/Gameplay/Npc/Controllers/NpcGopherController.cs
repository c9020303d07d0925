/*
 * Runs a burrowing NPC through three states (on the surface, waist deep and burrowed) that decide
 * when it hides from its target and when it fires ballistic projectiles at it. DoUpdate hands each
 * frame to one per-state update method, and every state change goes through SetBurrowState, which
 * keeps the landing-target flag, the physics layer and the animator integer in step. When
 * _onlyAttackOnTrigger is set, DoUpdate does nothing, the gopher stays waist deep, and it fires
 * only from the shared trigger. Aiming works out a horizontal flight time, can lead the target by
 * its horizontal velocity, adds random spread, and passes the position and time to Ballistics. A
 * Stunned state change forces it to the surface, and swipes only damage it while it is stunned.
 */
namespace Playful.SuperLucky.Gameplay.Npc.Controllers {
    using UnityEngine;
    using Playful.Unity.Debug;
    using Playful.Unity.Physics;
    using Playful.Unity.Events;
    using Playful.Unity.Extensions;
    using Playful.SuperLucky.Gameplay.Player;
    using Playful.SuperLucky.Gameplay.Interactables;
    using Playful.SuperLucky.Interactions;
    using Playful.SuperLucky.EditorHelpers;

    public class NpcGopherController : NPCControllerElement {

        /// <summary>
        /// Values are cast to int for the animator, so their order (OnSurface 0, WaistDeep 1,
        /// Burrowed 2) must match the animator's integer parameter.
        /// </summary>
        public enum BurrowState {
            OnSurface,
            WaistDeep,
            Burrowed,
        }

        [Header("Targeting")]
        [SerializeField]
        private float _minDistanceToUnburrow = 6f;
        [SerializeField]
        private bool _leadTarget = true;
        [SerializeField, Tooltip("0 = no lead, 1 = full lead")]
        private float _leadPercentage = 1f;

        [SerializeField]
        private float _firstAttackDelay = 0.25f;
        [SerializeField]
        private float _attackInterval = 0.25f;
        [SerializeField]
        private float _attackWarningDuration = 0.5f;
        [SerializeField, Tooltip("The gopher will choose a random offset equal or below this range")]
        private float _randomOffsetFromTargetPosition = 1.5f;
        [Tooltip("Projectile tries to close in at this speed.")]
        [SerializeField]
        private float _projectileHorizontalSpeed = 15f;
        [Tooltip("Projectile will be sped up to at least close in at this speed for a moving target.")]
        [SerializeField]
        private float _minProjectileCloseInSpeed = 5f;

        [Header("Player Interaction")]
        [SerializeField]
        private float _stunDurationOnBurrow = 3f;

        [Header("Attack")]
        [SerializeField]
        private GameObject _projectilePrefab;
        [SerializeField]
        private Transform _launchAnchor;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)]
        private string _attackTrigger;
        [SerializeField]
        private bool _onlyAttackOnTrigger;
        /// <summary>
        /// Counts down only in UpdateWaistDeep, and an attack fires once it drops below zero.
        /// </summary>
        private float _timeUntilNextAttack;
        /// <summary>
        /// Makes the taunt play once per countdown; ScheduleNextAttack clears it.
        /// </summary>
        private bool _hasWarned;

        [Header("Animation")]
        [SerializeField]
        private Transform _burrowMound;
        [SerializeField]
        private float _rotationSpeed = 720f;

        private const float MaxProjectileSpeed = 1000f;
        /// <summary>
        /// The mound's world rotation, captured in Start and restored in every LateUpdate.
        /// </summary>
        private Quaternion _initialRotation = Quaternion.identity;

        [SerializeField]
        private string _burrowStateAnimInName = "BurrowState";
        /// <summary>
        /// If this hash is zero, SetBurrowState skips the animator.
        /// </summary>
        private int _burrowStateAnimIntId;

        /// <summary>
        /// Defaults to OnSurface, so the WaistDeep or Burrowed state that Start sets always passes
        /// the early return in SetBurrowState and applies layer and landing-target setup.
        /// </summary>
        private BurrowState _burrowState;
        private LandingTarget _landingTarget;

        private int _defaultLayer;
        private int _onlyCollidesWithBurrowLayer;

        private void Start() {


            this.Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
            this.Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteraction);
            this.Events.RegisterEventHandler<NPCStateChangedEvent>(OnNpcStateChange);

            SharedTrigger.Listen(this, AttackTarget, _attackTrigger);

            // Layers and the landing target must be resolved before the SetBurrowState call below,
            // which writes both.
            _defaultLayer = LayerMask.NameToLayer("Default");
            _onlyCollidesWithBurrowLayer = LayerMask.NameToLayer("OnlyCollidesWithBurrow");

            _landingTarget = GetComponent<LandingTarget>();
            _burrowStateAnimIntId = Animator.StringToHash(_burrowStateAnimInName);

            if (_burrowMound != null) {
                _initialRotation = _burrowMound.rotation;
            }

            // A trigger-only gopher stays waist deep for good, because DoUpdate returns early for
            // it.
            if (_onlyAttackOnTrigger) {
                SetBurrowState(BurrowState.WaistDeep);
            } else {
                SetBurrowState(BurrowState.Burrowed);
            }
        }

        /// <summary>
        /// Dying hides the mound, and being stunned pops the gopher onto the surface, where it can
        /// be swiped.
        /// </summary>
        private void OnNpcStateChange(NPCStateChangedEvent e) {
            if (e.NPC.State == NPCState.Dying) {
                if (_burrowMound != null) {
                    _burrowMound.gameObject.SetActive(false);
                }
            } else if (e.NPC.State == NPCState.Stunned) {
                SetBurrowState(BurrowState.OnSurface);
            }
        }

        /// <summary>
        /// A swipe only deals damage while the NPC is stunned; otherwise it is consumed without
        /// accepting damage.
        /// </summary>
        private void OnSwipeInteraction(SwipeInteractionEvent e) {
            if (NPC.IsStunned) {
                e.Accept();
                e.AcceptDamage();
            } else {
                e.Consume();
            }
        }

        private void OnBurrowInteraction(BurrowInteractionEvent e) {
            if (NPC.IsAlive) {
                NPC.StunFor(_stunDurationOnBurrow);
            }
        }

        private void ScheduleNextAttack(float delay) {
            _hasWarned = false;
            _timeUntilNextAttack = delay;
        }

        private void SetBurrowState(BurrowState state) {
            // The early return makes repeated per-frame calls cheap and avoids rewriting the layer
            // and animator.
            if (_burrowState == state) {
                return;
            }

            _burrowState = state;

            if (_landingTarget != null) {
                // A fully burrowed gopher cannot be used as a landing target.
                _landingTarget.IsValid = (state != BurrowState.Burrowed);
            }

            gameObject.layer = state == BurrowState.Burrowed ? _onlyCollidesWithBurrowLayer : _defaultLayer;

            if (_burrowStateAnimIntId == 0) {
                return;
            }

            NPC.Visual.Animator.SetInteger(_burrowStateAnimIntId, (int)state);
        }

        /// <summary>
        /// Flight time from horizontal distance alone, ignoring target motion: 12 units at max(15,
        /// 5) = 15 gives 0.8 s. NaN means there is no usable speed.
        /// </summary>
        private float GetTimeToTarget(Vector3 targetPosition) {
            var projectileCloseInSpeed = Mathf.Max(_projectileHorizontalSpeed, _minProjectileCloseInSpeed);
            if (projectileCloseInSpeed <= 0f) {
                return float.NaN;
            }

            var displacement = (targetPosition - transform.position);
            displacement.y = 0;
            var horizontalDistance = displacement.magnitude;
            return horizontalDistance / projectileCloseInSpeed;
        }

        /// <summary>
        /// Players are aimed at their head and led by their controller velocity. A non-player with
        /// no rigidbody, or a kinematic one, gets neither lead nor random spread, and neither does
        /// any target when _leadTarget is off.
        /// </summary>
        private void CalculateTargetPosition(GameObject target, out Vector3 targetPosition, out float timeToTarget) {
            targetPosition = target.transform.position;

            if (!_leadTarget) {
                timeToTarget = GetTimeToTarget(targetPosition);
                return;
            }

            Vector3 targetVelocity;

            var playerController = target.GetComponent<PlayerController>();
            if (playerController != null) {
                targetVelocity = playerController.Velocity;
                if (playerController.HeadTransform != null) {
                    targetPosition = playerController.HeadTransform.position;
                }
            } else {
                var targetRigidbody = target.GetComponent<Rigidbody>();
                if (targetRigidbody == null || targetRigidbody.isKinematic) {
                    timeToTarget = GetTimeToTarget(targetPosition);
                    return;
                }

                targetVelocity = targetRigidbody.velocity;
            }

            targetVelocity.y = 0;

            var displacement = targetPosition - transform.position;
            displacement.y = 0;

            var horizontalDistance = displacement.magnitude;
            // A target straight above or below gives NaN, so DoAttack skips firing.
            if (horizontalDistance <= 0f) {
                timeToTarget = float.NaN;
                return;
            }

            // The dot product is the target's speed away from the gopher, so it is subtracted from
            // the projectile speed to get the closing speed, which is floored at the minimum. At
            // 15 units with the target receding at 6: 15 − 6 = 9, so the time is about 1.67 s.
            // Receding at 12: 3 is floored to 5, so the time is 3 s.
            var speedTowardsTarget = Mathf.Max(_minProjectileCloseInSpeed, _projectileHorizontalSpeed - Vector3.Dot(displacement / horizontalDistance, targetVelocity));
            timeToTarget = horizontalDistance / speedTowardsTarget;

            // A _leadPercentage of 0.5 aims at the point halfway along the predicted drift.
            targetPosition += targetVelocity * timeToTarget * _leadPercentage;

            // Spread lies in the horizontal plane, in a random direction, with a length uniformly
            // between 0 and _randomOffsetFromTargetPosition.
            targetPosition += Vector3.ProjectOnPlane(Random.insideUnitSphere, Vector3.up).normalized *
                Random.Range(0f, _randomOffsetFromTargetPosition);
        }

        private void DoAttack(GameObject target) {
            if (target == null) {
                return;
            }

            if (_projectilePrefab == null || _launchAnchor == null) {
                DebugPlayful.LogError("NpcGopherController.DoAttack: Can't attack! Requires a projectile prefab and launch anchor!");
                return;
            }

            // The prefab is checked before instantiating, so a bad setup logs an error instead of
            // spawning and destroying an object.
            var projectileRigidbody = _projectilePrefab.GetComponent<Rigidbody>();
            if (projectileRigidbody == null || projectileRigidbody.isKinematic) {
                DebugPlayful.LogErrorFormat("NpcGopherController.DoAttack: Projectile prefab {0} must have a non-kinematic rigidbody to be launched!", _projectilePrefab);
                return;
            }

            Vector3 targetPosition;
            float timeToTarget;
            CalculateTargetPosition(target, out targetPosition, out timeToTarget);

            // Skipping here comes before TriggerAttack, so a shot that cannot be aimed plays no
            // attack animation.
            if (float.IsNaN(timeToTarget)) {
                return;
            }

            NPC.Visual.TriggerAttack();

            var projectile = Instantiate(_projectilePrefab, _launchAnchor.position, _launchAnchor.rotation);
            var projectileBody = projectile.GetComponent<Rigidbody>();
            if (projectileBody == null || projectileBody.isKinematic) {
                Destroy(projectile);
                return;
            }

            var projectileCollider = projectile.GetComponent<Collider>();
            if (projectileCollider != null) {
                var gopherCollider = GetComponent<Collider>();
                if (gopherCollider != null) {
                    // Stops the projectile from colliding with the gopher that launched it.
                    Physics.IgnoreCollision(projectileCollider, gopherCollider);
                }
            }

            // Gravity is passed as a positive magnitude, together with the flight time from aiming
            // and the speed cap.
            projectileBody.velocity = Ballistics.CalculateLaunchVelocity(projectileBody.position, targetPosition, -Physics.gravity.y, timeToTarget, MaxProjectileSpeed, true);
        }

        /// <summary>
        /// Only a player target can count as burrowed; any other target reports false.
        /// </summary>
        private bool IsTargetBurrowed() {
            if (NPC.Target == null) {
                return false;
            }

            var playerController = NPC.Target.GetComponent<PlayerController>();
            return playerController != null && playerController.IsBurrowing;
        }

        private bool IsTargetClose() {
            if (NPC.Target == null) {
                return false;
            }

            var displacement = NPC.Target.transform.position - transform.position;
            displacement.y = 0;
            // Compares squared distances: the default of 6 units means a horizontal squared
            // distance under 36.
            return displacement.sqrMagnitude < _minDistanceToUnburrow * _minDistanceToUnburrow;
        }

        /// <summary>
        /// When the target is burrowed, the gopher stays exposed. Otherwise it dives if the target
        /// is close, or rises to waist deep, with the countdown raised to at least the first-attack
        /// delay (for example 0.1 left becomes 0.25).
        /// </summary>
        private void UpdateOnSurface(float deltaTime) {
            if (IsTargetBurrowed()) {
                return;
            }

            if (IsTargetClose()) {
                SetBurrowState(BurrowState.Burrowed);
                return;
            }

            if (_timeUntilNextAttack < _firstAttackDelay) {
                ScheduleNextAttack(_firstAttackDelay);
            }

            SetBurrowState(BurrowState.WaistDeep);
        }

        private void UpdateWaistDeep(float deltaTime) {
            if (IsTargetBurrowed()) {
                SetBurrowState(BurrowState.OnSurface);
                return;
            }

            // The null check also guards the NPC.Target dereference further down this method.
            if (NPC.Target == null || IsTargetClose()) {
                SetBurrowState(BurrowState.Burrowed);
                return;
            }

            _timeUntilNextAttack -= deltaTime;
            if (_timeUntilNextAttack < 0f) {
                // Rescheduling before DoAttack keeps the interval even when DoAttack returns
                // early.
                ScheduleNextAttack(_attackInterval);
                DoAttack(NPC.Target);
            } else if (!_hasWarned && _timeUntilNextAttack < _attackWarningDuration) {
                _hasWarned = true;
                NPC.Visual.TriggerTaunt();
            }

            var displacement = NPC.Target.transform.position - transform.position;
            displacement.y = 0f;
            // Turns toward the target horizontally, at most _rotationSpeed degrees per second.
            NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, Quaternion.LookRotation(displacement), _rotationSpeed * deltaTime);
        }

        /// <summary>
        /// Shared-trigger callback: fires at once, ignoring the countdown and burrow state.
        /// </summary>
        private void AttackTarget() {
            DoAttack(NPC.Target);
        }

        /// <summary>
        /// With no target it stays hidden; it surfaces when the target burrows and rises with a
        /// fresh first-attack delay once the target leaves range.
        /// </summary>
        private void UpdateBurrowed(float deltaTime) {
            if (NPC.Target == null) {
                return;
            }

            if (IsTargetBurrowed()) {
                SetBurrowState(BurrowState.OnSurface);
                return;
            }

            if (!IsTargetClose()) {
                ScheduleNextAttack(_firstAttackDelay);
                SetBurrowState(BurrowState.WaistDeep);
            }
        }

        public override void DoUpdate(float deltaTime) {
            if (_onlyAttackOnTrigger) {
                return;
            }

            switch (_burrowState) {
                case BurrowState.OnSurface:
                    UpdateOnSurface(deltaTime);
                    break;
                case BurrowState.WaistDeep:
                    UpdateWaistDeep(deltaTime);
                    break;
                case BurrowState.Burrowed:
                    UpdateBurrowed(deltaTime);
                    break;
            }
        }

        // Avoid Camera jitter due to wobbling moundliness
        private void LateUpdate() {
            // Restores the rotation saved in Start, overriding any change made during the frame's
            // updates.
            if (_burrowMound != null) {
                _burrowMound.rotation = _initialRotation;
            }
        }
    }
}
