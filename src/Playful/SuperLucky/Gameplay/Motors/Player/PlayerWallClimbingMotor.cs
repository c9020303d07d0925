/*
 * Holds the player against a wall and moves them along it. Each ApplyMotor tick flattens the wall
 * normal to a horizontal direction pointing into the wall and limits input to one axis. It then
 * steers velocity toward that input and casts rays into the wall to find a contact to snap to.
 * Beyond the top of the wall it casts downward to look for a ledge. EvaluateInput reads the
 * top-trace and ledge flags left by the previous ApplyMotor to choose between a ledge jump, a wall
 * jump and a tail swipe. OnMotorEnabled sets a camera base-position override, which
 * OnMotorDisabled releases.
 */
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{
    public class PlayerWallClimbingMotor : PlayerMotor
    {

        /// <summary>
        /// The player is moved along wallDir by (hit distance - 0.45): a hit at 0.7 moves them 0.25
        /// toward the wall, and a hit at 0.3 moves them 0.15 away from it.
        /// </summary>
        private const float WallOffset = 0.45f;

        /// <summary>
        /// Grid spacing for the wall traces: x offsets of -0.15, 0 and 0.15 sideways, and y offsets
        /// of 0, 0.5 and 1.0 up, which gives 9 rays.
        /// </summary>
        private const float XTraceScalar = 0.15f;
        private const float YTraceScalar = 0.5f;

        private const int XTraceUnitRadius = 1;
        private const int YTraceUnitCount = 2;

        /// <summary>
        /// The ledge ray starts 1 unit past the player in the wall direction at the top trace
        /// height (1.0) and is cast 1.5 units down.
        /// </summary>
        private const float LedgeForward = 1f;

        public float WallWalkAcceleration = 64;
        public float WallWalkSpeed = 3;

        public float WallSwipeAnimationTime = .35f;

        public float JumpHeight = 3.5f;
        public float HorizontalJumpSpeed = 3;

        /// <summary>
        /// Set true on enable so that no ledge jump can fire before the first ApplyMotor has traced
        /// the wall.
        /// </summary>
        private bool _anyTopTracesOnWall = false;
        private bool _hasLedgeOnWall = false;
        private Vector3 _ledgePosition;
        private Vector3 _lastDirection = Vector3.zero;

        private int _wallTraceLayerMask;

        public PlayerWallClimbingMotor() : base()
        {
        }

        public override void Start()
        {
            base.Start();
            // Traces skip colliders on the layer named Player.
            _wallTraceLayerMask = ~(1 << LayerMask.NameToLayer("Player"));
        }

        public override bool UseAnimSpeedOverride()
        {
            return true;
        }

        public override void OnMotorEnabled()
        {
            base.OnMotorEnabled();

            _anyTopTracesOnWall = true;
            _hasLedgeOnWall = false;

            Playful.SuperLucky.Camera.CameraMotor.Instance.SetBasePositionOverride(PlayerController.Instance.LastGroundContactPosition);

            // Downward speed is zeroed on entry, while upward speed is kept.
            Vector3 tmp = Controller.Velocity;
            if (tmp.y < 0.0f)
            {
                tmp.y = 0.0f;
                Controller.Velocity = tmp;
            }

            // If there is no horizontal motion, Normalize leaves a zero vector, so transform.right
            // is used instead.
            tmp.y = 0.0f;
            tmp.Normalize();
            _lastDirection = (tmp.sqrMagnitude > 0) ? tmp : transform.right;

            Controller.VisualController.SetAnimTrigger(Controller.VisualController.WallClimbAnimTrigger);
            Controller.VisualController.SetAnimBool(Controller.VisualController.IsOnWallClimbingAnimBool, true);
        }

        public override void OnMotorDisabled()
        {
            base.OnMotorDisabled();

            Playful.SuperLucky.Camera.CameraMotor.Instance.ReleaseBasePositionOverride();

            Controller.VisualController.SetClimbVector(0, 0);
            Controller.VisualController.SetAnimTriggerReset();
            Controller.VisualController.SetAnimBool(Controller.VisualController.IsOnWallClimbingAnimBool, false);
        }

        protected override void OnMoveStateChanged(PlayerMoveStateChangeEvent e)
        {
            // Touching ground while holding down on the stick ends the climb.
            if (e.NewState != PlayerMoveState.InAir)
            {
                if (Controller.Input.RawInput.y < 0)
                {
                    Controller.SetDesiredControllerState(PlayerControllerState.Default);
                }
            }
        }

        public override void EvaluateInput()
        {
            if (Controller.Input.JumpDown)
            {
                ClimbingWallJump();
            }
            else
            {
                // A ledge hit below with no top trace on the wall means the top of the wall is
                // reached. Pushing up then jumps forward at 3 with the vertical speed for
                // DoubleJumpHeight.
                if (_hasLedgeOnWall && !_anyTopTracesOnWall)
                {
                    if (Controller.Input.WorldSpaceInput.y > 0 && Controller.HasBeenInStateForABit)
                    {
                        Controller.ForceJumpWithVelocity((transform.forward * 3) + (transform.up * PlayerController.CalculateJumpSpeed(Controller.DoubleJumpHeight)), PlayerJumpType.WallLedgeJump);
                        Controller.SetDesiredControllerState(PlayerControllerState.Default);
                        return;
                    }
                }

                if (Controller.Input.ActionButtonDown && !Controller.PerformAlternateAction && Controller.TailSwipeEnabled)
                { 
                    Controller.TailSwipe(_lastDirection);
                }
            }
        }
        /// <summary>
        /// Pushes away from the wall (-forward) at HorizontalJumpSpeed, with vertical speed derived
        /// from JumpHeight.
        /// </summary>
        private void ClimbingWallJump()
        {
            var vec = -transform.forward * HorizontalJumpSpeed;
            vec.y = PlayerController.CalculateJumpSpeed(JumpHeight);
            Controller.SetDesiredControllerState(PlayerControllerState.Default);
            Controller.JumpWithVelocity(vec, PlayerJumpType.ClimbingWall);
        }

        public override bool ApplyMotor()
        {
            var normal = Controller.GroundTracker.AltNormal;
            normal.y = 0;
            normal.Normalize();
            var wallDir = -normal;

            var targetVelocity = Controller.Input.WorldSpaceInput;
            var rawInput = Controller.Input.RawInput;
            // For the first WallSwipeAnimationTime seconds of the action state, movement stops.
            // The climb vector keeps only the sign of x, so x <= 0 gives -0.01.
            bool performingSwipe = Controller.GetTimeInActionState() < WallSwipeAnimationTime;

            if (performingSwipe)
            {
                targetVelocity.Set(0, 0, 0);
                rawInput.Set((rawInput.x > 0) ? 0.01f : -0.01f, 0);
            }
            else if (Mathf.Abs(rawInput.x) > Mathf.Abs(rawInput.y))
            {
                targetVelocity.y = 0;
                rawInput.y = 0;
            }
            else
            {
                targetVelocity.Set(0, targetVelocity.y, 0);
                rawInput.x = 0;
            }

            Controller.VisualController.SetClimbVector(rawInput.x, rawInput.y);

            targetVelocity = targetVelocity * WallWalkSpeed;
            var currentVelocity = Controller.Velocity;
            // Velocity closes on the target by up to 64 units/s each second, about 1.07 per frame
            // at 60 fps.
            var newVelocity = Vector3.MoveTowards(currentVelocity, targetVelocity, WallWalkAcceleration * Time.deltaTime);

            Controller.Velocity = newVelocity;
            Controller.SetTargetXZVelocity(targetVelocity);
            Controller.SetXZVelocity(newVelocity);

            // Uses the velocity from before this tick's change, and keeps the old direction when
            // that velocity has no horizontal part.
            var lastDir = currentVelocity;
            lastDir.y = 0;
            lastDir.Normalize();
            if (lastDir.sqrMagnitude > 0)
                _lastDirection = lastDir;

            // Adding AltGroundDelta carries the player along with a moving wall.
            var currentPosition = Controller.Position + Controller.GroundTracker.AltGroundDelta;
            var finalTrace = new RaycastHit();
            _anyTopTracesOnWall = false;
            // A single ray from the top row is tried first, and on a hit it alone becomes the
            // contact.
            if (StickToWall(currentPosition, currentPosition + (Vector3.up * YTraceUnitCount * YTraceScalar), wallDir, out var rayInfo))
            {
                _anyTopTracesOnWall = true;
                finalTrace = rayInfo;
            }
            else
            {
                var wallTraceRotation = Quaternion.LookRotation(wallDir);
                var xDir = wallTraceRotation * Vector3.right;
                var yDir = Vector3.up;
                var furthestTrace = -1f;
                for (int y = 0; y <= YTraceUnitCount; y++)
                    for (int x = -XTraceUnitRadius; x <= XTraceUnitRadius; x++)
                        if (StickToWall(currentPosition, currentPosition + (xDir * x * XTraceScalar) + (yDir * y * YTraceScalar), wallDir, out rayInfo))
                        {
                            if (y == YTraceUnitCount)
                                _anyTopTracesOnWall = true;

                            var dist = rayInfo.distance;
                            // The first hit is accepted while finalTrace is empty, and after that
                            // only a shorter distance replaces it, so the nearest hit wins.
                            if (finalTrace.transform == null || dist < furthestTrace)
                            {
                                finalTrace = rayInfo;
                                furthestTrace = dist;
                            }
                        }
            }

            _hasLedgeOnWall = false;
            var ledgeRayCast = currentPosition + (wallDir * LedgeForward) + Vector3.up * YTraceUnitCount * YTraceScalar;
            // The ledge is only searched for when no top-row ray reached the wall.
            if (!_anyTopTracesOnWall && UnityEngine.Physics.Raycast(new Ray(ledgeRayCast, Vector3.down), out var ledgeInfo, 1.5f, _wallTraceLayerMask))
            {
                _hasLedgeOnWall = true;
                _ledgePosition = ledgeInfo.point;
            }

            if (finalTrace.transform != null)
            {
                currentPosition += wallDir * (finalTrace.distance - WallOffset);
                Controller.MovePosition(currentPosition);

                if (Controller.GroundTracker != null)
                {
                    // Registering the hit lets GroundTracker treat the wall as a contact.
                    Controller.GroundTracker.AddContact(finalTrace.point, finalTrace.normal, finalTrace.rigidbody, null, finalTrace.collider, null);
                }
            }

            Controller.OverrideLastGroundContactPosition(transform.position);

            return false;
        }

        bool StickToWall(Vector3 basePosition, Vector3 rayPosition, Vector3 rayDirection, out RaycastHit hit)
        {
            if (UnityEngine.Physics.Raycast(rayPosition, rayDirection, out hit, 0.8f, _wallTraceLayerMask))
            {
                return true;
            }

            return false;
        }

        public override bool UseGravityOverride()
        {
            return true;
        }
    }
}
