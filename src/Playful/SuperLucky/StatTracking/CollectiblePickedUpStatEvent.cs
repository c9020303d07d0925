/*
 * A pickup event that holds a collectible type and a count, tagged with level and region. Events
 * of the same type, level and region fold together by adding counts. Shamrocks never merge,
 * because the processor uses their Count as a per-level index rather than an amount.
 */
using Playful.SuperLucky.WorldMap;
using System;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    [Serializable]
    public class CollectiblePickedUpStatEvent : BaseGameStat
    {
        public enum CollectibleType
        {
            Coin,
            BigCoin,
            Present,
            Shamrock,
            PointsGem,
            Heart,
            Life
        };

        public CollectibleType Type;
        public int Count;

        public override string RootStatKey
        {
            get
            {
                // Root of every key this event produces, such as "CollectiblePickedUp.L1.Coin".
                return "CollectiblePickedUp";
            }
        }

        public CollectiblePickedUpStatEvent(CollectibleType type, string levelId, string regionId, int count) : base(levelId, regionId)
        {
            this.Type = type;
            this.Count = count;
        }

        public override bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            var asCollectible = statEventToMergeWith as CollectiblePickedUpStatEvent;
            if (asCollectible == null)
                return false;
            // Only events of the same collectible type and the same level and region merge; shamrocks never merge.
            return (asCollectible.Type == this.Type) && (this.Type != CollectibleType.Shamrock) && base.CanMergeWith(statEventToMergeWith);
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            var asCollectible = statEventToMergeWith as CollectiblePickedUpStatEvent;
            if (asCollectible == null)
                return;
            // The count is added into the argument, and this event is left unchanged; for example,
            // 3 merged into 5 leaves the argument at 8.
            asCollectible.Count += this.Count;
        }

        public override void DebugLog()
        {
        }
    }
}
