/*
 * Holds the level and region that every game stat event carries, gives events a default merge
 * rule, and hands events to a processor. Subclasses supply RootStatKey, which processors use as
 * the first part of stat keys, and override the merge methods.
 */
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    public abstract class BaseGameStat : IStatEvent
    {
        public string LevelId { get; private set; }
        public string RegionId { get; private set; }
        public abstract string RootStatKey { get; }

        public BaseGameStat(string levelId, string regionId)
        {
            this.LevelId = levelId;
            this.RegionId = regionId;
        }

        public virtual bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            var asBaseStat = statEventToMergeWith as BaseGameStat;
            if (asBaseStat == null)
                return false;
            // Events merge by default only when both are BaseGameStat with equal level and region
            // ids. String == compares values, so two null ids also match.
            return (asBaseStat.LevelId == this.LevelId) && (asBaseStat.RegionId == this.RegionId);
        }
        public virtual void MergeWith(IStatEvent statEventToMergeWith)
        {
        }

        public void Process(IStatEventProcessor eventProcessor, string id = "")
        {
            // The processor, not the event, decides what to do based on the event's runtime type.
            eventProcessor.Process(this, id);
        }

        public virtual void DebugLog()
        {
        }

        /// <summary>
        /// Defaults to false; SequencedCollectibleStatEvent overrides it to return true.
        /// </summary>
        public virtual bool PersistsAfterDeath()
        {
            return false;
        }
    }
}
