/*
 * When enabled, sends a shared trigger if every name in CostumesRequired matches the active head
 * or body costume, ignoring case. The check runs only in OnEnable, so a later costume change
 * doesn't fire it until the object is enabled again.
 */
using System;
using Playful.SuperLucky.Player;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    /// <summary>
    /// Sends a Trigger when the desired costume(s) are equipped. Will send on Enable.
    /// </summary>
    public class CostumeSendTrigger : MonoBehaviour
    {
        [Tooltip("Trigger sent when the costume requirement is met.")]
        [SerializeField]
        private string _sendTrigger;

        public string[] CostumesRequired;

        private void OnEnable()
        {
            // An empty list passes and sends, while a null entry or any unmatched name aborts.
            // E.g. with head 'Cat' and body 'Robot', ['cat','robot'] sends but ['cat','dog'] does
            // not.
            for (int i = 0; i < CostumesRequired.Length; ++i)
            {
                var costume = CostumesRequired[i];
                if (costume == null ||
                    (string.Compare(PlayerCostumeManager.Instance.ActiveCostumeHead.name, costume,
                         StringComparison.OrdinalIgnoreCase) != 0 &&
                     string.Compare(PlayerCostumeManager.Instance.ActiveCostumeBody.name, costume,
                         StringComparison.OrdinalIgnoreCase) != 0))
                {
                    return; //Not a match
                }
            }

            DoTriggerSend();
        }

        private void DoTriggerSend()
        {
            if (!string.IsNullOrEmpty(_sendTrigger))
            {
                // Goes through the Component overload, so a name starting with local_ goes to this
                // object's local node and any other name to the global node.
                SharedTrigger.Send(this, _sendTrigger, gameObject, ClockworkTriggerType.Manual);
            }
        }
    }
}
