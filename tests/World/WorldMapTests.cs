/*
 * Runs the booted game end to end: it resolves the world map manager, loads scenes through
 * Scene.Enter, and builds trinkets and an exit trigger in the loaded level. It then checks region
 * clover counts, level stats and load types. The tests share one booted game and its records, so
 * counts are read first and compared as differences from those readings. For hub transitions the
 * load is started by the game, through an exit trigger or GameHook, and Scene.Enter only waits for
 * it to finish.
 */
using System.Linq;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using Playful.Unity.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.World
{
    /// <summary>
    /// xUnit does not run tests in the same named collection in parallel, which matters because
    /// they share the game's scenes and records.
    /// </summary>
    [Collection("Game World")]
    public class WorldMapTests
    {
        const string Level = Scene.Level;

        public WorldMapTests()
        {
            // Boots the game, or keeps the one already running, before each test.
            GameBoot.Ensure();
        }

        [Fact]
        public void TrinketsCollectedInALevelAreCountedAndRecordedAndTheWorldMapCountsTheCloverBackInTheHub()
        {
            var map = TypeRegistry.Resolve<IWorldMapManager>();
            Assert.IsType<WorldMapManager>(map);
            Assert.Contains("chapter_a", map.GetAllRegionInfos().Keys);
            Assert.True(map.GetLevelInfo(Level).IsMain);
            Assert.Equal("Chapter01_Hub_Skyworld", map.GetRegionHubLevel("chapter_a").Scene);
            // The region's four clovers are the divisor in the progress check below.
            Assert.Equal(4, map.GetRegionTotalShamrockCount("chapter_a"));
            Assert.Equal(1, map.GetMaximumCollectibleCount(CollectibleType.Key));
            Assert.Equal(300, map.GetLevelInfo(Level).MaximumShimmers); // the level's coins, as the coin tally holds them
            Assert.Equal(1, map.GetMaximumCollectibleCount(CollectibleType.Present));

            Scene.Enter(Level);
            Assert.Equal("chapter_a", map.GetCurrentRegionId());
            Assert.False(map.IsCurrentLevelRegionHub());
            var stats = SuperLuckyRecordManager.Instance.LevelStats;
            Assert.Same(SuperLuckyRecordManager.Instance.GetLevelStats(Level), stats);
            // Baselines are read now because earlier tests may already have added coins and
            // clovers.
            int coins = stats.TotalCoins.GetIntValue();
            int collected = map.GetRegionCollectedShamrockCount("chapter_a"); // the other clovers of the run so far
            var coinA = Scene.Trinket("CoinA", TrinketType.Coin, 1);
            var coinB = Scene.Trinket("CoinB", TrinketType.Coin, 1);
            // With disk permanence the clover's collection outlasts the level, which the return
            // visit checks.
            var clover = Scene.Trinket("HiddenClover", TrinketType.Shamrock, 2, RecordPermanence.Disk);
            var gem = Scene.Trinket("Gem", TrinketType.Points, 250);
            int points = stats.TotalPoints.GetIntValue();
            var exit = Scene.Object("ExitToMap").AddComponent<LoadRegionMapOnSharedTrigger>();
            Scene.Set(exit, "_region", "chapter_a");
            Scene.Set(exit, "_triggerToListenFor", "exit_to_map");
            exit.gameObject.SetActive(true);
            // One frame lets the new trinkets and the exit start up before they are swiped.
            EngineLoop.RunFrames(1);

            Scene.Swipe(coinA);
            Scene.Swipe(coinA); // a collected trinket is not collected again
            Scene.Swipe(coinB);
            Scene.Swipe(clover);
            Scene.Swipe(gem);
            EngineLoop.RunFrames(1);
            // Three coin swipes add only two coins, because coinA is counted once.
            Assert.Equal(coins + 2, stats.TotalCoins.GetIntValue());
            Assert.Equal(points + 250, stats.TotalPoints.GetIntValue());
            Assert.Contains(Object.FindObjectsOfType<UICoinCount>(), c => c.AssignedText == "250" && c.gameObject.activeInHierarchy); // the points fly off
            // Unity's == reports destroyed objects as null; these were built with
            // _destroyOnTrigger set.
            Assert.True(coinA == null && clover == null);
            Assert.True(TrinketRewardManager.HasCollected(CollectionStatusType.HiddenClover));
            Assert.False(TrinketRewardManager.HasCollected(CollectionStatusType.LevelCompletion));
            Assert.Equal(new[] { 1 }, Playful.SuperLucky.Ui.ShamrockCollectionManager.Instance.GetNewShamrockCollections());
            Assert.Equal(collected + 1, map.GetRegionCollectedShamrockCount("chapter_a"));
            // Integer percent: with one clover collected earlier, 100 * 2 / 4 gives 50.
            Assert.Equal(100 * (collected + 1) / 4, map.GetRegionShamrockCompletedProgress("chapter_a"));

            // The level's exit takes the player to the region's hub, where the clover stays counted.
            SharedTrigger.Send(exit, "exit_to_map");
            // The exit trigger has already started the load, so HubTransition makes Enter wait
            // without loading again.
            Scene.Enter("Chapter01_Hub_Skyworld", GameHook.LoadType.HubTransition);
            Assert.Equal(GameHook.LoadType.HubTransition, GameHook.Instance.LastLoadType);
            Assert.Equal("chapter_a", map.GetCurrentRegionId());
            Assert.True(map.IsCurrentLevelRegionHub());
            Assert.Equal(collected + 1, map.GetRegionCollectedShamrockCount("chapter_a"));
            // The cached metadata holds the very same LevelInfo object that GetLevelInfo returns.
            Assert.Same(map.GetLevelInfo(Level), map.GetCachedMetaData(Level).LevelInfo);

            // Back in the level, the clover's trinket is gone for good.
            Scene.Enter(Level);
            var again = Scene.Trinket("HiddenClover", TrinketType.Shamrock, 2, RecordPermanence.Disk);
            EngineLoop.RunFrames(2);
            // Two frames are enough for a clover already on disk to remove its rebuilt trinket.
            Assert.True(again == null);
            Assert.Equal(1, SuperLuckyRecordManager.Instance.LevelStats.GetPermanentIntStat(TrinketRewardManager.HiddenCloverId));
            Assert.Equal(collected + 1, map.GetRegionCollectedShamrockCount("chapter_a"));
        }

        [Fact]
        public void TheMetamapKnowsItsOwnLevelSoAWorldChosenThereIsReachedByAHubTransition()
        {
            var map = TypeRegistry.Resolve<IWorldMapManager>();
            Scene.Enter(Level);
            // Starts the load of the metamap; the HubTransition Enter below only waits for it.
            GameHook.Instance.LoadMetamap(); // back to the metamap hub from the level
            Scene.Enter(GameHook.MetaMapLevel, GameHook.LoadType.HubTransition);
            Assert.Equal("HubLuckysHouse", map.GetCurrentLevelInfo().Scene);
            Assert.False(map.GetCurrentLevelInfo().IsMain);

            // The hub is loaded by the game itself, as a choice on the metamap would load it, and
            // Enter then waits for it.
            GameHook.Instance.LoadScene(map.GetRegionHubLevel("chapter_a").Scene, GameHook.LoadType.HubTransition); // the world picked from the metamap
            Scene.Enter(Scene.Hub, GameHook.LoadType.HubTransition);
            Assert.Equal("chapter_a", map.GetCurrentRegionId());
            // Arriving in the hub records it in the profile as the last visited hub.
            Assert.Equal(Scene.Hub, SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.GetValue());
        }
    }
}
