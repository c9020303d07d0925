/*
 * Adds each enemy defeat count to four totals: per level, per region and global for that enemy
 * name, plus one overall total across all enemies.
 */
using Playful.SuperLucky.Records;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    public class EnemyDefeatedGameStatEventProcessor : BaseGameStatEventProcessor
    {
        public EnemyDefeatedGameStatEventProcessor(StatTracker statTracker) : base(statTracker)
        {
        }

        public override void Process(IStatEvent statEvent, string id = "")
        {
            var asPickedUp = statEvent as EnemyDefeatedStatEvent;
            if (asPickedUp != null)
            {
                // For example, name "Bat", level "L1", region "R1" and Count 2 add 2 to
                // "EnemyDefeated.L1.Bat", "EnemyDefeated.R1.Bat", "EnemyDefeated.Bat" and
                // "EnemyDefeated".
                var levelKeyStr = GetLevelKey(asPickedUp) + "." + asPickedUp.EnemyName;
                Tracker.UpdateStat(levelKeyStr, asPickedUp.Count, RecordStatManager.StatStorage.UpdateType.Sum);
                var regionKeyStr = GetRegionKey(asPickedUp) + "." + asPickedUp.EnemyName;
                Tracker.UpdateStat(regionKeyStr, asPickedUp.Count, RecordStatManager.StatStorage.UpdateType.Sum);
                var globalKeyStr = GetGlobalKey(asPickedUp) + "." + asPickedUp.EnemyName;
                Tracker.UpdateStat(globalKeyStr, asPickedUp.Count, RecordStatManager.StatStorage.UpdateType.Sum);
                Tracker.UpdateStat(asPickedUp.RootStatKey, asPickedUp.Count, RecordStatManager.StatStorage.UpdateType.Sum);
            }
        }
    }
}
