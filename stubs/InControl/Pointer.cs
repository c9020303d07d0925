// Stand-in only: the mouse a test moves and clicks as a player would. It moves the engine's pointer and presses the
// engine's mouse buttons, so mouse bindings and UnityEngine.Input (mousePosition, GetMouseButton) both see it.
using UnityEngine;

namespace InControl
{
    public static class Pointer
    {
        public static void MoveTo(Vector2 screenPoint) { UnityEngine.Input.mousePosition = screenPoint; }

        public static void Press(Mouse button) { UnityEngine.Input.SetKey(new MouseBindingSource(button).Button, true); }

        public static void Release(Mouse button) { UnityEngine.Input.SetKey(new MouseBindingSource(button).Button, false); }
    }
}
