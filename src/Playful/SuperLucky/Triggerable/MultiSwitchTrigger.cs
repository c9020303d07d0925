/*
 * Counts how many signal switches are on whenever a shared trigger arrives, and sends each
 * configured trigger whose required count matches exactly. MultiSwitchTrigger is a serialized pair
 * of a required count and an outgoing trigger name. SignalSwitchManager holds arrays of these and
 * of switches, and listens on one trigger name. On each notification it recounts every switch from
 * scratch, so no switch state is kept between checks.
 */
using UnityEngine;

using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;


namespace Playful.SuperLucky.Triggerable 
{
    /// <summary>
    /// Helper for sending shared triggers when multiple signal switches are toggled
    /// </summary>
    [System.Serializable]
    public class MultiSwitchTrigger {

        [Tooltip("The number of switches that must be thrown to fire the trigger.")]
        [SerializeField] int _numberOfSwitchesRequired;

        [Tooltip("The sharedTrigger string to be sent when the number of switches have been thrown.")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)]
        string _sendTrigger;

        public int GetNumberOfSwitchesRequired() {
            return _numberOfSwitchesRequired;
        }

        public string GetSendTrigger() {
            return _sendTrigger;
        }
    }

    public class SignalSwitchManager : MonoBehaviour {
        [SerializeField] SignalSwitch[] _switches;
        [SerializeField] MultiSwitchTrigger[] _triggers;

        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)]
        string _receiverOnSwitchThrown;

        void Start() {
            if(!string.IsNullOrEmpty(_receiverOnSwitchThrown)) {
                // When no listener name is set, CheckSwitches runs only if something calls it
                // directly.
                SharedTrigger.Listen(this, () => CheckSwitches(), _receiverOnSwitchThrown);
            }
        }

        /// <summary>
        /// Null entries in either array are skipped. The match is by equality, so a trigger
        /// requiring 2 fires whenever the count is exactly two, and again each time the count
        /// returns to two. It does not fire at three.
        /// </summary>
        public void CheckSwitches() {
            int count = 0;
            for(int i = 0; i < _switches.Length; i ++) {
                SignalSwitch switchPiece = _switches[i];

                if(switchPiece != null && switchPiece.On) {
                    count++;
                }
            }

            for(int i = 0; i < _triggers.Length; i ++) {
                MultiSwitchTrigger trigger = _triggers[i];
                if(trigger != null) {
                    if(count == trigger.GetNumberOfSwitchesRequired()) {
                        // fire the trigger
                        SharedTrigger.Send(this, trigger.GetSendTrigger(), this.gameObject);
                    }
                }
            }

        }
    }
}
