/*
 * Masking kinds (off, hard or soft) and offset modes (percentage or pixels).
 */
namespace TMPro
{
    public enum MaskingTypes { MaskOff = 0, MaskHard = 1, MaskSoft = 2 };
    public enum MaskingOffsetMode { Percentage = 0, Pixel = 1 };
}
