// Stand-in for InControl.MouseBindingSource: a binding to a mouse button; the mouse's moves and wheel read as still.
using UnityEngine;

namespace InControl
{
    public class MouseBindingSource : BindingSource
    {
        public MouseBindingSource(Mouse control)
        {
            Control = control;
        }

        public Mouse Control { get; private set; }

        public override string Name
        {
            get
            {
                switch (Control)
                {
                    case Mouse.LeftButton: return "Left Mouse Button";
                    case Mouse.RightButton: return "Right Mouse Button";
                    case Mouse.MiddleButton: return "Middle Mouse Button";
                    default: return "Mouse " + Control;
                }
            }
        }

        public override BindingSourceType BindingSourceType { get { return BindingSourceType.MouseBindingSource; } }

        internal KeyCode Button
        {
            get
            {
                switch (Control)
                {
                    case Mouse.LeftButton: return KeyCode.Mouse0;
                    case Mouse.RightButton: return KeyCode.Mouse1;
                    case Mouse.MiddleButton: return KeyCode.Mouse2;
                    case Mouse.Button4: case Mouse.Button5: case Mouse.Button6: case Mouse.Button7: return KeyCode.Mouse3 + (Control - Mouse.Button4);
                    default: return KeyCode.None;
                }
            }
        }

        internal override float GetValue(InputDevice device, bool previous)
        {
            KeyCode button = Button;
            // Mouse moves and the scroll wheel always read 0 in this stub, unlike InControl, which
            // reads the mouse's movement and wheel for these controls.
            if (button == KeyCode.None) return 0f;
            bool pressed = UnityEngine.Input.GetKey(button);
            if (previous && (UnityEngine.Input.GetKeyDown(button) || UnityEngine.Input.GetKeyUp(button))) pressed = !pressed;
            return pressed ? 1f : 0f;
        }

        internal override string Save() { return "M:" + Control; }
    }
}
