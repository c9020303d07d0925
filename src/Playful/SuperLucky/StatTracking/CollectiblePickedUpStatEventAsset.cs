/*
 * Holds a pickup template set in the editor and turns it into fresh events at the current map
 * position. GetCopyOfStatEvent copies type and count from the template but takes level and region
 * from the world map manager at call time, so the template's own ids are not used.
 */
using Playful.SuperLucky.WorldMap;
using System;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    // An object for holding picked up stat events.
    [CreateAssetMenu(fileName = "CollectiblePickedUpStatEvent", menuName = "StatTracking/CollectiblePickedUpStatEvent", order = 2)]
    public class CollectiblePickedUpStatEventAsset : StatEventScriptableObject
    {
        public CollectiblePickedUpStatEvent PickedUpStatEvent;

        public override IStatEvent GetCopyOfStatEvent()
        {
            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            return new CollectiblePickedUpStatEvent(PickedUpStatEvent.Type, worldMapManager.GetCurrentLevelId(), worldMapManager.GetCurrentRegionId(), PickedUpStatEvent.Count);
        }

        /// <summary>
        /// Stores the given event as the template by reference, so later changes to that object
        /// show up in later copies.
        /// </summary>
        public void Init(CollectiblePickedUpStatEvent statEvent)
        {
            PickedUpStatEvent = statEvent;
        }
    }
}
