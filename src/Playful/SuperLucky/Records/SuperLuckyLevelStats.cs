/*
 * Gives one level's stats named accessors over a RecordStatManager. The constructor registers five
 * named stats, with the coin and point totals in RunStats and the rest in DiskStats, and keeps two
 * storages for keyed access. Yes/no facts such as completion, unlock and collected items are
 * stored as numbers, where any nonzero value means true.
 */
namespace Playful.SuperLucky.Records
{
    public class SuperLuckyLevelStats
    {
        RecordStatManager.StatStorage _levelStorage;
        RecordStatManager.StatStorage _permanentStorage;

        public SuperLuckyLevelStats(RecordStatManager statManager)
        {
            TotalCoins = statManager.SetupStat("TotalCoins", statManager.RunStats);
            TotalPoints = statManager.SetupStat("TotalPoints", statManager.RunStats);
            LevelCompletion = statManager.SetupStat("LevelCompletion", statManager.DiskStats);
            LevelUnlocked = statManager.SetupStat("LevelUnlocked", statManager.DiskStats);
            TimesPlayed = statManager.SetupStat("TimesPlayed", statManager.DiskStats);
            // Collected items go to LevelPermanentStats, while SetPermanentStat and
            // GetPermanentStat go to DiskStats.
            _levelStorage = statManager.LevelPermanentStats;
            _permanentStorage = statManager.DiskStats;
        }

        public RecordStatManager.Stat TotalCoins { get; private set; }
        public RecordStatManager.Stat TotalPoints { get; private set; }
        public RecordStatManager.Stat LevelCompletion { get; private set; }
        public RecordStatManager.Stat LevelUnlocked { get; private set; }
        public RecordStatManager.Stat TimesPlayed { get; private set; }

        public void SetPermanentStat(string key, float value)
        {
            _permanentStorage.SetStat(key, value);
        }

        public float GetPermanentStat(string key)
        {
            return _permanentStorage.GetStat(key);
        }

        public int GetPermanentIntStat(string key)
        {
            return _permanentStorage.GetIntStat(key);
        }

        public bool WasLevelComplete()
        {
            return LevelCompletion.GetIntValue() != 0;
        }

        public bool IsLevelUnlocked()
        {
            return LevelUnlocked.GetIntValue() != 0;
        }

        public bool HasCollectedItem(string id)
        {
            return _levelStorage.GetIntStat(id) != 0;
        }

        /// <summary>
        /// Stores 1 under the item id, which HasCollectedItem then reads as nonzero.
        /// </summary>
        public void CollectItem(string id)
        {
            _levelStorage.SetStat(id, 1);
        }
    }
}
