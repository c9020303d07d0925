// Stand-in for InControl.InputManager: the attached devices, the active one, and the tick (the engine frame). Action sets
// are brought up to date once a frame, on the first read of input in that frame.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        static readonly List<InputDevice> _devices = new List<InputDevice>();
        static readonly List<PlayerActionSet> _actionSets = new List<PlayerActionSet>();
        static int _updatedFrame = -1;

        public static ReadOnlyCollection<InputDevice> Devices { get { return _devices.AsReadOnly(); } }

        public static ulong CurrentTick { get { return (ulong)Mathf.Max(0, Time.frameCount); } }

        // The attached device that changed last, else InputDevice.Null.
        public static InputDevice ActiveDevice
        {
            get
            {
                InputDevice active = null;
                foreach (InputDevice device in _devices)
                    if (active == null || device.LastChangeTick > active.LastChangeTick) active = device;
                return active ?? InputDevice.Null;
            }
        }

        public static void AttachDevice(InputDevice device)
        {
            if (device != null && !_devices.Contains(device)) _devices.Add(device);
        }

        public static void DetachDevice(InputDevice device) { _devices.Remove(device); }

        internal static void AddActionSet(PlayerActionSet set) { _actionSets.Add(set); }

        internal static void RemoveActionSet(PlayerActionSet set) { _actionSets.Remove(set); }

        internal static void UpdateIfNeeded()
        {
            if (_updatedFrame == Time.frameCount) return;
            _updatedFrame = Time.frameCount;
            foreach (PlayerActionSet set in _actionSets.ToArray()) set.Update();
        }
    }
}
