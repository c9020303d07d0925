/*
 * Describes the start of a contact, with the same normal rules as the exit event plus
 * SourceOrigin, the source's position at creation unless overridden. Each constructor delegates to
 * a public Init overload, which first calls the base Init(source). An Init call sets IsTrigger,
 * Normal and SourceOrigin, but only whichever of CollisionInfo or HitCollider it receives, so the
 * other keeps any earlier value.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public class CollisionInteractionEvent : InteractionEvent
    {
        public Collision CollisionInfo { get; private set; }
        public Collider HitCollider { get; private set; }

        public Vector3 Normal { get; private set; }
        public bool IsTrigger { get; private set; }

        public Vector3 SourceOrigin { get; private set; }

        public CollisionInteractionEvent(Component source, Collision collisionInfo)
        {
            Init(source, collisionInfo);
        }

        public CollisionInteractionEvent(Component source, Collider hitCollider)
        {
            Init(source, hitCollider);
        }

        public CollisionInteractionEvent(Component source, Collider hitCollider, Vector3 normal, bool isTrigger = false)
        {
            Init(source, hitCollider, normal, isTrigger);
        }

        /// <summary>
        /// The override is applied after the regular init and replaces the source's position.
        /// </summary>
        public CollisionInteractionEvent(Component source, Collision collisionInfo, Vector3 sourceOriginOverride) : this(source, collisionInfo)
        {
            SourceOrigin = sourceOriginOverride;
        }

        public void Init(Component source, Collision collisionInfo)
        {
            Init(source);

            IsTrigger = false;
            CollisionInfo = collisionInfo;
            // Only the first contact's normal is used; an empty contact list yields up.
            if (collisionInfo.contacts.Length > 0)
            {
                Normal = collisionInfo.contacts[0].normal;
            }
            else
            {
                Normal = Vector3.up;
            }
            // The source must be non-null, since its transform is read.
            SourceOrigin = source.transform.position;
        }

        public void Init(Component source, Collider hitCollider)
        {
            Init(source);

            IsTrigger = true;
            HitCollider = hitCollider;
            Normal = Vector3.up;
            SourceOrigin = source.transform.position;
        }

        public void Init(Component source, Collider hitCollider, Vector3 normal, bool isTrigger = false)
        {
            Init(source);

            IsTrigger = isTrigger;
            HitCollider = hitCollider;
            Normal = normal;
            SourceOrigin = source.transform.position;
        }

        /// <summary>
        /// Same as the override constructor, for reuse of an existing instance.
        /// </summary>
        public void Init(Component source, Collision collisionInfo, Vector3 sourceOriginOverride)
        {
            Init(source, collisionInfo);
            SourceOrigin = sourceOriginOverride;
        }
    }
}
