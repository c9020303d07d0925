/*
 * Interaction event carrying a bounce's direction and forces, built either from a normal and
 * bounce distances or from a ready velocity. The first constructor turns each distance into a
 * speed with Ballistics and gravity, then scales the normal by it. The second uses the velocity
 * for both forces and alone sets the camera reset fields.
 */
using UnityEngine;
using Playful.Unity.Physics;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Interactions
{
    public class BounceInteractionEvent : InteractionEvent
    {
        public Vector3 Normal { get; private set; }
        public Vector3 Force { get; set; }
        public Vector3 StrongForce { get; set; }
        public float BounceDistance;
        public float StrongBounceDistance;
        public float DelayGravity;
        public bool OverrideHorizontalVelocity { get; private set; }
        public PlayerJumpType JumpType { get; set; }
        public bool AcceptedStrongBounce;

        [SerializeField, Tooltip("If this is true, the camera will go back to default pitch only when player is grounded AND has a Y position beneath the Y Threshold")]
        public bool WaitForPlayerToBeGroundedBelowYThresholdToResetCamera;
        [SerializeField]
        public float YThreshold;

        public BounceInteractionEvent(
            Component source,
            Vector3 normal,
            float bounceDistance,
            float strongBounceDistance,
            bool overrideHorizontalVelocity = false,
            PlayerJumpType jumpType = PlayerJumpType.PlatformBounce,
            float delayGravity = 0)
            : base(source)
        {
            Normal = normal;
            BounceDistance = bounceDistance;
            StrongBounceDistance = strongBounceDistance;
            if (bounceDistance > 0)
            {
                // Negating gravity.y gives a positive magnitude, 9.81 with Unity's default
                // gravity. A distance of zero or less leaves Force as the zero vector.
                Force = Ballistics.CalculateVerticalSpeed(bounceDistance, -Physics.gravity.y) * normal;
            }

            if (strongBounceDistance > 0)
            {
                // Both forces point along the normal and differ only in speed.
                StrongForce = Ballistics.CalculateVerticalSpeed(strongBounceDistance, -Physics.gravity.y) * normal;
            }

            OverrideHorizontalVelocity = overrideHorizontalVelocity;
            DelayGravity = delayGravity;
            JumpType = jumpType;
        }

        public BounceInteractionEvent(
            Component source,
            Vector3 velocity,
            bool overrideHorizontalVelocity = false,
            PlayerJumpType jumpType = PlayerJumpType.PlatformBounce,
            bool waitForPlayerToBeGroundedBelowYThresholdToResetCamera = false,
            float yThreshold = -500.0f)
            : base(source)
        {
            // One velocity serves as both the normal and strong force; the distances and
            // DelayGravity stay 0.
            Force = velocity;
            StrongForce = velocity;
            // A zero velocity gives a zero Normal, since Unity's normalized returns zero for tiny
            // vectors.
            Normal = velocity.normalized;
            OverrideHorizontalVelocity = overrideHorizontalVelocity;
            JumpType = jumpType;
            WaitForPlayerToBeGroundedBelowYThresholdToResetCamera = waitForPlayerToBeGroundedBelowYThresholdToResetCamera;
            // The -500 default is set only here; the first constructor leaves YThreshold at 0 and
            // the wait flag false.
            YThreshold = yThreshold;
        }
    }
}
