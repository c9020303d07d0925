/*
 * Flips every switch in a group when a named shared trigger is received, using either each
 * switch's SilentToggle or its Toggle, depending on a serialized flag.
 */
using UnityEngine;
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;

namespace Playful.SuperLucky.Triggerable
{
    /// <summary>
    /// Helper for toggling a group of signal switches.
    /// </summary>
    public class SignalSwitchToggleGroup : MonoBehaviour {

        [SerializeField] SignalSwitch[] _switches;

        [Tooltip("The trigger which is received to toggle the switches")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)]
        string _startToggleTrigger;

        /// <summary>
        /// Defaults to true, so a newly added group uses SilentToggle unless this is cleared.
        /// </summary>
        [Tooltip("If true, switches will toggle but not send triggers/signals")]
        [SerializeField]
        bool _silentToggle = true;

        void Start() {
            if (!string.IsNullOrEmpty(_startToggleTrigger)) {
                SharedTrigger.Listen(this, () => ToggleSwitches(), _startToggleTrigger);
            }
        }

        /// <summary>
        /// Null slots in the array are skipped, and every switch in one call is toggled in the same
        /// mode.
        /// </summary>
        private void ToggleSwitches()
        {
            for(int i = 0; i < _switches.Length; i ++) {
                if(_switches[i] != null) {
                    if(_silentToggle) {
                        _switches[i].SilentToggle();
                    }
                    else {
                        _switches[i].Toggle();
                    }
                }
            }
        }
    }
}
