/*
 * Turns Unity collision and trigger enter/exit callbacks on this object into collision or
 * collision-exit interaction events, sent to the other object. Each callback first checks its own
 * bit in Mode. GetEventSource supplies the component recorded as the source; subclasses can
 * override it to report a different one.
 */
using UnityEngine;
using Playful.Events;

namespace Playful.SuperLucky.Interactions
{
    public class CollisionInteractionSource : Element
    {
        /// <summary>
        /// Tested as bit flags: collision callbacks check UseCollision and trigger callbacks check
        /// UseTrigger.
        /// </summary>
        public CollisionInteractionSourceMode Mode = CollisionInteractionSourceMode.UseBoth;

        protected virtual Component GetEventSource()
        {
            return this;
        }

        private void OnCollisionEnter(Collision collision)
        {
            if ((Mode & CollisionInteractionSourceMode.UseCollision) != 0)
            {
                var collisionInteractionEvent = new CollisionInteractionEvent(GetEventSource(), collision);
                // Sent to the other object's transform, so handlers there receive this object's
                // source component.
                collision.transform.SendEvent(collisionInteractionEvent);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if ((Mode & CollisionInteractionSourceMode.UseTrigger) != 0)
            {
                var collisionInteractionEvent = new CollisionInteractionEvent(GetEventSource(), other);
                // Trigger events carry no contact data, so their normal is up.
                other.SendEvent(collisionInteractionEvent);
            }
        }

        private void OnCollisionExit(Collision collision)
        {
            if ((Mode & CollisionInteractionSourceMode.UseCollision) != 0)
            {
                var collisionInteractionEvent = new CollisionExitInteractionEvent(GetEventSource(), collision);
                collision.transform.SendEvent(collisionInteractionEvent);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if ((Mode & CollisionInteractionSourceMode.UseTrigger) != 0)
            {
                var collisionInteractionEvent = new CollisionExitInteractionEvent(GetEventSource(), other);
                other.SendEvent(collisionInteractionEvent);
            }
        }
    }
}
