/*
 * Adds each burrow event's distance to the profile's lifetime distance. When an achievement
 * handler is registered, it also reports progress toward the burrow distance achievement as a
 * percentage of 8000.
 */
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Telemetry;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    public class DistanceBurrowedGameStatEventProcessor : BaseGameStatEventProcessor
    {
        public DistanceBurrowedGameStatEventProcessor(StatTracker statTracker) : base(statTracker)
        {
        }

        public override void Process(IStatEvent statEvent, string id = "")
        {
            var asDistanceBurrowed = statEvent as DistanceBurrowedStatEvent;
            if (asDistanceBurrowed != null)
            {
                // The profile total grows even when no handler is registered, because the early
                // return comes after this line.
                SuperLuckyRecordManager.Instance.ProfileStats.DistanceBurrowed.Increment(asDistanceBurrowed.DistanceBurrowed);

                var handler = TypeRegistry.Resolve<IAchievementHandler>();
                if (handler == null)
                    return;

                float distanceTravelled = SuperLuckyRecordManager.Instance.ProfileStats.DistanceBurrowed.GetValue();
                string distanceAchievementID = AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_BURROWDISTANCE);
                UnityEngine.Debug.Log("TotalDistanceBurrowed:  " + distanceTravelled.ToString() + "m");
                // Uses float division and then truncates: 2000 burrowed gives (2000 / 8000) * 100
                // = 25. Totals past 8000 give values above 100.
                handler.UpdateAchievementProgress(distanceAchievementID, (int)((distanceTravelled /8000) * 100));
            }
        }
    }
}
