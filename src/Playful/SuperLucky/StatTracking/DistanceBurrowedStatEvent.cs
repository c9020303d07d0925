/*
 * A burrow event that carries an integer distance along with level and region. It merges only with
 * other burrow events of the same level and region, by adding its distance into the argument.
 */
using Playful.SuperLucky.WorldMap;
using System;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    [Serializable]
    public class DistanceBurrowedStatEvent : BaseGameStat
    {
        public int DistanceBurrowed;

        public override string RootStatKey
        {
            get
            {
                return "DistanceBurrowed";
            }
        }

        public DistanceBurrowedStatEvent(int distanceBurrowed, string levelId, string regionId) : base(levelId, regionId)
        {
            levelId = LevelId;
            regionId = RegionId;
            this.DistanceBurrowed = distanceBurrowed;
        }

        public override bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            // This type check stops burrow events from merging with other event kinds that share
            // level and region, which the base rule alone would allow.
            var asCollectible = statEventToMergeWith as DistanceBurrowedStatEvent;
            if (asCollectible == null)
                return false;
            return base.CanMergeWith(statEventToMergeWith);
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            var asDistanceBurrowed = statEventToMergeWith as DistanceBurrowedStatEvent;
            if (asDistanceBurrowed == null)
                return;
            // For example, 4 merged into 10 leaves the argument at 14.
            asDistanceBurrowed.DistanceBurrowed += this.DistanceBurrowed;
        }

        public override void DebugLog()
        {

        }
    }
}
