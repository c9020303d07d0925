/*
 * An enemy defeat event that holds the enemy name and a count, along with level and region. Two
 * events merge only when names, levels and regions all match, and merging adds this event's count
 * into the argument.
 */
using System;
using UnityEngine;

using Playful.SuperLucky.Records;
using Playful.Unity.Config;
using Playful.SuperLucky.Telemetry;

using Playful.SuperLucky.WorldMap;

namespace Playful.SuperLucky.StatTracking
{
    [Serializable]
    public class EnemyDefeatedStatEvent : BaseGameStat
    {
        public string EnemyName;
        public int Count;

        public override string RootStatKey
        {
            get
            {
                return "EnemyDefeated";
            }
        }
        public EnemyDefeatedStatEvent(string name, string levelId, string regionId, int count) : base(levelId, regionId)
        {
            EnemyName = name;
            Count = count;
        }

        public override bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            var asEnemyStat = statEventToMergeWith as EnemyDefeatedStatEvent;
            if (asEnemyStat == null)
                return false;
            // Names compare by value, so different enemies in the same level stay separate and
            // each per-enemy key stays correct.
            return (asEnemyStat.EnemyName == this.EnemyName) && base.CanMergeWith(statEventToMergeWith);
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            var asEnemyStat = statEventToMergeWith as EnemyDefeatedStatEvent;
            if (asEnemyStat == null)
                return;
            // For example, 1 merged into 2 leaves the argument at 3.
            asEnemyStat.Count += this.Count;
        }

        public override void DebugLog()
        {
        }
    }
}
