/*
 * A collectible event within a numbered sequence, holding a type, an index in the sequence and a
 * count, along with level and region. It merges only with events of the same type, index, level
 * and region, by adding counts into the argument. Unlike the base, PersistsAfterDeath returns true
 * for it.
 */
using Playful.SuperLucky.WorldMap;
using System;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    [Serializable]
    public class SequencedCollectibleStatEvent : BaseGameStat
    {
        public enum SequencedType
        {
            Lucky,
            Shamrock
        };

        public SequencedType Type;
        public int Count;
        public int SequenceIdx;
        public override string RootStatKey
        {
            get
            {
                return "SequencedCollectible";
            }
        }
        public SequencedCollectibleStatEvent(SequencedType type, int sequenceIdx, int count, string levelId, string regionId) : base(levelId, regionId)
        {
            this.Type = type;
            this.Count = count;
            this.SequenceIdx = sequenceIdx;
        }

        public override bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            var asCollectible = statEventToMergeWith as SequencedCollectibleStatEvent;
            if (asCollectible == null)
                return false;
            // SequenceIdx is compared here, so events for different sequences of the same type
            // stay separate.
            return (asCollectible.Type == this.Type) && (asCollectible.SequenceIdx == this.SequenceIdx) && base.CanMergeWith(statEventToMergeWith);
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            var asCollectible = statEventToMergeWith as SequencedCollectibleStatEvent;
            if (asCollectible == null)
                return;
            // For example, 1 merged into 4 leaves the argument at 5.
            asCollectible.Count += this.Count;
        }

        public override void DebugLog()
        {
        }
        public override bool PersistsAfterDeath()
        {
            return true;
        }

    }
}
