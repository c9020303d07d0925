/*
 * Describes the end of a contact, built from a physics collision or a trigger collider. The
 * collision constructor takes the first contact's normal, or up when there are no contacts. The
 * trigger constructor uses up, and the trigger constructors leave CollisionInfo null.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public class CollisionExitInteractionEvent : InteractionEvent
    {
        public Collision CollisionInfo { get; private set; }
        public Collider HitCollider { get; private set; }

        public Vector3 Normal { get; private set; }
        public bool IsTrigger { get; private set; }

        public CollisionExitInteractionEvent(Component source, Collision collisionInfo) : base(source)
        {
            IsTrigger = false;
            CollisionInfo = collisionInfo;
            if (collisionInfo.contacts.Length > 0)
            {
                Normal = collisionInfo.contacts[0].normal;
            }
            else
            {
                Normal = Vector3.up;
            }
        }

        public CollisionExitInteractionEvent(Component source, Collider hitCollider) : base(source)
        {
            IsTrigger = true;
            HitCollider = hitCollider;
            Normal = Vector3.up;
        }

        /// <summary>
        /// Lets the caller set both the normal and whether the contact counts as a trigger.
        /// </summary>
        public CollisionExitInteractionEvent(Component source, Collider hitCollider, Vector3 normal, bool isTrigger) : base(source)
        {
            IsTrigger = isTrigger;
            HitCollider = hitCollider;
            Normal = normal;
        }
    }
}
