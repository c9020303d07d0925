/*
 * Caps a non-kinematic rigidbody's speed at _maximumSpeed on every physics step while keeping its
 * direction, and disables itself when there is no Rigidbody.
 */
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
    public class ClampVelocity : MonoBehaviour
    {
        private Rigidbody _body;

        [SerializeField]
        private float _maximumSpeed = 20.0f;

        private void Start()
        {
            _body = GetComponent<Rigidbody>();
            if (_body == null)
            {
                enabled = false;
            }
        }

        private void FixedUpdate()
        {
            if (_body == null)
            {
                enabled = false;
                return;
            }

            if (_body.isKinematic)
            {
                return;
            }

            var velocity = _body.velocity;

            // Comparing squares avoids a square root. A velocity of length 30 becomes length 20
            // along the same direction under the default cap.
            if (velocity.sqrMagnitude > _maximumSpeed * _maximumSpeed)
            {
                velocity = Vector3.ClampMagnitude(velocity, _maximumSpeed);
                _body.velocity = velocity;
            }
        }
    }
}
