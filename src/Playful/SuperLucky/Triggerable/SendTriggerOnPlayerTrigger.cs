/*
 * Sends TriggerToSend each time the base trigger class reports the player entering, with no
 * position check, and draws the link in the editor.
 */
using UnityEngine;
using Playful.Unity;
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Triggerable
{
    public class SendTriggerOnPlayerTrigger : TriggerOnPlayerTrigger
    {

        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string TriggerToSend;

        protected override void OnPlayerEnter(PlayerController player)
        {
            SharedTrigger.Send(this, TriggerToSend, this.gameObject);
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(TriggerToSend, this);
        }
    }
}
