/*
 * Turns a bonk from anything other than the player into a bounce sent back along the main camera's
 * forward direction, using the normal and strong bounce distances and the platform-bounce jump
 * type.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
    public class BonkFace : InteractionReceiver<BonkInteractionEvent>
    {
        public float BounceDistance = 6f;

        public float StrongBounceDistance = 12f;

        public override void OnInteractionEvent(BonkInteractionEvent e)
        {
            if (e.IsPlayerInteraction)
            {
                return;
            }

            if (UnityEngine.Camera.main == null)
            {
                return;
            }

            // The event is consumed before replying, and only when a main camera exists to give
            // the bounce direction.
            e.Consume();
            e.SendBack(new BounceInteractionEvent(this, UnityEngine.Camera.main.transform.forward, BounceDistance, StrongBounceDistance, true, PlayerJumpType.PlatformBounce));
        }
    }
}
