// Stand-in for UnityEngine.Input: the keyboard and mouse of the stand-in engine. Nothing is pressed or moved unless the InControl
// stand-in's keyboard or mouse (InControl.Keyboard, InControl.Pointer) does it; a key counts as down or up in the frame after it changed.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        struct KeyState
        {
            public bool Pressed;
            public int ChangedFrame;
        }

        static readonly Dictionary<KeyCode, KeyState> _keys = new Dictionary<KeyCode, KeyState>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) { return _keys.TryGetValue(key, out var s) && s.Pressed; }

        public static bool GetKeyDown(KeyCode key) { return _keys.TryGetValue(key, out var s) && s.Pressed && s.ChangedFrame == Time.frameCount; }

        public static bool GetKeyUp(KeyCode key) { return _keys.TryGetValue(key, out var s) && !s.Pressed && s.ChangedFrame == Time.frameCount; }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        // A change made between frames shows in the next frame.
        internal static void SetKey(KeyCode key, bool pressed)
        {
            if (GetKey(key) == pressed) return;
            _keys[key] = new KeyState { Pressed = pressed, ChangedFrame = Time.frameCount + 1 };
        }

        internal static void ResetDevices()
        {
            _keys.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
