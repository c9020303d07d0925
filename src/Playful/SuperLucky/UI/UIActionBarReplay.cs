/*
 * Shows a single Replay prompt in an action bar and redraws it whenever the last-used input type
 * changes. Start builds a local action set with Replay bound by default to Action1. It subscribes
 * to both its own and the UI input manager's input-type events, then fills the bar using the
 * player input manager's current gamepad flag. OnDestroy removes both subscriptions.
 */
using InControl;
using Playful.SuperLucky.Input;
using UnityEngine;

namespace Playful.SuperLucky.UI
{
    public class UIActionBarReplay : MonoBehaviour
    {
        [SerializeField] private UIActionBar _actionBar;

        private Actions _actions;

        private bool _wasGamepadLastDeviceUsed;

        /// <summary>
        /// A device binding source counts as gamepad; every other source type counts as not
        /// gamepad.
        /// </summary>
        private void InputTypeChanged(BindingSourceType type)
        {
            _wasGamepadLastDeviceUsed = type == BindingSourceType.DeviceBindingSource;
            _actionBar.RefreshActions(_wasGamepadLastDeviceUsed);
        }

        void Start()
        {
            _actions = new Actions();
            // The default binding is added only in Initialize, so it has to run before the bar
            // reads the action's bindings.
            _actions.Initialize();
            _actions.OnLastInputTypeChanged += InputTypeChanged;
            UIInputManager.GetActions().OnLastInputTypeChanged += InputTypeChanged;
            _wasGamepadLastDeviceUsed = PlayerInputManager.WasGamepadLastDeviceUsed;
            _actionBar.SetActions(_actions.GetValidActions(), _wasGamepadLastDeviceUsed);
        }

        private void OnDestroy()
        {
            _actions.OnLastInputTypeChanged -= InputTypeChanged;
            UIInputManager.GetActions().OnLastInputTypeChanged -= InputTypeChanged;
        }

        /// <summary>
        /// Minimal action set whose only role here is supplying the Replay control to the bar.
        /// </summary>
        private class Actions : PlayerActionSet
        {
            public PlayerAction Replay;

            public Actions()
            {
                Replay = CreatePlayerAction("Replay", "Demo_Replay");
            }

            public void Initialize()
            {
                Replay.AddDefaultBinding(InputControlType.Action1);
            }

            public IInputControl[] GetValidActions()
            {
                return new IInputControl[]
                {
                    Replay
                };
            }
        }
    }
}
