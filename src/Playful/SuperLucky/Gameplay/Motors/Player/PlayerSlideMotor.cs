using Playful.SuperLucky.Gameplay.Player;
using System.Collections.Generic;
using Playful.Events;
using Playful.Unity.Audio;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{
    /// <summary>
    /// Slide state motor: keeps its own velocity along the ground plane, adds slope acceleration,
    /// applies drag and speed caps, then pushes the result to the controller every ApplyMotor call.
    /// </summary>
    public class PlayerSlideMotor : PlayerMotor
    {
        [Header("Slide Movement Properties")]
        [Tooltip("Speed set when entering slide from another state")]
        [SerializeField] float _slideStartSpeed = 15;   // How much speed slide starts with

        // When we are in a slide, we will take the normal of the ground we are on and align ourselves with it. On slopes, this means we will "fly" off of transitions from positive to negative and vice versa, making us go much higher in the air (jumping, but with a direction). As seen in Alto's Odyssey but with slopes.
        [Tooltip("Minimum speed to remain in slide state")]
        [SerializeField] float _terminationSlideSpeed = 8.3f;    // If we're slower than this speed and we exit the barrel, we will exit the slide state
        [Tooltip("Maximum speed allowed while sliding")]
        [SerializeField] float _maxSlideSpeed = 25;
        [SerializeField] float _slideDampBeginSpeed = 30;    // When we go faster than this, we will start slowing
        [SerializeField] float _slideDampRate = 5;    // The rate at which we slow
        [SerializeField] float _minimumSpeedToTurn = 5;    // Minimum speed while air strafing to turn the player without slowing down
        [SerializeField] float _maximumSpeedToTurn = 20;   // The speed at which we'll only be able to turn at the slowest possible speed
        [SerializeField] float _turnSpeedAtMaximumSpeed = 360;   // We'll turn at this speed when we're going the maximum speed
        [Tooltip("How quickly the player slows down while sliding on the ground (Higher number = slows faster)")]
        [SerializeField] float _drag = 4;  // Slows player

        [SerializeField] float _slopeToStayInSlide = 0.7f; // Won't stay in slide if on a slope more horizontal than this (dot between normal and y-axis)
        [SerializeField, Tooltip("How much vertical velocity (relative to the surface) goes into the initial slide speed")]
        float _divingVelocityMultiplier = 1.28f; // So the player doesn't feel sluggish because of the gravity-induced slow fall

        [SerializeField] float _cooldown = 0.3f;    // How long until player can slide again

        /// <summary>
        /// Exit checks also measure this from the last landing, so a slide that touches down late
        /// still gets this grace period.
        /// </summary>
        float _minTimeBeforeExitingSlide = 0.3f; // This much time must pass at least before we can exit. Having this time will allow the slide to be primed in the sky before activating it
        private float _lastSlideEndTime = 0;    // Last time we exited a slide

        private float _timeLastBecameGrounded = -1f;

        bool _jumpRequested = false;

        private float _slideStartedTime = 0;

        private Vector3 _slopeNormal;

        private const float _slopeAccelMultiplier = 60;
        private const float _slopeNormalExponent = 6f;

        private Vector3 _acceleration;

        private const float _maxAccelerationMagnitude = 33;

        private Vector3 _jerk;

        private Vector3 _velocity;

        [SerializeField, Tooltip("Parameter for acceleration / turnspeed")]
        float _airSharpnessSlideFall = 18;

        // Raycast distances
        private const float _groundOffset = 0.25f; // so that raycast does not hit self .. its a bad hack

        // Wall check
        private const float _wallRayCheckVerticalOffset = 0.2f;
        private const float _wallRayCheckDist = 1f; // Used to detect walls

        // Time not moving forward exploit
        private const float _timeNotMovingBeforeExit = 0.5f; // Can't not move forward continuously for this long before exiting
        /// <summary>
        /// A negative value means the stall timer is not running; the first stalled frame stores
        /// Time.time in it and later frames add deltaTime to that.
        /// </summary>
        private float _timeNotMoving = -1f; // Keeps track of how long we've not been moving forward, -1 means we are still initializing
        private const float _inputMagNeededToAvoidAdditionalDrag = 0.75f;  // input magnitude we need to hit to get to avoid additional drag

        private Vector3 _gravityNormal = Vector3.up;    // We can eventually change this

        private RaycastHit[] _wallRayResults = new RaycastHit[1]; // Used to reduce garbage

        [SerializeField]
        private List<ParticleSystem> _slideParticleSystems = null;

        private const string _slideStopAudioEvent = "Lucky_Slide_Lp_Stop";
        private const string _slidePlayAudioEvent = "Lucky_Slide_Lp_Play";
        private const string _slideSpeedAudioRtpc = "RTPC_Player_Speed";
        private const float _audioRtcpSpeedRange = 100;
        private const string _playerSlideRumbleLoopPath = "RumbleProfiles/PlayerSlide";
        private RumbleProfile _playerSlideRumbleLoop;
        private const string _slideAngularVelocityAudioRtpc = "RTPC_Player_Angular_Velocity";
        private bool _isSlideRumblePlaying;

        public PlayerSlideMotor() : base()
        {
        }

        public override void Start()
        {
            base.Start();
      
            // The rumble helper returns early while this is null, so a missing resource only
            // silences rumble.
            _playerSlideRumbleLoop = Resources.Load<RumbleProfile>(_playerSlideRumbleLoopPath);
        }

        public override void OnMotorEnabled()
        {
            Controller.VisualController.SetAnimBool("Sliding", true);

            EffectUtil.PlayEffectAt(this, _slidePlayAudioEvent, transform.position, true);

            _slopeNormal = Controller.GroundTracker.GroundNormal;

            Controller.SlidePrimed = false;

            ParticleSystem ps = Controller.VisualController.SmokeTrail;
            ps.Stop();
            _timeNotMoving = -1;

            // The slide starts at a fixed speed along the last non-minimal input, whatever the
            // speed before entering. With zero input the start velocity is zero.
            _velocity = Controller.Input.LastNonMinimalWorldspaceInput.normalized * _slideStartSpeed;

            if (Controller.LastControllerState == PlayerControllerState.Diving)
            {
                // With the defaults, entering from a dive gives 15 * 1.28 = 19.2 units per second.
                _velocity *= _divingVelocityMultiplier;
            }

            foreach (ParticleSystem system in _slideParticleSystems)
            {
                system.gameObject.SetActive(true);
                system.Play();
            }

            Controller.VisualController.SetExtendedTrailRendererActive(true);

            _acceleration = Vector3.zero;
            _slideStartedTime = Time.time;

            ChangeSlideRumbleLoopState(true);

            // The base call comes last, after the slide velocity and start time are set.
            base.OnMotorEnabled();
        }

        private void Update()
        {
            // Priming is cleared on enable and only set here, so after the first set this method
            // does nothing until the next slide starts.
            if (Controller.SlidePrimed)
            {
                return;
            }
            // Primed by a burrow release, or by being airborne over sloped ground while not
            // already sliding.
            if (Controller.Input.BurrowReleased || (Controller.MoveState == PlayerMoveState.InAir && !Controller.GroundTracker.OnLevelGround && Controller.ControllerState != PlayerControllerState.Sliding))
            {
                Controller.SlidePrimed = true;
            }
        }

        public override void OnMotorDisabled()
        {
            Controller.VisualController.SetAnimBool("Sliding", false);

            _lastSlideEndTime = Time.time;

            ParticleSystem ps = Controller.VisualController.SmokeTrail;
            ps.Play();
            Controller.VisualController.SetExtendedTrailRendererActive(false);

            foreach (ParticleSystem system in _slideParticleSystems)
            {
                system.Stop();
            }

            EffectUtil.PlayEffectAt(this, _slideStopAudioEvent, transform.position, true);

            ChangeSlideRumbleLoopState(false);

            base.OnMotorDisabled();
        }

        public override bool UseGravityOverride()
        {
            // In the air the controller's normal gravity applies; on the ground this motor makes
            // its own slope acceleration.
            return Controller.MoveState != PlayerMoveState.InAir; // We should be in the air state unless we're in a hill, in which case we'll use our own gravity
        }

        public override bool CanEnterState()
        {
            bool notInSlideState = Controller.ControllerState != PlayerControllerState.Sliding;

            bool onGround = Controller.MoveState == PlayerMoveState.Grounded;
            bool notMovingIntoWall = !Controller.IsMovingIntoWall();

            // Prevent from sliding after a jump
            bool jumpConditions = (Controller.JumpType == PlayerJumpType.None && Controller.Velocity.y < 0.001f);
            // Sliding is blocked during a jump, for 0.1 s after one, and also while still rising
            // (Velocity.y of 0.001 or more).
            jumpConditions &= Time.time - Controller.LastJump > 0.1f;

            bool notBurrowableSurface = !GroundIsBurrowable();
            bool delayedSlideSinceDive = Time.time > _lastSlideEndTime + _cooldown;

            bool overBouncePad = GroundIsBouncePad();
            bool hasPickup = Controller.PickedUpObject != null;

            // Entering from a dive skips the ground, wall, burrowable-surface and priming checks;
            // the cooldown, jump, movement-enabled, bounce-pad and carried-object checks still
            // apply.
            return (Controller.ControllerState == PlayerControllerState.Diving || (notInSlideState && onGround && notMovingIntoWall && notBurrowableSurface && Controller.SlidePrimed)) && delayedSlideSinceDive && jumpConditions && Controller.MovementEnabled && !overBouncePad && !hasPickup;
        }

        protected override void OnMoveStateChanged(PlayerMoveStateChangeEvent e)
        {

            // Rumble plays only while grounded. The helper ignores repeats, so calling it on every
            // move-state change is fine.
            ChangeSlideRumbleLoopState(e.NewState == PlayerMoveState.Grounded);
            
            // We land back on the ground
            if (e.NewState == PlayerMoveState.Grounded
                && e.CurrentState == PlayerMoveState.InAir)
            {
                // On landing, speed is rebuilt along the facing direction from the controller's
                // speed, scaled by how well the old slide direction lines up with facing, clamped
                // to at most 0.85.
                _velocity = transform.forward * Controller.Velocity.magnitude * Mathf.Clamp(Vector3.Dot(transform.forward, _velocity.normalized), DamageFreezeDuration, 0.85f);

                Controller.SetXZVelocity(_velocity);
                Controller.SetTargetXZVelocity(_velocity);

                _timeLastBecameGrounded = Time.time;
            }

            foreach (ParticleSystem system in _slideParticleSystems)
            {
                // Slide particles are switched off in the air and back on for any other move
                // state.
                system.gameObject.SetActive(e.NewState != PlayerMoveState.InAir);
                if (e.NewState == PlayerMoveState.InAir)
                {
                    system.Stop();
                }
                else
                {
                    system.Play();
                }
            }

            if (e.NewState == PlayerMoveState.InAir)
            {
                EffectUtil.PlayEffectAt(this, _slideStopAudioEvent, transform.position, true);
            }
            else
            {
                EffectUtil.PlayEffectAt(this, _slidePlayAudioEvent, transform.position, true);
            }
        }

        public override void EvaluateInput()
        {
            if (Controller.Input.JumpDown && Controller.CanJump && Time.time - Controller.LastJump > 0.1f)
            {
                Controller.SetDesiredControllerState(PlayerControllerState.Default);

                Controller.Jump();
            }
            else if (Controller.JumpType != PlayerJumpType.None || (!Controller.Input.BurrowPressed && Time.time > _timeMotorEnabled + _minTimeBeforeExitingSlide))
            {
                Controller.SetDesiredControllerState(PlayerControllerState.Default);
            }
        }

        private bool IsOnGoodSlopeOrFastEnough()
        {
            if (IsOnGoodSlope())
                return true;
            if (_velocity.magnitude > _terminationSlideSpeed)
                return true;
            return false;
        }

        private bool IsOnGoodSlope()
        {
            // Smaller normal.y means steeper ground. With the default 0.7, slopes steeper than
            // about 45 degrees count as good.
            return _slopeNormal.y <= _slopeToStayInSlide;
        }

        public override bool ApplyMotor()
        {
            float turnAmount = 0;

            _slopeNormal = Controller.GroundTracker.GroundNormal;


            // don't do slide if grounded is not true and within slide minimum to exit time 
            if (Controller.MoveState == PlayerMoveState.InAir && Time.time > _timeMotorEnabled + _minTimeBeforeExitingSlide)
            {
                // move player
                Vector3 maxVelocity = Controller.Input.WorldSpaceInput * Controller.WalkSpeed;
                Controller.SetTargetXZVelocity(maxVelocity);

                Vector3 localVelocity = Controller.LocalVelocity;
                localVelocity.y = 0;

                // 1 - exp(-sharpness * dt) makes the step independent of frame rate. At 60 fps
                // with sharpness 18 that is about 0.26 units per frame.
                Vector3 newVelocity = Vector3.MoveTowards(localVelocity, maxVelocity, 1 - Mathf.Exp(-_airSharpnessSlideFall * Time.deltaTime));
                Controller.SetXZVelocity(newVelocity);

                // finish the state and exit the slide
                DoExitSlideChecks();

                return false;
            }


            // Calculates direction of gravity along slope
            Vector3 gravitySlopeDirection = Vector3.ProjectOnPlane(-_gravityNormal, _slopeNormal).normalized;


            // Handles turning and strafing in the air 
            Vector3 newVelocityDirection = Vector3.ProjectOnPlane(_velocity, _slopeNormal).normalized * _velocity.magnitude;

            if (!Controller.Use2DMovement())
            {
                Vector3 velocityVector = newVelocityDirection;

                // Calculate our input to rotate
                float input = 0;
                // Steering only happens on the ground, using the sideways component of the input.
                if (Controller.MoveState != PlayerMoveState.InAir
                    && Controller.Input.HasNonMinimalMovementInput())
                {
                    input = Vector3.Dot(Controller.Input.WorldSpaceInput, Controller.transform.right);
                }

                if (Mathf.Abs(input) > 0.01f)
                {
                    Vector3 projectedVelocity = Vector3.ProjectOnPlane(_velocity, _slopeNormal);
                    float projectedVelocityMagnitude = projectedVelocity.magnitude;

                    // Turning is allowed when moving downhill, or when moving faster than the
                    // minimum turn speed on the slope plane.
                    if (Vector3.Dot(gravitySlopeDirection, newVelocityDirection) > 0
                        || projectedVelocity.sqrMagnitude > _minimumSpeedToTurn * _minimumSpeedToTurn)
                    {
                        Quaternion startRotation = Controller.transform.rotation;

                        // Rotates in local space
                        velocityVector = Quaternion.Inverse(startRotation) * newVelocityDirection;

                        // Turn rate grows linearly from min to max turn speed and never drops
                        // below 30%. With the defaults, 12.5 units per second gives 0.5 * 360 =
                        // 180 degrees per second.
                        float turnSpeed = _turnSpeedAtMaximumSpeed * Mathf.Clamp(((projectedVelocityMagnitude - _minimumSpeedToTurn) / (_maximumSpeedToTurn - _minimumSpeedToTurn)), .3f, 1);
                        startRotation *= Quaternion.AngleAxis(input * turnSpeed * Time.deltaTime, transform.up);
                        // Audio value is the turn angle this frame as a share of the fastest
                        // possible turn, scaled to 0..100.
                        turnAmount = Mathf.Clamp01(Mathf.Abs(Quaternion.Angle(Controller.transform.rotation, startRotation) / (_turnSpeedAtMaximumSpeed * Time.deltaTime))) * _audioRtcpSpeedRange;

                        velocityVector = startRotation * (velocityVector.normalized * velocityVector.magnitude);
                    }
                }
                _velocity = velocityVector;
            }

            // Calculates if we should elongate the input drag timer based on how much input we're giving
            float inputMagnitudeDragOffset = Mathf.Clamp(Controller.Input.WorldSpaceInput.magnitude, 0.0f, _inputMagNeededToAvoidAdditionalDrag) / _inputMagNeededToAvoidAdditionalDrag;
            // Weak input adds drag of up to 0.75 (1 minus the 0.25 floor). Input of 0.75 or more,
            // or a good slope, adds none.
            float extraDrag = 1 - Mathf.Clamp(inputMagnitudeDragOffset, _groundOffset, 1);

            if (IsOnGoodSlope())
            {
                extraDrag = 0;
            }

            // Acceleration grows with steepness. A 45-degree slope (normal.y about 0.707) gives 60
            // * (1 - 0.125) = 52.5, which is then capped at 33.
            float slopeMultiplier = _slopeAccelMultiplier * (1 - Mathf.Pow(_slopeNormal.y, _slopeNormalExponent));
            Vector3 projectFinal = gravitySlopeDirection * slopeMultiplier;

            // We don't want to exceed the max speed due to gravity (this most commonly happens in the air)
            // Note that settings an explicit limit to X/Z actually makes our lateral movement slow down
            Vector3 unprojected = Vector3.ClampMagnitude(projectFinal, _maxAccelerationMagnitude);
            _acceleration = unprojected;


            // Cap acceleration in addition to capping us at max X/Z speed 
            _acceleration = Vector3.ClampMagnitude(_acceleration, _maxAccelerationMagnitude);

            _velocity += (_acceleration * Time.deltaTime);

            // Slow speed by drag
            _velocity = (Vector3.Project(_velocity, _slopeNormal)
            + Vector3.ProjectOnPlane(_velocity, _slopeNormal)
            * 1f / (1f + (_drag + extraDrag) * Time.deltaTime));


            // Cap our speed from going faster than visually reasonable or faster than we've ever gone before 
            float magnitude = _velocity.sqrMagnitude;

            if (magnitude > _slideDampBeginSpeed * _slideDampBeginSpeed)
            {
                magnitude = Mathf.Sqrt(magnitude);
                magnitude = Mathf.MoveTowards(magnitude, _slideDampBeginSpeed, _slideDampRate * Time.deltaTime);
            }

            // Final hard cap at the max slide speed (25 by default).
            magnitude = Mathf.Clamp(magnitude, 0, _maxSlideSpeed);

            _velocity = Vector3.ClampMagnitude(_velocity, magnitude);

            Controller.SetVelocity(_velocity);
            Controller.SetTargetVelocity(_velocity);

            float currentSpeedValue = Mathf.Clamp01(_velocity.magnitude / _slideDampBeginSpeed) * _audioRtcpSpeedRange;

            PlayfulAudio.SetRTPC(_slideSpeedAudioRtpc, currentSpeedValue);
            PlayfulAudio.SetRTPC(_slideAngularVelocityAudioRtpc, turnAmount);

            // Raycast Detection
            Vector3 results;

            Vector3 newPosition = Controller.Position;

            // Used to check if either our next predicted position should be on an incline, or we've already rolled onto an incline and need to snap down onto it
            bool onStableGround = Controller.GroundTracker.FindSlideContact(Controller.Position + (_velocity * Time.deltaTime), out results);
            if (onStableGround)
            {
                newPosition.y = results.y + _groundOffset;
                Controller.MovePosition(newPosition + Controller.GroundTracker.GroundDelta);
            }

            // Exit checks run last, after velocity and position for this frame are set.
            DoExitSlideChecks();

            return false;
        }

        private void DoExitSlideChecks()
        {
            bool motorActiveForAWhile = Time.time > Mathf.Max(_timeMotorEnabled, _timeLastBecameGrounded) + _minTimeBeforeExitingSlide;

            // Check if we should exit slide from getting too slow
            bool tooSlow = !IsOnGoodSlopeOrFastEnough() && Controller.MoveState == PlayerMoveState.Grounded;

            //don't allow sliding to end when on stable ground until the player has stopped
            bool stoppedOnGround = Controller.GroundTracker.OnLevelGround && Controller.GetXZVelocity().sqrMagnitude < Mathf.Epsilon;

            if (motorActiveForAWhile)
            {
                // After the minimum time, releasing burrow, dropping too slow on a shallow slope,
                // or stopping on level ground all end the slide.
                if (!Controller.Input.BurrowPressed || tooSlow || stoppedOnGround)
                {
                    Controller.SetDesiredControllerState(PlayerControllerState.Default);
                }
            }

            // Exit if idle against something
            bool hasntMadeSignificantMovement = (Controller.Position - Controller.LastPlayerPosition).magnitude < 0.1f;

            // Moving less than 0.1 units since the last position counts as stalled. The slide ends
            // only once the stall lasts longer than 0.5 s and a wall is within 1 unit ahead of the
            // head.
            if (hasntMadeSignificantMovement && motorActiveForAWhile)
            {
                if (_timeNotMoving < 0)
                    _timeNotMoving = Time.time;
                else
                    _timeNotMoving += Time.deltaTime;

                Vector3 wallRayStart = Controller.VisualController.LuckyHeadBone.position + Vector3.up * _wallRayCheckVerticalOffset;
                Vector3 wallRayDir = _velocity.normalized;
                Ray wallRay = new Ray(wallRayStart, wallRayDir);
                int numHits = UnityEngine.Physics.RaycastNonAlloc(wallRay, _wallRayResults, _wallRayCheckDist, GameConfiguration.LayerMaskForDefaultSurfaces);

                if (_timeNotMoving > _timeNotMovingBeforeExit && numHits > 0)
                {
                    Controller.SetDesiredControllerState(PlayerControllerState.Default);
                }
            }
            else
            {
                _timeNotMoving = -1; // reset timer
            }

            if (Controller.Input.ActionButtonDown)
            {
                Controller.SetDesiredControllerState(PlayerControllerState.Default);
                // The action button ends the slide with a tail swipe in the current slide
                // direction.
                Controller.TailSwipe(_velocity);
            }

            if (Controller.MoveState == PlayerMoveState.Grounded && GroundIsBurrowable())
            {
                 // Touching burrowable ground while grounded sends the begin-burrow event on every
                 // check that passes, not just once.
                 Controller.Collider.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.BeginBurrow));
            }
        }

        private bool GroundIsBurrowable()
        {
            if(Controller.GroundTracker.ContactCollider != null)
            {
               SurfaceModifier surfaceModifier = Controller.GroundTracker.ContactCollider.gameObject.GetComponent<SurfaceModifier>();
                if(surfaceModifier != null && surfaceModifier.IsBurrowable())
                {
                    return true;
                } 
            }

            return false;
        }

        private bool GroundIsBouncePad()
        {
            if(Controller.GroundTracker.ContactCollider != null)
            {
                return Controller.GroundTracker.ContactCollider.GetComponentInParent<PlatformBounce>() != null;
            }

            return false;
        }
        
        private void ChangeSlideRumbleLoopState(bool shouldPlay)
        {
            // Does nothing if the state is unchanged or no rumble profile loaded, so Play and Stop
            // calls always come in pairs.
            if (shouldPlay == _isSlideRumblePlaying
                || _playerSlideRumbleLoop == null) return;
            
            _isSlideRumblePlaying = shouldPlay;
            
            if (_isSlideRumblePlaying)
            {
                _playerSlideRumbleLoop.TryPlay();
            }
            else
            {
                _playerSlideRumbleLoop.Stop();
            }
        }
    }
}
