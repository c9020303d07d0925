/*
 * GetCopyOfStatEvent builds a new defeat event from the template's name and count. It places the
 * event at the level and region the world map manager reports at call time, not at those stored in
 * the template.
 */
using Playful.SuperLucky.WorldMap;
using System;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    // A ScriptableObject for holding an EnemyDefeatedStatEvent.
    [CreateAssetMenu(fileName = "EnemyDefeated", menuName = "StatTracking/EnemyDefeatedStatEvent", order = 3)]
    public class EnemyDefeatedStatEventAsset : StatEventScriptableObject
    {
        public EnemyDefeatedStatEvent StatEvent;

        public override IStatEvent GetCopyOfStatEvent()
        {
            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            return new EnemyDefeatedStatEvent(this.StatEvent.EnemyName, worldMapManager.GetCurrentLevelId(), worldMapManager.GetCurrentRegionId(), this.StatEvent.Count);
        }
    }
}
