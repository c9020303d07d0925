/*
 * On a collision interaction, consumes the event and sends back a bounce event whose normal is
 * LocalBounceNormal rotated by this object's world rotation.
 */
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public class BounceInteractionSource : InteractionSource
    {
        public Vector3 LocalBounceNormal = Vector3.up;

        protected override void OnCollisionInteraction(CollisionInteractionEvent e)
        {
            e.Consume();
            e.SendBack(new BounceInteractionEvent(this, transform.rotation * LocalBounceNormal));
        }
    }
}
