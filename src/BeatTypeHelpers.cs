/*
 * Maps each BeatType to a duration multiplier: Quarter 0.25, Half 0.5, Double 2, and Full or any
 * unlisted value 1.
 */
using Playful.SuperLucky.Gameplay;
public static class BeatTypeHelpers
{
    public static float GetScale(this BeatType beatType)
    {
        switch (beatType)
        {
            case BeatType.Quarter:
                return 0.25f;
            case BeatType.Half:
                return 0.5f;
            case BeatType.Double:
                return 2.0f;
            case BeatType.Full:
            default:
                return 1f;
        }
    }
}
