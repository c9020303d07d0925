/*
 * Drives a boss projectile through its life. SetTargetPosition starts an arc up to a hover point
 * above the target, then a turn to face down, then a physics drop. After that the projectile
 * explodes on contact, bounces and runs a fuse, or explodes on a timer. A swipe can send it arcing
 * back to a return target, where it explodes and notifies that target's action controller.
 * SwitchRoutine makes sure only one of these coroutines runs at a time. Splode is the single exit:
 * it deals optional damage, plays the effect and destroys the object. A detached ground indicator
 * shows where the drop will land.
 */
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Sequences;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{

    public class BossProjectileFalling : Element
    {
        [SerializeField]
        public Transform Target;

        [SerializeField]
        private float _hoverHeight = 10.0f;

        [SerializeField]
        private float _arcHeight = 5.0f;

        [SerializeField]
        private float _travelDuration = 2.0f;

        [SerializeField]
        private float _hoverDuration = 0.5f;

        [SerializeField]
        private float _splodeDuration = 4.0f;

        [SerializeField]
        private float _dropSpeed = 10.0f;

        [SerializeField]
        private float _damageRadius = 3.0f;

        [SerializeField]
        private EffectData _splodeEffect;

        [SerializeField]
        private float _bounceSpeed = 5.0f;

        [SerializeField]
        private float _splodeDurationAfterBouncing = 2.0f;


        [SerializeField]
        private bool _canBounce = false;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private string _tumbleTrigger = "Tumble";

        [SerializeField]
        private int _flashes = 3;

        [SerializeField]
        private int _urgentFlashes = 3;

        [SerializeField]
        private bool _canSwipeBack = false;

        [SerializeField]
        private float _swipeBackDuration = 1.0f;

        [SerializeField]
        private float _swipeBackArcHeight = 5.0f;

        [SerializeField]
        private bool _useInitialYPositionForTarget = false;

        [SerializeField]
        private bool _randomizeSwipeBack = false;
        /// <summary>
        /// Used two ways: as ±0.5 seconds on the swipe duration, and as a factor of 0.5 to 2 on the
        /// arc height.
        /// </summary>
        private const float _rndSwipeMod = 0.5f;

        [SerializeField]
        private string _returnAnchorName;

        [SerializeField]
        private string _responseOnReturn = "on_projectile_damage";

        [SerializeField]
        private string _splodeWarningTrigger;

        [SerializeField]
        private float _splodeWarningDuration = 0.5f;

        [SerializeField]
        private float _splodeFlashWarningDuration = 1.0f;

        [SerializeField]
        private bool _damagesWhenFizzled = false;

        [SerializeField]
        private bool _splodeOnContact = true;

        [SerializeField]
        private bool _startFuseOnSpawn = false;

        [SerializeField]
        private GameObject _warningIndicator;

        [SerializeField]
        private string _warningIndicatorWarningTrigger = "Action";
        
        [SerializeField]
        private Animator _warningIndicatorAnimator;

        /// <summary>
        /// _targetPosition and _hoverPosition are set together. The attack arc ends at
        /// _hoverPosition, while the speed override measures distance to _targetPosition.
        /// </summary>
        private Vector3 _targetPosition;
        private Vector3 _hoverPosition;

        private Vector3 _initialPosition;
        private Vector3 _lastPosition;
        private float _speedOverride;

        private Rigidbody _body;
        private Coroutine _activeRoutine;

        /// <summary>
        /// Makes Splode run at most once, whichever of the collision, timer, fuse, return or Fizzle
        /// paths reaches it first.
        /// </summary>
        private bool _sploded = false;

        private bool _swiped = false;
        private bool _bounced = false;

        private bool _shouldWarn = false;

        private bool _returning = false;
        private Transform _returnTarget;

        /// <summary>
        /// Set only when a warning indicator exists. LateUpdate, its only user, returns early when
        /// there is no indicator.
        /// </summary>
        private int _traceLayer;

        public void SetSpeedOverride(float speed)
        {
            _speedOverride = speed;
        }

        /// <summary>
        /// The indicator is detached from this object in Start, so it has to be destroyed
        /// explicitly here.
        /// </summary>
        private void OnDestroy()
        {
            if (_warningIndicator != null)
            {
                Destroy(_warningIndicator);
            }
        }

        void Start()
        {
            // Every swipe event reaches this handler; OnSwipeEvent decides whether this projectile
            // reacts to it.
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeEvent);
            if (_warningIndicator != null)
            {
                // The downward raycast skips the Projectile layer so the indicator lands on the
                // ground and not on this projectile.
                _traceLayer = ~(1 << LayerMask.NameToLayer("Projectile"));
                _warningIndicator.SetActive(false);
                // Unparenting keeps the indicator level and still while the projectile spins. The
                // scale is the damage diameter, so a radius of 3 gives 6.
                _warningIndicator.transform.parent = null;
                _warningIndicator.transform.localScale = Vector3.one * (_damageRadius * 2.0f);
                _warningIndicator.transform.localRotation = Quaternion.identity;
            }

            if (Target != null)
            {
                SetReturnTarget(Target);
            }

            if (_body == null)
            {
                _body = GetComponent<Rigidbody>();
            }

            // When the fuse starts on spawn, the bounce countdown begins at once. A later first
            // bounce still starts a fresh countdown because _bounced is still false.
            if (_startFuseOnSpawn)
            {
                SwitchRoutine(BounceRoutine());
            }
        }

        /// <summary>
        /// Only the first swipe counts, and only if swiping back is enabled. Accepting the event
        /// before switching cancels whatever routine was running, including the drop timer.
        /// </summary>
        void OnSwipeEvent(SwipeInteractionEvent e)
        {
            if (_canSwipeBack == false || _swiped == true)
            {
                return;
            }

            e.Accept();

            _swiped = true;
            SwitchRoutine(ReturnAnimationRoutine());
        }

        public void SetReturnTarget(Transform target)
        {
            _returnTarget = target;
        }

        IEnumerator ReturnAnimationRoutine()
        {
            // A named anchor replaces any earlier return target with a random transform registered
            // under that name. If nothing is registered, the earlier target is kept.
            if (string.IsNullOrEmpty(_returnAnchorName) == false)
            {
                List<MappedTransform> existing = MappedTransformDictionary.GetExistingList(_returnAnchorName);
                if (existing != null)
                {
                    MappedTransform foundChoice = HelperFunctions.RandomSample<MappedTransform>(existing);
                    if (foundChoice != null)
                    {
                        _returnTarget = foundChoice.transform;
                    }
                }
            }

            if (_returnTarget == null)
            {
                yield break;
            }

            // Set before the flight, so OnCollisionEnter stops bouncing or exploding while the
            // projectile flies back.
            _returning = true;

            _body.isKinematic = true;
            _lastPosition = _initialPosition = transform.position;
            // Both positions are set to the return target because GetAnimationPosition ends the
            // arc at _hoverPosition.
            _targetPosition = _hoverPosition = _returnTarget.position;
            float startTime = Time.time;

            float finalSwipeDuration = _swipeBackDuration;
            float finalSwipeArcHeight = _swipeBackArcHeight;
            if (_randomizeSwipeBack)
            {
                finalSwipeDuration = Random.Range(_swipeBackDuration - _rndSwipeMod, _swipeBackDuration + _rndSwipeMod);
                finalSwipeArcHeight = Random.Range(_swipeBackArcHeight * _rndSwipeMod, _swipeBackArcHeight / _rndSwipeMod);
            }

            float endTime = startTime + finalSwipeDuration;
            while (Time.time < endTime)
            {
                Vector3 newPosition = GetAnimationPosition((Time.time - startTime) / finalSwipeDuration, finalSwipeArcHeight);

                Vector3 positionOffset = newPosition - _lastPosition;
                // Facing is updated only on real movement, because LookRotation needs a non-zero
                // direction. _lastPosition holds the last point where the facing changed.
                if (!Mathf.Approximately(positionOffset.sqrMagnitude, 0.0f))
                {
                    transform.rotation = Quaternion.LookRotation(positionOffset);
                    _lastPosition = newPosition;
                }
                
                transform.position = newPosition;
                yield return null;
            }


            // The controller is looked for on the target and its parents first, then a proxy on
            // the target itself. The projectile explodes with damage either way.
            if (_returnTarget != null)
            {
                AnimationActionController actionController = _returnTarget.GetComponentInParent<AnimationActionController>();
                if (actionController != null)
                {
                    actionController.RespondTo(_responseOnReturn);
                }
                else
                {
                    AnimationActionControllerProxy actionControllerProxy = _returnTarget.GetComponent<AnimationActionControllerProxy>();
                    if (actionControllerProxy != null)
                    {
                        actionControllerProxy.RespondTo(_responseOnReturn);
                    }
                }
            }

            Splode();
        }

        IEnumerator AttackAnimationRoutine()
        {
            if (_body == null)
            {
                _body = GetComponent<Rigidbody>();
            }

            _lastPosition = _initialPosition = transform.position;
            _body.isKinematic = true;

            // Waits one frame before timing starts, so the first frame after the routine starts is
            // not counted in the flight.
            yield return null;

            float startTime = Time.time;
            float realDuration = _travelDuration;
            if (_speedOverride > 0.0f)
            {
                Vector3 direction = _targetPosition - _initialPosition;
                // With the speed override, the duration follows distance. For 20 units at speed 10
                // the flight takes 2 seconds. The distance is measured to the target point, not to
                // the hover point.
                realDuration = direction.magnitude / _speedOverride;
            }

            float endTime = startTime + realDuration;
            while (Time.time < endTime)
            {
                Vector3 newPosition = GetAnimationPosition((Time.time - startTime) / realDuration, _arcHeight);

                Vector3 positionOffset = newPosition - _lastPosition;
                if (!Mathf.Approximately(positionOffset.sqrMagnitude, 0.0f))
                {
                    transform.rotation = Quaternion.LookRotation(positionOffset);
                    _lastPosition = newPosition;
                }

                transform.position = newPosition;
                yield return null;
            }

            Quaternion initialRotation = transform.rotation;
            startTime = Time.time;
            endTime = startTime + _hoverDuration;
            // The projectile's forward axis points straight down, and its up axis points along the
            // horizontal direction of travel.
            Quaternion targetRotation = Quaternion.LookRotation(Vector3.down, _hoverPosition - _initialPosition);

            if (_animator != null && !string.IsNullOrEmpty(_tumbleTrigger))
            {
                _animator.SetTrigger(_tumbleTrigger);
            }

            // From here on LateUpdate places the warning indicator, unless a swipe has happened.
            // The tween grows the indicator to the damage diameter.
            _shouldWarn = true;
            if (_warningIndicator != null)
            {
                ScaleTo.PlayTween(_warningIndicator.transform, Vector3.one * (_damageRadius * 2.0f), 0.01f, 1.2f, 0.35f, true, false, false);
            }

            // With a hover duration of zero, both the turn and the final snap to the downward
            // rotation are skipped, so the projectile keeps its flight facing.
            if (_hoverDuration > 0.0f)
            {
                while (Time.time < endTime)
                {
                    // rotate to face down while hovering.
                    transform.rotation = Quaternion.Lerp(initialRotation, targetRotation, (Time.time - startTime) / _hoverDuration);
                    yield return null;
                }
            }

            if (_warningIndicatorAnimator != null && !string.IsNullOrEmpty(_warningIndicatorWarningTrigger))
            {
                _warningIndicatorAnimator.SetTrigger(_warningIndicatorWarningTrigger);
            }

            // Physics takes over here. A collision from now on may explode or bounce the
            // projectile before the timer below ends.
            _body.isKinematic = false;

            _body.velocity = Vector3.down * _dropSpeed;

            if (_hoverDuration > 0.0f)
            {
                transform.rotation = targetRotation;
            }

            // If a bounce starts first, SwitchRoutine stops this routine and the timer never
            // reaches Splode.
            if (_splodeDuration > 0.0f)
            {
                yield return new WaitForSeconds(_splodeDuration);
            }

            Splode();
        }

        IEnumerator BounceRoutine()
        {
            FlashColorController flashColors = GetComponent<FlashColorController>();
            if (_animator != null && !string.IsNullOrEmpty(_splodeWarningTrigger))
            {
                // The warning animation fires _splodeWarningDuration seconds before the fuse ends.
                // With a fuse of 2 and a warning of 0.5, it fires at 1.5 seconds.
                HelperFunctions.DelayAction(this,
                    () => {
                _animator.SetTrigger(_splodeWarningTrigger);
                }, _splodeDurationAfterBouncing - _splodeWarningDuration);
            }

            if (flashColors != null)
            {
                if (_flashes > 0)
                {
                    // The fuse is split into normal flashes and then urgent flashes. With a fuse
                    // of 2, a flash window of 1 and 3 flashes of each kind, flashes come every 1/3
                    // second for the first second and again for the last second, for 2 seconds in
                    // total.
                    float flashDur = (_splodeDurationAfterBouncing - _splodeFlashWarningDuration) / _flashes;
                    for (int i = 0; i < _flashes; ++i)
                    {
                        flashColors.FlashColor();
                        yield return new WaitForSeconds(flashDur);
                    }
                }
                else
                {
                    yield return new WaitForSeconds(_splodeDurationAfterBouncing - _splodeFlashWarningDuration);
                }

                if (_urgentFlashes > 0)
                {
                    float flashDur = (_splodeFlashWarningDuration) / _urgentFlashes;
                    for (int i = 1; i <= _urgentFlashes; ++i)
                    {
                        flashColors.FlashColor();
                        yield return new WaitForSeconds(flashDur);
                    }
                }
                else
                {
                    yield return new WaitForSeconds(_splodeFlashWarningDuration);
                }

            }
            else
            {
                yield return new WaitForSeconds(_splodeDurationAfterBouncing);
            }

            Splode();
        }

        /// <summary>
        /// Stops the current routine before starting the new one, so the attack, bounce and return
        /// phases never run at the same time.
        /// </summary>
        private void SwitchRoutine(IEnumerator routine)
        {
            if (_activeRoutine != null)
            {
                StopCoroutine(_activeRoutine);
            }

            _activeRoutine = StartCoroutine(routine);
        }

        public void SetTargetPosition(Vector3 position)
        {
            // Keeps the projectile's current height, so the arc and hover are measured from that
            // height and not from the ground point.
            if (_useInitialYPositionForTarget)
            {
                position.y = transform.position.y;
            }

            _targetPosition = position;
            // A target at (4, 0, 6) with a hover height of 10 gives a hover point of (4, 10, 6).
            _hoverPosition = _targetPosition + Vector3.up * _hoverHeight;
            SwitchRoutine(AttackAnimationRoutine());
        }

        Vector3 GetAnimationPosition(float ratio, float arcHeight)
        {
            // A straight lerp plus a sine hump. At ratio 0.5 with an arc height of 5, the point is
            // the midpoint raised by 5 units. At ratios 0 and 1 the hump is zero.
            return Vector3.Lerp(_initialPosition, _hoverPosition, ratio) + Vector3.up * (Mathf.Sin(ratio * Mathf.PI) * arcHeight);
        }

        private void Splode(bool dealDamage = true)
        {
            if (_sploded == true)
            {
                return; // shouldn't happen but just in case.
            }

            _sploded = true;

            if (dealDamage)
            {
                HelperFunctions.DamageInRadius(gameObject, _damageRadius, true, DamageType.Default);
            }

            if (_splodeEffect != null)
            {
                _splodeEffect.DoEffects(transform.position, transform.rotation);
            }

            // Destroying the object also ends any coroutine it is running, and OnDestroy removes
            // the indicator.
            Destroy(gameObject);
        }

        /// <summary>
        /// Ends the projectile with the same effect and destruction as an explosion, but deals
        /// damage only if _damagesWhenFizzled is set.
        /// </summary>
        public void Fizzle()
        {
            Splode(_damagesWhenFizzled);
        }

        void OnCollisionEnter()
        {
            if (_returning)
            {
                return;
            }

            if (_canBounce)
            {
                // Each contact resets the vertical velocity, so the bounce height does not depend
                // on how hard the projectile hit.
                _body.velocity = Vector3.up * _bounceSpeed;

                if (_bounced == false) // no matter how many times or how hard the orb is bounced, it should splode after a while.
                {
                    _bounced = true;
                    SwitchRoutine(BounceRoutine());
                }
            }
            else
            {
                if (_splodeOnContact)
                {
                    Splode();
                }
            }    
        }

        /// <summary>
        /// Runs after movement, so the indicator matches this frame's position. The ray reaches 100
        /// units down and ignores triggers, and the indicator is hidden when nothing is hit.
        /// </summary>
        void LateUpdate()
        {
            if (_warningIndicator == null)
            {
                return;
            }

            if (_shouldWarn && !_swiped)
            {
                RaycastHit hit;
                if (UnityEngine.Physics.Raycast(transform.position, Vector3.down, out hit, 100.0f, _traceLayer, QueryTriggerInteraction.Ignore))
                {
                    _warningIndicator.SetActive(true);
                    _warningIndicator.transform.position = hit.point;
                }
                else
                {
                    _warningIndicator.SetActive(false);
                }
            }
            else
            {
                _warningIndicator.SetActive(false);
            }
        }
    }
}
