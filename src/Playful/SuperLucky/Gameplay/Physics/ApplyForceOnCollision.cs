/*
 * Pushes any rigidbody that enters its trigger or collides with it: the push goes along this
 * object's forward and is applied at the body's own position. Subclasses hook in through
 * Initialize, which Start calls once, and may override HandleTrigger to aim the push differently
 * while reusing DoApplyForce.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
    /// <summary>
    /// Pushes rigidbodies that enter its trigger or hit it along its forward, with _force applied
    /// as a velocity change by default.
    /// </summary>
    public class ApplyForceOnCollision : MonoBehaviour
    {
        [Header("ApplyForceOnCollision")]
        [SerializeField] private float _force = 10f;
        [SerializeField] private ForceMode _forceMode = ForceMode.VelocityChange;

        private void Start()
        {
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody != null)
            {
                HandleTrigger(other.attachedRigidbody);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.rigidbody != null)
            {
                HandleTrigger(collision.rigidbody);
            }
        }

        protected virtual void HandleTrigger(Rigidbody body)
        {
            DoApplyForce(body, body.transform.position, transform.forward);
        }

        protected void DoApplyForce(Rigidbody body, Vector3 position, Vector3 direction)
        {
            // The direction is normalized, so only _force sets the strength; a zero direction
            // gives no push.
            body.AddForceAtPosition(direction.normalized * _force, position, _forceMode);
        }
    }
}
