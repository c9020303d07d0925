// Stand-in for InControl.DeviceBindingSource: a binding to a control of the action set's game pad.
namespace InControl
{
    public class DeviceBindingSource : BindingSource
    {
        public DeviceBindingSource(InputControlType control)
        {
            Control = control;
        }

        public InputControlType Control { get; private set; }

        public override string Name { get { return Control.ToString(); } }

        public override BindingSourceType BindingSourceType { get { return BindingSourceType.DeviceBindingSource; } }

        internal override float GetValue(InputDevice device, bool previous)
        {
            if (device == null) return 0f;
            return device.GetControl(Control).ValueAt(UnityEngine.Time.frameCount - (previous ? 1 : 0));
        }

        /// <summary>
        /// Saves as text here. InControl's DeviceBindingSource writes its control to a BinaryWriter
        /// instead.
        /// </summary>
        internal override string Save() { return "D:" + Control; }
    }
}
