/*
 * Moves the player while gliding. Once the player is airborne and falling, a target vertical speed
 * is pinned. It drifts slowly down, or up when the fall is reversed, and the actual vertical speed
 * eases toward it while horizontal speed is steered toward the stick direction. EvaluateInput
 * feeds ApplyMotor: it turns input into _inputVelocity, can end the glide early with a jump, and
 * uses or drops a carried object. GliderJump ends the glide by launching the controller, and
 * OnBounceInteraction adds a bounce to the target velocity, so _targetVelocity and _isGliding are
 * the state these paths share.
 */
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Physics;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{
    public class PlayerGlideMotor : PlayerMotor
    {
        [Tooltip("Higher speed makes Lucky fall quickly during glide")]
        [SerializeField]
        private float _glideFallSpeed = -0.8f;

        /// <summary>
        /// Rate per second at which the actual vertical speed moves toward the target. At 60 frames
        /// per second that is about 1.42 per frame.
        /// </summary>
        private float _glideYAcceleration = 85f;
        /// <summary>
        /// Rate per second at which the velocity moves toward the input velocity while gliding.
        /// </summary>
        private float _glideXZAcceleration = 15f;

        [Tooltip("Speed that Lucky moves in XZ plane while gliding")]
        [SerializeField]
        private float _inputGlideSpeed = 7f;

        [Tooltip("How high Lucky jumps when exiting glide early by pressing the jump button.")]
        [SerializeField]
        private float _earlyExitJumpHeight = 2f;

        private Vector3 _inputVelocity;
        private Vector3 _targetVelocity;
        /// <summary>
        /// Set when a fall is first seen in the air, and cleared by GliderJump and OnMotorDisabled.
        /// While false, ApplyMotor keeps the controller's own velocity instead of steering it.
        /// </summary>
        private bool _isGliding;

        private float _currentGlideYAcceleration;

        public bool CanExitEarly = false;
        /// <summary>
        /// Records whether jump was up at the previous EvaluateInput, so an early exit needs a
        /// fresh press rather than a held button.
        /// </summary>
        private bool _canJumpToExit = false;

        private bool _isFallReversed;

        public override bool OnBounceInteraction(BounceInteractionEvent e)
        {
            e.Accept();

            // The bounce speed is added along the surface normal to the target, not to the live
            // velocity, so ApplyMotor then eases the player toward it. The negated target vertical
            // speed is passed as the second argument.
            _targetVelocity += Ballistics.CalculateVerticalSpeed(e.BounceDistance, -_targetVelocity.y) * e.Normal;

            StartCoroutine(Controller.DoBounceRoutine(e));
            return true;
        }
        public override bool ApplyMotor()
        {
            if (Controller.MoveState != PlayerMoveState.Grounded)
            {
                // The glide starts only on the first frame of a fall, so an upward jump keeps its
                // arc until it peaks.
                if (Controller.Velocity.y < 0 && !_isGliding)
                {
                    // Zeroing the target brakes the fall at the 85-per-second rate instead of
                    // letting it keep speeding up.
                    _isGliding = true;
                    _targetVelocity.y = 0;
                    _currentGlideYAcceleration = _glideYAcceleration;
                }

                if (_isGliding)
                {
                    _targetVelocity.y += (_isFallReversed ? -_glideFallSpeed * 4 : _glideFallSpeed) * Time.deltaTime;

                    // Caps upward drift by rescaling the whole target vector, horizontal part
                    // included, to length 3.
                    if (_targetVelocity.y > 3)
                        _targetVelocity = _targetVelocity.normalized * 3;
                }
            }

            Vector3 targetVelocity = _isGliding ? _inputVelocity : Controller.Velocity;

            if (_isGliding)
                targetVelocity = Vector3.MoveTowards(Controller.Velocity, targetVelocity, _glideXZAcceleration * Time.deltaTime);

            // The vertical part is replaced here whatever the branch above chose. Example: falling
            // at -5 toward a target of 0 at 85 per second with dt 0.02 gives -3.3 this frame.
            targetVelocity.y = Mathf.MoveTowards(Controller.Velocity.y, _targetVelocity.y, _currentGlideYAcceleration * Time.deltaTime);
            Controller.Velocity = targetVelocity;
            
            Controller.SetXZVelocity(targetVelocity);
            Controller.SetTargetXZVelocity(targetVelocity);

            return false;
        }

        public void SetDownwardsGlideAcceleration()
        {
            if (!_isFallReversed)
                return;

            _isFallReversed = false;
        }

        public void SetUpwardsGlideAcceleration()
        {
            if (_isFallReversed)
                return;

            // Starting the upward drift from zero rather than from a sinking target makes the rise
            // begin at once.
            _targetVelocity.y = 0;
            _isFallReversed = true;
        }

        public void GliderJump(float height)
        {
            Vector3 jumpVelocity = Vector3.up * PlayerController.CalculateJumpSpeed(height);
            // Max keeps a faster upward speed already under way: rising at 6 with a computed jump
            // speed of 4 leaves 6.
            jumpVelocity.y = Mathf.Max(Controller.Velocity.y, jumpVelocity.y);
            _targetVelocity.y = jumpVelocity.y;
            _isGliding = false;
            // Replaces the glide easing rate with the y component of Physics.gravity for later
            // ApplyMotor calls.
            _currentGlideYAcceleration = UnityEngine.Physics.gravity.y;
            Controller.JumpWithVelocity(jumpVelocity, PlayerJumpType.ForcedJump, false, true, false);
        }

        public override void OnMotorEnabled()
        {
            // Seeding the target from the current velocity avoids a jump in speed on the first
            // glide frame.
            _targetVelocity = Controller.Velocity;
            Controller.JumpType = PlayerJumpType.None;
            Controller.SetCanSquishEnemies(true);
        }

        public override void OnMotorDisabled()
        {
            _isGliding = false;
            Controller.SetCanSquishEnemies(false);
        }

        public override void EvaluateInput()
        {
            if (_isGliding)
            {
                _inputVelocity = Controller.Input.WorldSpaceInput.normalized * _inputGlideSpeed;

                // Needs jump pressed now, jump not held at the previous call, and the public
                // CanExitEarly flag set.
                if (Controller.Input.JumpPressed && _canJumpToExit && CanExitEarly)
                {
                    GliderJump(_earlyExitJumpHeight);
                    Controller.EarlyExitGlide();
                }
                _canJumpToExit = !Controller.Input.JumpPressed;

                if (Controller.PickedUpObject != null)
                {
                    var carryableComponent = Controller.PickedUpObject.GetComponent<Carryable>();

                    // The Unity object bool check treats a missing Carryable as false, so both
                    // flags stay false for objects without one.
                    bool carryableNeedsActionButtonTap = carryableComponent && carryableComponent.ActionOnUse;
                    bool carryableUsedWithButtonDown = carryableComponent && carryableComponent.ButtonDownToUse;

                    // Objects flagged ButtonDownToUse react to ActionButtonDown, and others react
                    // to ActionButtonPressed.
                    bool useCarriedWithActionButton = (Controller.Input.ActionButtonPressed && !carryableUsedWithButtonDown) || (Controller.Input.ActionButtonDown && carryableUsedWithButtonDown);
                    bool useCarriedWithInteractButton = Controller.Input.InteractDown;

                    if (carryableNeedsActionButtonTap && useCarriedWithActionButton && !Controller.PerformAlternateAction)
                    {
                        Controller.UsePickup();
                        // The action button is consumed once the pickup has been used.
                        Controller.Input.ConsumeActionButton();
                    }
                    else if (useCarriedWithInteractButton && !Controller.PerformAlternateAction)
                    {
                        Controller.TryDropPickup(false, false);
                    }
                }
            }
        }

        public override bool UseGravityOverride()
        {
            return true;
        }
    }
}
