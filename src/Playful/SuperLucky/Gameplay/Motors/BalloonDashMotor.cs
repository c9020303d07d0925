/*
 * Flies a rigidbody as a balloon. Input sets a boost flag and a stick value, and a boost press can
 * give an upward and sideways kick with a cooldown. Each ApplyMotor call rebuilds the velocity
 * from gravity, a pull back toward the starting line, air resistance and hard speed caps, then
 * leans the body toward a target rotation. OnMotorEnabled caches the rigidbody and start pose, and
 * while the body is missing or kinematic both ApplyMotor and EvaluateBoost do nothing. Start
 * scales the tuning by the object's x scale.
 */
using System.Runtime.CompilerServices;
using Playful.SuperLucky.Gameplay.Minigames.BalloonDash;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Motors
{
    public class BalloonDashMotor : Motor
    {
        #region Components, References, & Cached values

        [SerializeField]
        private ParticleSystem _fireTrail;
        
        [SerializeField]
        private ParticleSystem _fireBurst;
        
        [SerializeField]
        private Animator _animator;
        
        /// <summary>
        /// Time.time of the last instant boost, used for the cooldown.
        /// </summary>
        private float _lastJump;
        private Rigidbody _body;
        private Vector3 _startPosition;

        private Quaternion _desiredRotation;
        private Quaternion _initialRotation;

        /// <summary>
        /// Velocity from the last ApplyMotor call. EvaluateBoost reads it to drive the descending
        /// animation.
        /// </summary>
        private Vector3 _previousVelocity;
        private float _lastStick;
        private bool _boostPressed;
        /// <summary>
        /// When set, input is ignored, the lean gives way to the initial rotation, and the sideways
        /// resistance target drops its x part.
        /// </summary>
        private bool _disembarking;

        #endregion

        #region Tweakable settings

        #region Balance Tweaks

        [SerializeField]
        private float _gravity = -2;

        [SerializeField]
        private float _forwardAcceleration = 2;

        [SerializeField]
        private float _upwardsAccelerationOnButtonPress = 2.5f;
        
        /// <summary>
        /// When true, boost is a one-off velocity kick in EvaluateBoost. When false, it is added on
        /// every ApplyMotor while held, scaled by deltaTime.
        /// </summary>
        [SerializeField]
        private bool _upwardsAccelerationIsInstant = true;

        [SerializeField]
        private float _translationalAirResistanceAcceleration = 4;

        [SerializeField]
        private float _inputRotation = 15f;

        [SerializeField]
        private float _positionalCorrectionAcceleration = 6;

        [SerializeField]
        private float _rotationalCorrectionSpeed = 45f;

        #endregion

        #region Physical Limits

        [SerializeField]
        private float _resistanceHorizontalSpeed = 3;

        [SerializeField]
        private float _resistanceVerticalSpeed = 4;

        [SerializeField]
        private float _maximumHorizontalSpeed = 6;

        /// <summary>
        /// Negative, because it is the lower bound for vertical speed in GetClampedVelocity.
        /// </summary>
        [SerializeField]
        private float _maximumFallSpeed = -6;

        [SerializeField]
        private float _maximumRiseSpeed = 6;

        #endregion

        #region Player Feedback

        [SerializeField]
        private float _jumpCooldown = 0.1f;

        [SerializeField]
        private string _descendingAnimBool = "Descend";

        [SerializeField]
        private string _ascendAnimTrigger = "Ascend";

        #endregion

        #endregion

        #region Animation Values

        /// <summary>
        /// Unlike the speed limits, this is not scaled in Start.
        /// </summary>
        private float _descendingVelocityThreshold = -1f;

        #endregion

        #region Input Values

        private Vector2 _leftStick;

        #endregion

        #region Unity Events/Updates

        private void Start()
        {
            //Painful scale compensation to achieve proper speed effect.
            float scale = transform.localScale.x;
            // Example: with x scale 2, gravity -2 becomes -4 and the horizontal cap 6 becomes 12.
            // Resistance speeds and the resistance and correction rates keep their values.
            _gravity *= scale;
            _forwardAcceleration *= scale;
            _upwardsAccelerationOnButtonPress *= scale;
            _maximumHorizontalSpeed *= scale;
            _maximumFallSpeed *= scale;
            _maximumRiseSpeed *= scale;
        }

        #endregion

        #region Public Functions

        public override void OnMotorEnabled()
        {
            _startPosition = transform.position;

            _desiredRotation = transform.rotation;

            _initialRotation = transform.rotation;
            // The rigidbody is cached only here, so the motor stays inert until it is enabled.
            _body = GetComponent<Rigidbody>();

            _body.isKinematic = false;
        }

        public override void OnMotorDisabled()
        {
        }

        public override bool ApplyMotor()
        {
            // Returns false on every path.
            if (_body == null || _body.isKinematic)
                return false;

            Vector3 velocity = _body.velocity;
            // Despite its name, this holds the horizontal velocity.
            Vector3 horizontalAcceleration = velocity;
            horizontalAcceleration.y = 0f;

            //Core logic:
            //#1 Bring back to baseline - xy
            Quaternion directionRotation = Quaternion.Inverse(_desiredRotation);
            // Moves the position into the desired rotation's frame, swaps in the start's local x,
            // and maps back. Only the offset along that local x axis is corrected, and any
            // vertical part is dropped when velocity.y is overwritten below.
            Vector3 neutralPosition = directionRotation * transform.position;
            neutralPosition.x = (directionRotation * _startPosition).x;
            neutralPosition = _desiredRotation * neutralPosition;

            // Example: 1 unit off the line with rate 6 at 60 fps adds 0.1 units/s toward it each
            // frame.
            Vector3 correctiveAcceleration = (neutralPosition - transform.position) * _positionalCorrectionAcceleration;
            horizontalAcceleration += correctiveAcceleration * Time.deltaTime;

            //#2 Air resistance - xy
            if (horizontalAcceleration.sqrMagnitude > _resistanceHorizontalSpeed * _resistanceHorizontalSpeed)
            {
                // Only speeds over the limit are eased down toward it. Speed 5 with rate 4 and a
                // 0.02 s frame gives 4.92.
                Vector3 target = horizontalAcceleration.normalized * _resistanceHorizontalSpeed;
                if (_disembarking)
                {
                    target.x = 0f;
                }
                
                horizontalAcceleration = Vector3.MoveTowards(horizontalAcceleration, target, _translationalAirResistanceAcceleration * Time.deltaTime);
            }

            //#3 Acceleration - y
            float verticalAcceleration = velocity.y;
            verticalAcceleration += _gravity * Time.deltaTime;

            //Ascend or descend
            bool firePressed = false;
            if (!_upwardsAccelerationIsInstant
                && _boostPressed)
            {
                firePressed = true;
                verticalAcceleration += _upwardsAccelerationOnButtonPress * Time.deltaTime;
            }
            
            // The trail emits only in held-boost mode while boost is pressed. In instant mode it
            // is switched off on every call.
            if (_fireTrail != null)
            {
                var emission = _fireTrail.emission;
                emission.enabled = firePressed;
            }

            //#4 Air Resistance - y
            if (Mathf.Abs(verticalAcceleration) > _resistanceVerticalSpeed)
            {
                // Sign keeps the target on the same side, so -5 eases toward -4.
                float target = Mathf.Sign(verticalAcceleration) * _resistanceVerticalSpeed;
                verticalAcceleration = Mathf.MoveTowards(verticalAcceleration, target, _translationalAirResistanceAcceleration * Time.deltaTime);
            }

            //#5 Clamp max speeds
            velocity = horizontalAcceleration;
            velocity.y = verticalAcceleration;

            // Resistance only eases speeds toward 3 and 4, while these caps cut anything past the
            // maximums at once.
            velocity = GetClampedVelocity(velocity);

            _body.velocity = _previousVelocity = velocity;

            //#5b Apply Rotation
            Quaternion desiredWithLean;
            if (_disembarking)
                desiredWithLean = _initialRotation;
            else
            {
                desiredWithLean = _desiredRotation;
                // Post-multiplying turns about the body's own right axis, so a stick x of 1 gives
                // a 15 degree lean.
                desiredWithLean *= Quaternion.AngleAxis(_leftStick.x * _inputRotation, Vector3.right);
            }


            if (Mathf.Abs(_leftStick.x) > 0.1f)
                _lastStick = _leftStick.x;

            
            // Turns at most 45 degrees per second toward the target.
            _body.MoveRotation(Quaternion.RotateTowards(_body.rotation, desiredWithLean, _rotationalCorrectionSpeed * Time.deltaTime));

            return false;
        }

        public void Lock()
        {
            // A kinematic body makes ApplyMotor and EvaluateBoost return early until
            // OnMotorEnabled clears the flag.
            _body.isKinematic = true;
        }
        #endregion
        
        #region Input & Boost
        
        public override void EvaluateInput()
        {
            // While disembarking, the last boost and stick values are kept.
            if (!_disembarking)
            {
                _boostPressed = PlayerController.Instance.Input.JumpDown;
                _leftStick = PlayerController.Instance.Input.WorldSpaceInput;
                EvaluateBoost();
            }
        }
        
        #endregion

        #region Private Functions

        private void EvaluateBoost()
        {
            if (_body == null || _body.isKinematic)
                return;

            Vector3 acceleration = _body.velocity;
            // Sideways push along the desired forward axis, scaled by the stick's x.
            Vector3 forwardVector = _desiredRotation * Vector3.forward * _leftStick.x;

            // A press within _jumpCooldown of the last kick falls through to the else branch, so
            // with 0.1 s there is at most one kick per 0.1 s.
            if (_upwardsAccelerationIsInstant && 
                _boostPressed &&
                Time.time > _lastJump + _jumpCooldown)
            {
                _lastJump = Time.time;
                acceleration += Vector3.up * _upwardsAccelerationOnButtonPress;
                acceleration += forwardVector * _forwardAcceleration;
                
                _body.velocity = GetClampedVelocity(acceleration);

                if (_animator != null)
                    _animator.SetTrigger(_ascendAnimTrigger);
                if (_fireBurst != null)
                    _fireBurst.Play();
            }
            else
            {
                // Without a kick, the stick still adds a tenth of its forward vector to the
                // velocity on every call.
                acceleration += forwardVector * 0.1f; //.1f acceleration 'normal speed when not boosting'
                _body.velocity = GetClampedVelocity(acceleration);
            }

            if (_animator != null)
            {
                // Uses the velocity from the previous ApplyMotor, not the one just set.
                _animator.SetBool(_descendingAnimBool, _previousVelocity.y < _descendingVelocityThreshold);
            }
        }

        private Vector3 GetClampedVelocity(Vector3 velocity)
        {
            Vector3 clampedHorizontal = velocity;
            clampedHorizontal.y = 0f;

            // Horizontal speed keeps its direction and has its magnitude capped. Vertical speed is
            // clamped on its own between the fall and rise limits.
            clampedHorizontal = Vector3.ClampMagnitude(clampedHorizontal, _maximumHorizontalSpeed);

            float clampedVertical = velocity.y;
            clampedVertical = Mathf.Clamp(clampedVertical, _maximumFallSpeed, _maximumRiseSpeed);

            clampedHorizontal.y = clampedVertical;
            return clampedHorizontal;
        }

        #endregion
    }
}
