/*
 * Playback states stored as UInt32, with fixed values from zero to three.
 */
using System;

namespace Playful.Unity.Bink
{
    public enum BinkPlaybackState : UInt32
    {
        Playing = 0,
        Paused = 1,
        Gotoing = 2,
        AtEnd = 3
    }
}
