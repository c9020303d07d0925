/*
 * Makes a new score event from the template's score, at the level and region the world map manager
 * reports when called; the template's own ids are not used.
 */
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    [CreateAssetMenu(fileName = "ScoreStatEvent", menuName = "StatTracking/ScoreStatEvent", order = 3)]
    public class ScoreStatEventAsset : StatEventScriptableObject
    {
        public ScoreStatEvent StatEvent;

        public override IStatEvent GetCopyOfStatEvent()
        {
            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            return new ScoreStatEvent(this.StatEvent.Score, worldMapManager.GetCurrentLevelId(), worldMapManager.GetCurrentRegionId());
        }
    }
}
