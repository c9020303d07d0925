/*
 * Relays shared triggers: Start listens for every non-empty name in _receiveTriggers, and any of
 * them arriving makes DoTriggerSend send _sendTrigger from this GameObject.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Triggerable
{
    public class ReceiveTriggerSendTrigger : MonoBehaviour
    {
        [Tooltip("If any of these triggers is received, the outgoing trigger will be sent")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)]
        string[] _receiveTriggers;

        [Tooltip("Trigger sent when trigger is received.")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)]
        string _sendTrigger;

        void Start()
        {
            for (int i = 0; i < _receiveTriggers.Length; ++i)
            {
                // Blank slots in the inspector array register nothing.
                if (!string.IsNullOrEmpty(_receiveTriggers[i]))
                {
                    SharedTrigger.Listen(this, DoTriggerSend, _receiveTriggers[i]);
                }
            }
        }

        void DoTriggerSend()
        {
            // With no outgoing name set, received triggers are dropped.
            if (!string.IsNullOrEmpty(_sendTrigger))
            {
                SharedTrigger.Send(this, _sendTrigger, gameObject);
            }
        }
    }
}
