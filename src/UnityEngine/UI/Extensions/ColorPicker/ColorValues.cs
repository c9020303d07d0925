/*
 * Color picker channels, with R, G, B and A as zero to three, followed by hue, saturation and
 * value.
 */
namespace UnityEngine.UI.Extensions.ColorPicker
{
    public enum ColorValues
    {
        R = 0,
        G = 1,
        B = 2,
        A = 3,
        Hue = 4,
        Saturation = 5,
        Value = 6
    }
}
