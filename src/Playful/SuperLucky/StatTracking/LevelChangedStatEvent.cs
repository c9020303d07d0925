/*
 * An event for entering a level, carrying the level's name with its level and region ids. It never
 * merges with any event, even another change into the same level, so each level change stays
 * separate.
 */
using System;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    [Serializable]
    public class LevelChangedStatEvent : BaseGameStat
    {
        public string LevelName { get; private set; }
        public LevelChangedStatEvent(string levelId, string regionId, string levelName) : base(levelId, regionId)
        {
            LevelName = levelName;
        }
        public override string RootStatKey
        {
            get
            {
                return "LevelChanged";
            }
        }

        public override bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            return false;
        }
    }
}
