/*
 * An event carrying a level's completion time; its constructor defaults to a time of 0 and empty
 * ids. It keeps the base merge rule, so completions of the same level and region merge and the
 * argument keeps the shorter time.
 */
using Playful.SuperLucky.WorldMap;
using System;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    [Serializable]
    public class LevelCompleteStatEvent : BaseGameStat
    {
        public float CompletionTime { get; private set; }

        public override string RootStatKey
        {
            get
            {
                return "LevelComplete";
            }
        }

        public LevelCompleteStatEvent(float time = 0, string levelId = "", string regionId = "") : base(levelId, regionId)
        {
            this.CompletionTime = time;
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            var asLevelComplete = statEventToMergeWith as LevelCompleteStatEvent;
            if (asLevelComplete == null)
                return;
            // For example, 80 merged into 95 leaves the argument at 80.
            asLevelComplete.CompletionTime = Mathf.Min(asLevelComplete.CompletionTime, this.CompletionTime);
        }

        public override void DebugLog()
        {
        }
    }
}
