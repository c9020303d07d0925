// Stand-in for InControl.Mouse: the mouse buttons, axes and wheel a mouse binding can hold.
namespace InControl
{
    public enum Mouse
    {
        None,
        LeftButton,
        RightButton,
        MiddleButton,
        NegativeX,
        PositiveX,
        NegativeY,
        PositiveY,
        PositiveScrollWheel,
        NegativeScrollWheel,
        Button4,
        Button5,
        Button6,
        Button7,
        Button8,
        Button9
    }
}
