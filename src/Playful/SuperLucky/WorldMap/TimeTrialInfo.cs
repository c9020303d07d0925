using System;

namespace Playful.SuperLucky.WorldMap
{
    /// <summary>
    /// A level's time-trial settings, stored with its LevelMeta; these scripts do not read them.
    /// </summary>
    [Serializable]
    public class TimeTrialInfo
    {
    }
}
