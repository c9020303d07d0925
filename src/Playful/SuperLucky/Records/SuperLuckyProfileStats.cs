/*
 * Registers the profile-wide stats in the RecordStatManager's DiskStats and tracks how many coins
 * have already been reported to the stat tracker. PreviousTotalCoins starts as the TotalCoins
 * value at construction, and PurchaseCompleted lowers it by the amount spent. RewardGlobalCoinStat
 * posts any rise of TotalCoins above it as one coin-collected event and moves it up to match.
 * TotalCoins needs to be current before RewardGlobalCoinStat runs, since that method only compares
 * the two numbers.
 */
using UnityEngine;
using Playful.Unity.Config;
using Playful.SuperLucky.StatTracking;

namespace Playful.SuperLucky.Records
{
    public class SuperLuckyProfileStats
    {
        // Total coins the player currently has
        public RecordStatManager.Stat TotalCoins { get; private set; }
        public RecordStatManager.Stat PendingCoins { get; private set; }
        // Total global points
        public RecordStatManager.Stat TotalPoints { get; private set; }
        // Total lives the player has
        public RecordStatManager.Stat TotalLives { get; private set; }
        public RecordStatManager.Stat TimesPlayed { get; private set; }
        public RecordStatManager.Stat DistanceBurrowed { get; private set; }

        public RecordStatManager.Stat SkyWorldUnlocked { get; private set; }
        public RecordStatManager.Stat VeggieVillageUnlocked { get; private set; }
        public RecordStatManager.Stat HolidayCanyonUnlocked { get; private set; }
        public RecordStatManager.Stat MostlyGhostlyUnlocked { get; private set; }
        public RecordStatManager.Stat GillyIslandUnlocked { get; private set; }
        public RecordStatManager.Stat FoxingtonUnlocked { get; private set; }

        public RecordStatManager.Stat TotalLevelsCompleted { get; private set; }
        public RecordStatManager.Stat TotalShamrocksCollected { get; private set; }

        public RecordStatManager.StringStat LastVisitedHub { get; private set; }

        public RecordStatManager.Stat LifetimeCoins { get; private set; }

        public RecordStatManager.Stat TotalBuzzkillOnBuzzkillKills { get; private set; }

        /// <summary>
        /// Coins already accounted for; TotalCoins minus this value is what RewardGlobalCoinStat
        /// would report next.
        /// </summary>
        public int PreviousTotalCoins { get; private set; }

        public SuperLuckyProfileStats(RecordStatManager statManager)
        {
            TotalCoins = statManager.SetupStat("TotalCoins", statManager.DiskStats);
            PendingCoins = statManager.SetupStat("PendingCoins", statManager.DiskStats);
            TotalPoints = statManager.SetupStat("TotalPoints", statManager.DiskStats);
            TotalLives = statManager.SetupStat("TotalLives", statManager.DiskStats);
            TimesPlayed = statManager.SetupStat("TimesPlayed", statManager.DiskStats);
            DistanceBurrowed = statManager.SetupStat("DistanceBurrowed", statManager.DiskStats);
            TotalLevelsCompleted = statManager.SetupStat("TotalLevelsCompleted", statManager.DiskStats);
            TotalShamrocksCollected = statManager.SetupStat("TotalShamrocksCollected", statManager.DiskStats);
            TotalBuzzkillOnBuzzkillKills = statManager.SetupStat("TotalBuzzkillOnBuzzkillKills", statManager.DiskStats);
            SkyWorldUnlocked = statManager.SetupStat("SkyWorldUnlocked", statManager.DiskStats);
            VeggieVillageUnlocked = statManager.SetupStat("VeggieVillageUnlocked", statManager.DiskStats);
            HolidayCanyonUnlocked = statManager.SetupStat("HolidayCanyonUnlocked", statManager.DiskStats);
            MostlyGhostlyUnlocked = statManager.SetupStat("MostlyGhostlyUnlocked", statManager.DiskStats);
            GillyIslandUnlocked = statManager.SetupStat("GillyIslandUnlocked", statManager.DiskStats);
            FoxingtonUnlocked = statManager.SetupStat("FoxingtonUnlocked", statManager.DiskStats);
            LastVisitedHub = statManager.SetupStringStat("LastVisitedHub", statManager.DiskStats);
            LifetimeCoins = statManager.SetupStat("LifetimeCoins", statManager.DiskStats);

            PreviousTotalCoins = TotalCoins.GetIntValue();
        }

        /// <summary>
        /// Lowers the baseline so that spending does not hide coins earned since the last report.
        /// Example: with a baseline of 100, 20 coins earned and 50 spent leave TotalCoins at 70;
        /// after PurchaseCompleted(50) the baseline is 50, so the next reward posts 20. Without
        /// this call the change would be -30 and nothing would be posted.
        /// </summary>
        public void PurchaseCompleted(int amount)
        {
            PreviousTotalCoins -= amount;
        }

        public void RewardGlobalCoinStat()
        {
            int change = TotalCoins.GetIntValue() - PreviousTotalCoins;

            // A change of zero or a drop reports nothing and leaves the baseline where it is.
            if (change <= 0)
            {
                return;
            }

            var statTracker = TypeRegistry.Resolve<IStatTracker>();

            // Without a tracker the baseline is also left unchanged, so the same coins are
            // reported on a later call that finds one.
            if (statTracker == null)
            {
                return;
            }
            
            var statEvent = new CollectiblePickedUpStatEvent(CollectiblePickedUpStatEvent.CollectibleType.Coin, "Global", "Global", change);
            // Advanced before posting, so the next call does not count this event's coins again.
            PreviousTotalCoins += change;
            statTracker.ForcePostStatEvent(statEvent, string.Empty);
        }
    }
}
