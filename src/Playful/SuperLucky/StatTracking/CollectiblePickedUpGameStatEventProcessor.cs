/*
 * Records collectible pickups as level, region and global stat totals, updates profile counters
 * and coin achievements, and sends a telemetry event for each pickup. Shamrocks count once per
 * level and index: the event's Count becomes the shamrock's index in the key, and a nonzero stored
 * value marks that shamrock as already taken. Other collectibles add Count to all three totals
 * every time.
 */
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Telemetry;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    public class CollectiblePickedUpGameStatEventProcessor : BaseGameStatEventProcessor
    {
        public CollectiblePickedUpGameStatEventProcessor(StatTracker statTracker) : base(statTracker)
        {
        }

        public override void Process(IStatEvent statEvent, string id = "")
        {
            var asPickedUp = statEvent as CollectiblePickedUpStatEvent;
            if (asPickedUp != null)
            {
                if (asPickedUp.Type == CollectiblePickedUpStatEvent.CollectibleType.Shamrock)
                {
                    // For example, level key "CollectiblePickedUp.L1" with Count 3 gives
                    // "CollectiblePickedUp.L1.Shamrock.3", so there is one key per shamrock slot.
                    var shamrockKeyStr = GetLevelKey(asPickedUp) + "." + asPickedUp.Type + "." + asPickedUp.Count;
                    float alreadyCollected = Tracker.GetStatValue(shamrockKeyStr, true);
                    // Only a stored value of zero counts as new, so picking up the same shamrock
                    // again adds nothing to the region, global or profile totals.
                    if (alreadyCollected == 0f)
                    {
                        Tracker.UpdateStat(shamrockKeyStr, 1f, RecordStatManager.StatStorage.UpdateType.Sum, true);
                        // The region and global shamrock totals grow by 1 per new shamrock, not by
                        // Count.
                        Tracker.UpdateStat(GetRegionKey(asPickedUp) + "." + asPickedUp.Type, 1f, RecordStatManager.StatStorage.UpdateType.Sum, true);
                        Tracker.UpdateStat(GetGlobalKey(asPickedUp) + "." + asPickedUp.Type, 1f, RecordStatManager.StatStorage.UpdateType.Sum, false);
                        SuperLuckyRecordManager.Instance.ProfileStats.TotalShamrocksCollected.Increment(1f);
                    }
                }
                else
                {
                    // Here Count is an amount. It is added to the level, region and global totals
                    // under keys ending in the type name, such as "CollectiblePickedUp.L1.Coin".
                    Tracker.UpdateStat(GetLevelKey(asPickedUp) + "." + asPickedUp.Type, asPickedUp.Count, RecordStatManager.StatStorage.UpdateType.Sum, false);
                    Tracker.UpdateStat(GetRegionKey(asPickedUp) + "." + asPickedUp.Type, asPickedUp.Count, RecordStatManager.StatStorage.UpdateType.Sum, false);
                    Tracker.UpdateStat(GetGlobalKey(asPickedUp) + "." + asPickedUp.Type, asPickedUp.Count, RecordStatManager.StatStorage.UpdateType.Sum, false);

                    if (asPickedUp.Type == CollectiblePickedUpStatEvent.CollectibleType.Coin)
                    {
                        SuperLuckyRecordManager.Instance.ProfileStats.LifetimeCoins.Increment(asPickedUp.Count);
                        // The total is read back after the increment, so achievement progress uses
                        // the new lifetime total.
                        int lifetimeCoins = SuperLuckyRecordManager.Instance.ProfileStats.LifetimeCoins.GetIntValue();

                        var handler = TypeRegistry.Resolve<IAchievementHandler>();
                        // Without a registered achievement handler, coin progress is skipped, but
                        // the telemetry below still fires.
                        if (handler != null)
                        {
                            // Progress toward all three coin thresholds comes from the same
                            // lifetime total; AchievementTable.ProgressFromRatio maps each ratio
                            // to a progress value.
                            int progress1500 = AchievementTable.ProgressFromRatio(lifetimeCoins, 1500);
                            int progress5000 = AchievementTable.ProgressFromRatio(lifetimeCoins, 5000);
                            int progress12000 = AchievementTable.ProgressFromRatio(lifetimeCoins, 12000);
                            handler.UpdateAchievementProgress(AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_1_500_COINS), progress1500);
                            handler.UpdateAchievementProgress(AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_5_000_COINS), progress5000);
                            handler.UpdateAchievementProgress(AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_12_000_COINS), progress12000);
                        }
                    }
                }

                // Fires for every pickup event, including repeated shamrocks that changed no
                // stats; id is passed through from Process.
                var collectedEvent = new TelemetryClientWrapper.ItemCollectedEvent();
                collectedEvent.SetValues(asPickedUp.Type.ToString(), id);
                TelemetryClientWrapper.FireEvent( collectedEvent );
            }
        }
    }
}
