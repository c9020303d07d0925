// Stand-in for InControl.InputDevice: a game pad whose controls a test sets; vibration asked of it is kept.
using System.Collections.Generic;

namespace InControl
{
    public class InputDevice
    {
        // The device InputManager.ActiveDevice gives while none is attached.
        public static readonly InputDevice Null = new InputDevice("None");

        readonly Dictionary<InputControlType, InputControl> _controls = new Dictionary<InputControlType, InputControl>();

        public InputDevice(string name)
        {
            Name = name;
        }

        public string Name { get; protected set; }

        public InputControl GetControl(InputControlType type)
        {
            // A control of any type is made on first request in this stub and kept, so every
            // device answers for every InputControlType; in InControl a control the device lacks
            // gives InputControl.Null.
            if (!_controls.TryGetValue(type, out var control)) _controls[type] = control = new InputControl(type);
            return control;
        }

        public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
        public InputControl Action2 { get { return GetControl(InputControlType.Action2); } }
        public InputControl Action3 { get { return GetControl(InputControlType.Action3); } }
        public InputControl Action4 { get { return GetControl(InputControlType.Action4); } }
        public InputControl DPadUp { get { return GetControl(InputControlType.DPadUp); } }
        public InputControl DPadDown { get { return GetControl(InputControlType.DPadDown); } }
        public InputControl DPadLeft { get { return GetControl(InputControlType.DPadLeft); } }
        public InputControl DPadRight { get { return GetControl(InputControlType.DPadRight); } }
        public InputControl LeftTrigger { get { return GetControl(InputControlType.LeftTrigger); } }
        public InputControl RightTrigger { get { return GetControl(InputControlType.RightTrigger); } }
        public InputControl LeftBumper { get { return GetControl(InputControlType.LeftBumper); } }
        public InputControl RightBumper { get { return GetControl(InputControlType.RightBumper); } }
        public InputControl LeftStickButton { get { return GetControl(InputControlType.LeftStickButton); } }
        public InputControl RightStickButton { get { return GetControl(InputControlType.RightStickButton); } }

        public TwoAxisInputControl LeftStick
        {
            // A new TwoAxisInputControl over the four direction controls is built on each read
            // here, while InControl keeps one per stick on the device.
            get { return new TwoAxisInputControl(GetControl(InputControlType.LeftStickLeft), GetControl(InputControlType.LeftStickRight), GetControl(InputControlType.LeftStickDown), GetControl(InputControlType.LeftStickUp)); }
        }

        public TwoAxisInputControl RightStick
        {
            get { return new TwoAxisInputControl(GetControl(InputControlType.RightStickLeft), GetControl(InputControlType.RightStickRight), GetControl(InputControlType.RightStickDown), GetControl(InputControlType.RightStickUp)); }
        }

        public ulong LastChangeTick
        {
            get
            {
                ulong last = 0;
                foreach (InputControl control in _controls.Values) if (control.LastChangeTick > last) last = control.LastChangeTick;
                return last;
            }
        }

        // The motor strength last asked for (0 when stopped).
        public float Vibration { get; private set; }

        public void Vibrate(float intensity) { Vibration = intensity; }

        public void StopVibration() { Vibration = 0f; }

        internal IEnumerable<InputControl> Controls { get { return _controls.Values; } }
    }
}
