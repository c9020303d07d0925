using UnityEngine;
using UnityEngine.Serialization;
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;

namespace Playful.SuperLucky.Gameplay.Physics
{

    /// <summary>
    /// Pushes a rigidbody, this object's own or ObjectToImpulse's, forward once at start when
    /// FireOnEnable is set, and upward with spin whenever the shared trigger fires.
    /// </summary>
    public class PhysicsImpulse : MonoBehaviour
    {
        [FormerlySerializedAs("impulseTrigger")]
        [SharedTrigger(VisualLinkType.Trigger)]
        public string ImpulseTrigger;

        [FormerlySerializedAs("objectToImpulse")]
        public GameObject ObjectToImpulse;

        [Tooltip("Strength of the impulse (units/meters per second)")]
        public float ImpulseStrength = 7;
        [FormerlySerializedAs("fireOnEnable")]
        public bool FireOnEnable;

        void Start()
        {
            SharedTrigger.Listen(this, FireImpulse, ImpulseTrigger);

            Rigidbody rb = ObjectToImpulse == null ? GetComponent<Rigidbody>() : ObjectToImpulse.GetComponent<Rigidbody>(); //We pick up the RigidBody.
            if (rb == null)
            {
                return;
            }

            if (FireOnEnable)
            {
                rb.WakeUp();
                rb.AddForce(transform.forward * ImpulseStrength, ForceMode.Impulse); //And add a force to make it move.
            }
        }

        void FireImpulse()
        {
            Rigidbody rb = ObjectToImpulse == null ? GetComponent<Rigidbody>() : ObjectToImpulse.GetComponent<Rigidbody>(); //We pick up the RigidBody.
            if (rb == null)
            {
                return;
            }
            rb.WakeUp();
            // A triggered impulse always points straight up, not along this object's forward axis.
            rb.AddForce(Vector3.up * ImpulseStrength, ForceMode.Impulse);
            rb.AddTorque(Random.onUnitSphere * ImpulseStrength, ForceMode.Impulse);
        }
    }
}
