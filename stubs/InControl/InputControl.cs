// Stand-in for InControl.InputControl: one control of a device. A test sets its value as a pad would (SetValue); the value
// shows from the next frame, and pressed/released edges last that one frame.
using UnityEngine;

namespace InControl
{
    public class InputControl
    {
        float _value;
        float _lastValue;
        int _changedFrame = int.MinValue;

        public InputControl(InputControlType target)
        {
            Target = target;
        }

        public InputControlType Target { get; private set; }

        public float Value { get { return ValueAt(Time.frameCount); } }

        public bool IsPressed { get { return Value > 0f; } }

        public bool WasPressed { get { return IsPressed && ValueAt(Time.frameCount - 1) <= 0f; } }

        public bool WasReleased { get { return !IsPressed && ValueAt(Time.frameCount - 1) > 0f; } }

        public ulong LastChangeTick { get { return _changedFrame > 0 ? (ulong)_changedFrame : 0UL; } }

        // Stand-in only: the device reports a new value (0 released, 1 fully pressed).
        public void SetValue(float value)
        {
            int next = Time.frameCount + 1;
            if (_changedFrame != next)
            {
                if (ValueAt(Time.frameCount) == value) return;
                _lastValue = ValueAt(Time.frameCount);
            }
            _value = value;
            _changedFrame = next;
        }

        internal float ValueAt(int frame) { return frame >= _changedFrame ? _value : _lastValue; }
    }
}
