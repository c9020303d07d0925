/*
 * Copies type, sequence index and count from its template into a new event. Level and region come
 * from the world map manager at call time rather than from the template.
 */
using Playful.SuperLucky.WorldMap;
using System;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    [CreateAssetMenu(fileName = "SequencedCollectibleStatEvent", menuName = "StatTracking/SequencedCollectibleStatEvent", order = 5)]
    public class SequencedCollectibleStatEventAsset : StatEventScriptableObject
    {
        public SequencedCollectibleStatEvent SequencedStatEvent;
        public override IStatEvent GetCopyOfStatEvent()
        {
            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            return new SequencedCollectibleStatEvent(this.SequencedStatEvent.Type, this.SequencedStatEvent.SequenceIdx, this.SequencedStatEvent.Count, worldMapManager.GetCurrentLevelId(), worldMapManager.GetCurrentRegionId());
        }
    }
}
