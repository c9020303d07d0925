/*
 * Sends TriggerToSend from this GameObject whenever SendTheTrigger is called, and draws the
 * outgoing link in the editor.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Triggerable
{
    public class SendTrigger : MonoBehaviour
    {
        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string TriggerToSend;

        public void SendTheTrigger()
        {
            SharedTrigger.Send(this, TriggerToSend, this.gameObject);
        }

        /// <summary>
        /// Draws a visual link for the trigger name in the Scene view.
        /// </summary>
        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(TriggerToSend, this);
        }
    }
}
