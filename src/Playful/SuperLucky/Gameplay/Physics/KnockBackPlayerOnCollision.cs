/*
 * Launches the player away when this object runs into them while moving. Update keeps running
 * averages of per-frame displacement and frame time. On contact with the Player-tagged collider,
 * HandleCollision checks the average speed and, optionally, that the motion points along the
 * contact normal. It then launches the player on a ballistic arc toward a point 5 units along the
 * motion and 1 unit up.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Physics;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
    public class KnockBackPlayerOnCollision : Element
    {
        private const float KnockbackDistance = 5f;
        private const float KnockbackHeight = 1f;
        private const float MinKnockbackSpeed = 5f;
        private const float MaxKnockbackSpeed = 20f;
        private const bool UseHighArc = true;
        private const int MoveSamples = 10;

        [SerializeField]
        private bool _requireMovement = true;

        [SerializeField]
        private float _minimumSpeed = .1f;

        [SerializeField]
        private bool _requireAxis = true;

        private float _averageDeltaTime;
        private Vector3 _averageMotion;
        private Vector3 _lastPosition;

        private void Start()
        {
            // Seeds the average frame time with a non-zero value so the speed division has a
            // divisor before Update has run.
            _averageDeltaTime = Time.fixedDeltaTime;
        }

        private void Update()
        {
            var curPos = transform.position;

            var diff = curPos - _lastPosition;
            // An exponential moving average with weight 1/MoveSamples: a sudden 1-unit step from
            // an average of 0 moves the average to 0.1.
            _averageMotion += (diff - _averageMotion) / MoveSamples;

            var delta = Time.deltaTime;
            _averageDeltaTime += (delta - _averageDeltaTime) / MoveSamples;

            _lastPosition = curPos;
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!collision.collider.CompareTag("Player"))
            {
                return;
            }

            var normal = collision.contacts[0].normal;
            HandleCollision(-normal);
        }

        private void HandleCollision(Vector3 normal)
        {
            if (_requireMovement)
            {
                // Speed is average displacement divided by average frame time; 0.02 units per
                // frame at 0.0167 s is about 1.2 units per second, above the 0.1 default.
                var averageSpeed = (_averageMotion * (1f / _averageDeltaTime));
                if (averageSpeed.sqrMagnitude < _minimumSpeed * _minimumSpeed)
                {
                    return;
                }
            }

            var direction = _averageMotion;
            direction.y = 0f;
            // With no horizontal motion, this leaves a zero vector, so the launch target is
            // straight up.
            direction.Normalize();

            if (_requireAxis)
            {
                // The contact normal and the motion direction are both in world space.
                var normalTowardsTarget = normal;
                var dot = Vector3.Dot(normalTowardsTarget, direction);
                // A dot product of at least 0.5 means the flattened motion lies within 60 degrees
                // of the negated contact normal.
                if (dot < 0.5f)
                {
                    return;
                }
            }

            // The launch target is relative to the player's origin. Gravity is passed as a
            // positive magnitude, and launch speed is bounded between 5 and 20.
            direction *= KnockbackDistance;
            direction.y = KnockbackHeight;

            var playerController = PlayerController.Instance;
            playerController.ForceJumpWithVelocity(Ballistics.CalculateLaunchVelocity(Vector3.zero, direction, -UnityEngine.Physics.gravity.y, MinKnockbackSpeed, MaxKnockbackSpeed, UseHighArc), PlayerJumpType.ForcedJump);
        }
    }
}
