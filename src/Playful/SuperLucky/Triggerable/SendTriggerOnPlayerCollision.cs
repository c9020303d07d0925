/*
 * Sends TriggerToSend when the base collision class reports the player entering, optionally only
 * when the player is higher than this object.
 */
using UnityEngine;
using Playful.Unity;
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Triggerable
{
    public class SendTriggerOnPlayerCollision : TriggerOnPlayerCollision
    {

        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string TriggerToSend;
        public bool OnlySendIfAbove = false; 

        protected override void OnPlayerEnter(PlayerController player)
        {
            if(OnlySendIfAbove)
            {
                // Strictly above and vertical only: with this object at y 2, a player at y 2 sends
                // nothing, and one at y 2.1 sends whatever its horizontal offset.
                if(player.transform.position.y <= transform.position.y)
                {
                    return;
                }
            }
            SharedTrigger.Send(this, TriggerToSend, this.gameObject);
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(TriggerToSend, this);
        }
    }
}
