/*
 * Nine anchor points, listed column by column: left, center, then right, each from top to bottom.
 */
namespace InControl
{
    public enum TouchControlAnchor
    {
        TopLeft,
        CenterLeft,
        BottomLeft,
        TopCenter,
        Center,
        BottomCenter,
        TopRight,
        CenterRight,
        BottomRight
    }
}
