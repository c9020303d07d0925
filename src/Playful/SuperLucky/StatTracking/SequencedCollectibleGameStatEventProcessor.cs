/*
 * Sums collectible counts per type and sequence index at level, region and global scope, then
 * sends a telemetry event naming that type and index.
 */
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Telemetry;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    public class SequencedCollectibleGameStatEventProcessor : BaseGameStatEventProcessor
    {
        public SequencedCollectibleGameStatEventProcessor(StatTracker statTracker) : base(statTracker)
        {

        }

        public override void Process(IStatEvent statEvent, string id = "")
        {
            var asPlatformEnemyAchievement = statEvent as SequencedCollectibleStatEvent;
            if (asPlatformEnemyAchievement != null)
            {
                // For example, type Lucky with index 2 gives "Lucky.2". Level L1 then adds to
                // "SequencedCollectible.L1.Lucky.2", region R1 adds to
                // "SequencedCollectible.R1.Lucky.2", and the global key is
                // "SequencedCollectible.Lucky.2".
                var sequencePrefix = asPlatformEnemyAchievement.Type + "." + asPlatformEnemyAchievement.SequenceIdx;
				var levelKeyStr = GetLevelKey(asPlatformEnemyAchievement) + "." + sequencePrefix;
                Tracker.UpdateStat(levelKeyStr, asPlatformEnemyAchievement.Count, RecordStatManager.StatStorage.UpdateType.Sum);
                var regionKeyStr = GetRegionKey(asPlatformEnemyAchievement) + "." + sequencePrefix;
                Tracker.UpdateStat(regionKeyStr, asPlatformEnemyAchievement.Count, RecordStatManager.StatStorage.UpdateType.Sum);
                var globalKeyStr = GetGlobalKey(asPlatformEnemyAchievement) + "." + sequencePrefix;
                Tracker.UpdateStat(globalKeyStr, asPlatformEnemyAchievement.Count, RecordStatManager.StatStorage.UpdateType.Sum);

                var collectedEvent = new TelemetryClientWrapper.ItemCollectedEvent();
                // Telemetry uses the same prefix, so it reports type and index but not level or
                // region; id is passed through from Process.
                collectedEvent.SetValues(sequencePrefix, id);
                TelemetryClientWrapper.FireEvent( collectedEvent );
            }
        }
    }
}
