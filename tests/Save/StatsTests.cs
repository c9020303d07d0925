/*
 * Checks that stat events posted during a level are held until the level is left, then merged and
 * counted under level, region and global keys and into the profile. It also checks that a lost
 * life drops what was posted since the checkpoint, that lifetime coins unlock each coin
 * achievement only at its own target, and that seen unlocks survive a new session. The constructor
 * gives every test a fresh save, a level loaded from its start, the tracker from the type registry
 * and a locked burrow achievement. Each test then posts events, moves through Play and reads the
 * tracker, the profile stats and the Steam stats API.
 */
using Playful.SuperLucky.Records;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.UnlockTracking;
using Playful.Unity.Config;
using Steamworks;
using Xunit;
using Collectible = Playful.SuperLucky.StatTracking.CollectiblePickedUpStatEvent.CollectibleType;

namespace Tests.Save
{
    // The game's StatTracker with the processors GameConfiguration registers; achievements through its Steam service.
    [Collection("Game Save")]
    public class StatsTests
    {
        const string Level = Play.Level, Region = "Region_1";
        /// <summary>
        /// The profile that the fresh save returns; profile totals such as lifetime coins and
        /// distance burrowed are read from it after the level is left.
        /// </summary>
        readonly SuperLuckyRecordManager _records;
        readonly IStatTracker _tracker;

        public StatsTests()
        {
            _records = Play.FreshSave();
            Play.Load(Level, GameHook.LoadType.Start);
            _tracker = TypeRegistry.Resolve<IStatTracker>();
            // The first test expects this achievement to be unlocked and the second expects it to
            // stay locked, so every test starts with it cleared.
            SteamUserStats.ClearAchievement("ACH_BURROWDISTANCE");
        }

        [Fact]
        public void EventsOfALevelAreMergedAndCountedWhenItIsLeft()
        {
            // The all-levels coin total is checked as a difference from this value, so the test
            // holds whatever total it starts with.
            float coinsBefore = _tracker.GetStatValue("CollectiblePickedUp.Coin");
            _tracker.PostStatEvent(new CollectiblePickedUpStatEvent(Collectible.Coin, Level, Region, 5));
            _tracker.PostStatEvent(new CollectiblePickedUpStatEvent(Collectible.Coin, Level, Region, 7));
            _tracker.PostStatEvent(new EnemyDefeatedStatEvent("Gopher", Level, Region, 1));
            _tracker.PostStatEvent(new EnemyDefeatedStatEvent("Gopher", Level, Region, 1));
            _tracker.PostStatEvent(new ScoreStatEvent(300, Level, Region));
            _tracker.PostStatEvent(new ScoreStatEvent(200, Level, Region));
            _tracker.PostStatEvent(UnityEngine.Resources.Load<ScoreStatEventAsset>("StatTracking/ScoreBonus").GetCopyOfStatEvent()); // 250, set on the asset
            _tracker.PostStatEvent(new LevelCompleteStatEvent(95f, Level, Region));
            _tracker.PostStatEvent(new LevelCompleteStatEvent(80f, Level, Region));
            _tracker.PostStatEvent(new DistanceBurrowedStatEvent(8000, Level, Region));
            _tracker.PostStatEvent(new CollectiblePickedUpStatEvent(Collectible.Shamrock, Level, Region, 1)); // a shamrock's count is its id
            _tracker.PostStatEvent(new CollectiblePickedUpStatEvent(Collectible.Shamrock, Level, Region, 3));
            _tracker.PostStatEvent(new SequencedCollectibleStatEvent(SequencedCollectibleStatEvent.SequencedType.Lucky, 1, 1, Level, Region));
            _tracker.PostStatEvent(new SequencedCollectibleStatEvent(SequencedCollectibleStatEvent.SequencedType.Lucky, 2, 1, Level, Region));
            // Nothing is counted yet: after fourteen posts the global coin total is unchanged.
            Assert.Equal(coinsBefore, _tracker.GetStatValue("CollectiblePickedUp.Coin"));

            // Leaving for the hub is what commits the held events.
            Play.LeaveToHub();
            // Coins merge by sum, 5 + 7 = 12, and the sum is written under the level's key and the
            // region's key and added to the global key.
            Assert.Equal(12f, _tracker.GetStatValue("CollectiblePickedUp." + Level + ".Coin"));
            Assert.Equal(12f, _tracker.GetStatValue("CollectiblePickedUp." + Region + ".Coin"));
            Assert.Equal(coinsBefore + 12f, _tracker.GetStatValue("CollectiblePickedUp.Coin"));
            Assert.Equal(12, _records.ProfileStats.LifetimeCoins.GetIntValue());
            Assert.Equal(2f, _tracker.GetStatValue("EnemyDefeated." + Level + ".Gopher"));
            // Scores from one visit are added together, 300 + 200 + 250 = 750; the highest single
            // score, 300, is not what is kept.
            Assert.Equal(750f, _tracker.GetStatValueAnywhere("Score." + Level + ".HighScore"));
            // Of the two completion times, the lower one, 80, is kept as the best.
            Assert.Equal(80f, _tracker.GetStatValueAnywhere("LevelComplete." + Level + ".BestTime"));
            Assert.Equal(8000, _records.ProfileStats.DistanceBurrowed.GetIntValue());
            // Each shamrock is keyed by its id, and each is counted once.
            Assert.Equal(1f, _tracker.GetStatValue("CollectiblePickedUp." + Level + ".Shamrock.1", true));
            Assert.Equal(1f, _tracker.GetStatValue("CollectiblePickedUp." + Level + ".Shamrock.3", true));
            // The two distinct ids, 1 and 3, make a profile total of 2.
            Assert.Equal(2, _records.ProfileStats.TotalShamrocksCollected.GetIntValue());
            Assert.Equal(1f, _tracker.GetStatValue("SequencedCollectible." + Level + ".Lucky.1"));
            Assert.Equal(1f, _tracker.GetStatValue("SequencedCollectible." + Level + ".Lucky.2"));
            // Burrowing 8000 is expected to unlock the achievement that the constructor cleared.
            SteamUserStats.GetAchievement("ACH_BURROWDISTANCE", out bool burrowed);
            Assert.True(burrowed);
        }

