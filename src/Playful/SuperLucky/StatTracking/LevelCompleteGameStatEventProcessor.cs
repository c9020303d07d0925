/*
 * Stores a completion time twice per level: as the last time, which is always overwritten, and as
 * the best time, which keeps the smallest time seen.
 */
using Playful.SuperLucky.Records;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    public class LevelCompleteGameStatEventProcessor : BaseGameStatEventProcessor
    {
        public const string LastTimeKey = "LastTime";
        public const string BestTimeKey = "BestTime";

        public LevelCompleteGameStatEventProcessor(StatTracker statTracker) : base(statTracker)
        {
        }

        public override void Process(IStatEvent statEvent, string id = "")
        {
            var asPickedUp = statEvent as LevelCompleteStatEvent;
            if (asPickedUp != null)
            {
                var levelKeyStr = GetLevelKey(asPickedUp) + "." + LastTimeKey;
                // For example, under "LevelComplete.L1.LastTime", a run of 95 after a run of 80
                // sets the value to 95.
                Tracker.UpdateStat(levelKeyStr, asPickedUp.CompletionTime, RecordStatManager.StatStorage.UpdateType.Replace);
                levelKeyStr = GetLevelKey(asPickedUp) + "." + BestTimeKey;
                // The same two runs leave "LevelComplete.L1.BestTime" at 80, through Min.
                Tracker.UpdateStat(levelKeyStr, asPickedUp.CompletionTime, RecordStatManager.StatStorage.UpdateType.Min);
            }
        }
    }
}
