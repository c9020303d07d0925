/*
 * A climbing pole that swings around its pivot. Each physics step it integrates an angular
 * velocity from a gravity term, the climbing player's input and drag. The position of the pole's
 * end feeds the jump velocity given to the player. While the player climbs, the last ground
 * contact is pinned to a point one pole length below the pivot.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Gameplay
{
    public class SwingingPole : ClimbingPole
    {
        public float GravityPerUnitOfOffset = 5;
        public float PlayerAngularAcceleration = 10;
        public float MaximumAngularSpeed = 360f;

        public float DragLerp = 0.1f;
        public float NoPlayerDragLerp = 0.5f;
        
        private float _poleLength;
        private Vector3 _angularVelocity;

        public override bool DoesOverrideGroundPosition => true;

        private void Start()
        {
            if (EndAnchor != null)
            {
                // Measured once, so later changes to the anchor's distance are not picked up.
                _poleLength = (EndAnchor.position - transform.position).magnitude;
            }            
        }

        public override bool GetJumpVelocity(out Vector3 velocity)
        {
            if (_angularVelocity.sqrMagnitude > 0 && EndAnchor != null)
            {
                Vector3 currentPosition = EndAnchor.position;

                Vector3 relative = Quaternion.Inverse(transform.rotation) * (EndAnchor.position - transform.position);

                // Estimates the end's speed by rotating the end 0.1 seconds ahead and dividing by
                // that time. If the end moves 0.3 units in that step, the velocity is 0.3 × 10 = 3
                // units per second.
                Quaternion nextRotation = transform.rotation * Quaternion.Euler(_angularVelocity * 0.1f);
                Vector3 next = transform.position + nextRotation * relative;

                velocity = (next - currentPosition) * 10f;
            }
            else
            {
                velocity = Vector3.zero;
            }

            return true;
        }

        private void FixedUpdate()
        {
            if (EndAnchor == null)
            {
                return;
            }
            
            Vector3 towardsEnd = (EndAnchor.position - transform.position);

            // apply gravity
            _angularVelocity.x += towardsEnd.z * GravityPerUnitOfOffset * Time.deltaTime;
            // The end's horizontal offset along z drives spin about x, and its offset along x
            // drives spin about z, both scaled by GravityPerUnitOfOffset.
            _angularVelocity.z -= towardsEnd.x * GravityPerUnitOfOffset * Time.deltaTime;

            PlayerController player = PlayerController.Instance;
            if (player != null && player.ActivePole == this &&
                player.ControllerState == PlayerControllerState.Climbing)
            {
                Vector3 inputVelocity = Vector3.zero;
                Vector3 playerInput = player.Input.WorldSpaceInput * PlayerAngularAcceleration * Time.deltaTime;
                Vector3 offsetToPlayer = player.transform.position - transform.position;
                offsetToPlayer.y = 0;

                // Input fades with the player's horizontal distance from the pivot: full at 0,
                // half at half the pole length, and none at or beyond the full length.
                playerInput = Vector3.Lerp(playerInput, Vector3.zero, offsetToPlayer.magnitude / _poleLength);
                
                inputVelocity.x -= playerInput.z;
                inputVelocity.z += playerInput.x;
                 
                _angularVelocity += inputVelocity;
            }

            _angularVelocity = Vector3.ClampMagnitude(_angularVelocity, MaximumAngularSpeed);

            _angularVelocity = Vector3.Lerp(_angularVelocity, Vector3.zero,
                ((player == null || player.ActivePole != this) ? NoPlayerDragLerp : DragLerp) * Time.deltaTime);

            transform.rotation *= Quaternion.Euler(_angularVelocity * Time.deltaTime);
        }

        private void LateUpdate()
        {
            PlayerController player = PlayerController.Instance;
            if (player != null && player.ActivePole == this &&
                player.ControllerState == PlayerControllerState.Climbing)
            {
                player.OverrideLastGroundContactPosition(transform.position + Vector3.down * _poleLength);
            }
        }
    }
}