        [Fact]
        public void ALostLifeDropsTheEventsSinceTheCheckpointButTheSequencedLetters()
        {
            // These 5 coins are posted before the checkpoint, so they survive the death.
            _tracker.PostStatEvent(new CollectiblePickedUpStatEvent(Collectible.Coin, Level, Region, 5));
            _records.UpgradeCheckpointPermanence(); // a checkpoint is reached
            _tracker.PostStatEvent(new CollectiblePickedUpStatEvent(Collectible.Coin, Level, Region, 3));
            // This burrowing comes after the checkpoint and is dropped with the lost life, so the
            // profile reads 0 and the achievement stays locked.
            _tracker.PostStatEvent(new DistanceBurrowedStatEvent(2000, Level, Region));
            _tracker.PostStatEvent(new SequencedCollectibleStatEvent(SequencedCollectibleStatEvent.SequencedType.Lucky, 2, 1, Level, Region));
            // Reloading with LifeLost is what drops the events posted since the checkpoint.
            Play.Load(Level, GameHook.LoadType.LifeLost);

            Play.LeaveToHub();
            // Only the 5 coins from before the checkpoint count; the 3 posted after it are gone.
            Assert.Equal(5f, _tracker.GetStatValue("CollectiblePickedUp." + Level + ".Coin"));
            Assert.Equal(0, _records.ProfileStats.DistanceBurrowed.GetIntValue());
            SteamUserStats.GetAchievement("ACH_BURROWDISTANCE", out bool burrowed);
            Assert.False(burrowed);
            Assert.Equal(1f, _tracker.GetStatValue("SequencedCollectible." + Level + ".Lucky.2")); // letters are kept after a death
        }

        [Fact]
        public void LifetimeCoinsUnlockEachCoinAchievementOnlyAtItsOwnTarget()
        {
            string[] coinAchievements = { "ACH_1_500_COINS", "ACH_5_000_COINS", "ACH_12_000_COINS" };
            // Reads the state of each coin achievement, in array order.
            System.Func<bool[]> unlocked = () => System.Array.ConvertAll(coinAchievements, a => { SteamUserStats.GetAchievement(a, out bool u); return u; });
            // Cleared so that the result depends only on the coins this test posts.
            foreach (var a in coinAchievements) SteamUserStats.ClearAchievement(a);
            int lifetime = _records.ProfileStats.LifetimeCoins.GetIntValue(); // kept even by a deleted save
            // ForcePostStatEvent counts at once, without leaving the level, and brings the
            // lifetime total to 1499. With a lifetime of 12, for example, it posts 1487.
            _tracker.ForcePostStatEvent(new CollectiblePickedUpStatEvent(Collectible.Coin, Level, Region, 1499 - lifetime));
            // One coin short of the first target, nothing is unlocked.
            Assert.Equal(new[] { false, false, false }, unlocked());
            // The last coin makes exactly 1500, which reaches the first target and none of the
            // others.
            _tracker.ForcePostStatEvent(new CollectiblePickedUpStatEvent(Collectible.Coin, Level, Region, 1));
            Assert.Equal(1500, _records.ProfileStats.LifetimeCoins.GetIntValue());
            Assert.Equal(new[] { true, false, false }, unlocked());
        }

        [Fact]
        public void SeenUnlocksAreKeptInTheProfile()
        {
            UnlockableContentManager.Instance.AddElementSeenUnlock("costume_hat");
            // Saved before the next session, so the seen unlock has to be read back from the
            // profile.
            _records.Save();
            Play.NextSession();
            Assert.True(UnlockableContentManager.Instance.HasElementSeenUnlock("costume_hat"));
            // A name never marked as seen stays unseen.
            Assert.False(UnlockableContentManager.Instance.HasElementSeenUnlock("costume_cape"));
        }
    }
}
