/*
 * Creates a completion event that takes GameHook's current time as the completion time, and the
 * level and region the world map manager reports at call time.
 */
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    [CreateAssetMenu(fileName = "LevelCompleteStatEvent", menuName = "StatTracking/LevelCompleteStatEvent", order = 4)]
    public class LevelCompleteStatEventAsset : StatEventScriptableObject
    {
        public override IStatEvent GetCopyOfStatEvent()
        {
            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            return new LevelCompleteStatEvent(GameHook.Instance.CurrentTime, worldMapManager.GetCurrentLevelId(), worldMapManager.GetCurrentRegionId());
        }
    }
}
