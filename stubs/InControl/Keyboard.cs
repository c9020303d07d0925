// Stand-in only: the keyboard a test presses as a player would. It presses the engine's keys, so key bindings and
// UnityEngine.Input both see it (Shift, Alt, Control and Command press their left key).
namespace InControl
{
    public static class Keyboard
    {
        public static void Press(Key key) { Set(key, true); }

        public static void Release(Key key) { Set(key, false); }

        static void Set(Key key, bool pressed)
        {
            switch (key)
            {
                case Key.Shift: key = Key.LeftShift; break;
                case Key.Alt: key = Key.LeftAlt; break;
                case Key.Command: key = Key.LeftCommand; break;
                case Key.Control: key = Key.LeftControl; break;
            }
            foreach (UnityEngine.KeyCode code in KeyInfo.Of(key).KeyCodes) UnityEngine.Input.SetKey(code, pressed);
        }
    }
}
