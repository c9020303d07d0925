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
    [Collection("Game World")]
    public class WorldMapTests
    {
        const string Level = "SC_GatheringGolems_01";

        public WorldMapTests()
        {
            GameBoot.Ensure();
        }

        // The player enters a scene through the game's own load; the scene's objects are built as it loads
        // (a level holds things that reset at checkpoints, a hub its region's door manager).
        static void Enter(string name, GameHook.LoadType type = GameHook.LoadType.Start)
        {
            System.Action<UnityEngine.SceneManagement.Scene, LoadSceneMode> build = (scene, mode) =>
            {
                if (scene.name != name) return;
                if (name.Contains("_Hub_"))
                {
                    var doors = Scene.Object("HubDoors").AddComponent<Playful.SuperLucky.Ui.HubDoorsManager>();
                    Scene.Set(doors, "_regionName", "Skyworld");
                    Scene.Set(doors, "Doors", new GameObject[0]);
                    doors.gameObject.SetActive(true);
                }
                else
                {
                    Scene.Object("Crate").AddComponent<Playful.SuperLucky._Old.Checkpoint.Resettable>().gameObject.SetActive(true);
                }
            };
            SceneManager.sceneLoaded += build;
            if (type != GameHook.LoadType.HubTransition) GameHook.Instance.LoadScene(name, type);
            GameBoot.RunUntil(() => SceneManager.GetActiveScene().name == name && !GameHook.ReloadingLevel && !Game.IsLoadingLevel
                && GameConfiguration.Instance.IsSceneActiveAndReady && !GlobalFadeController.IsPartiallyFadedOut, 2000);
            SceneManager.sceneLoaded -= build;
        }

        // A trinket as the level holds it, with its reward asset.
        static Trinket Trinket(string name, TrinketType type, int value, RecordPermanence permanence = RecordPermanence.Level)
        {
            var go = Scene.Object(name);
            var reward = ScriptableObject.CreateInstance<TrinketRewardData>();
            reward.Init(type, value);
            var trinket = go.AddComponent<Trinket>();
            trinket.SetRewardData(reward);
            Scene.Set(trinket, "_destroyOnTrigger", true);
            Scene.Set(trinket, "_initialPermanence", permanence);
            go.SetActive(true);
            return trinket;
        }

        // The player's tail swipe reaching the trinket.
        static void Swipe(Trinket trinket)
        {
            trinket.SendEvent(new SwipeInteractionEvent(trinket, null, 1, 0, Vector3.forward, 1f, 1f, null, null, false));
        }

        [Fact]
        public void TrinketsCollectedInALevelAreCountedAndRecordedAndTheWorldMapCountsTheCloverBackInTheHub()
        {
            var map = TypeRegistry.Resolve<IWorldMapManager>();
            Assert.IsType<WorldMapManager>(map);
            Assert.Contains("Skyworld", map.GetAllRegionInfos().Keys);
            Assert.True(map.GetLevelInfo(Level).IsMain);
            Assert.Equal("Chapter01_Hub_Skyworld", map.GetRegionHubLevel("Skyworld").Scene);
            Assert.Equal(4, map.GetRegionTotalShamrockCount("Skyworld"));
            Assert.Equal(1, map.GetMaximumCollectibleCount(CollectibleType.Key));
            Assert.Equal(1, map.GetMaximumCollectibleCount(CollectibleType.Present));

            Enter(Level);
            Assert.Equal("Skyworld", map.GetCurrentRegionId());
            Assert.False(map.IsCurrentLevelRegionHub());
            var stats = SuperLuckyRecordManager.Instance.LevelStats;
            Assert.Same(SuperLuckyRecordManager.Instance.GetLevelStats(Level), stats);
            int coins = stats.TotalCoins.GetIntValue();
            var coinA = Trinket("CoinA", TrinketType.Coin, 1);
            var coinB = Trinket("CoinB", TrinketType.Coin, 1);
            var clover = Trinket("HiddenClover", TrinketType.Shamrock, 2, RecordPermanence.Disk);
            var exit = Scene.Object("ExitToMap").AddComponent<LoadRegionMapOnSharedTrigger>();
            Scene.Set(exit, "_region", "Skyworld");
            Scene.Set(exit, "_triggerToListenFor", "exit_to_map");
            exit.gameObject.SetActive(true);
            EngineLoop.RunFrames(1);

            Swipe(coinA);
            Swipe(coinA); // a collected trinket is not collected again
            Swipe(coinB);
            Swipe(clover);
            EngineLoop.RunFrames(1);
            Assert.Equal(coins + 2, stats.TotalCoins.GetIntValue());
            Assert.True(coinA == null && clover == null);
            Assert.True(TrinketRewardManager.HasCollected(CollectionStatusType.HiddenClover));
            Assert.False(TrinketRewardManager.HasCollected(CollectionStatusType.LevelCompletion));
            Assert.Equal(new[] { 1 }, Playful.SuperLucky.Ui.ShamrockCollectionManager.Instance.GetNewShamrockCollections());
            Assert.Equal(1, map.GetRegionCollectedShamrockCount("Skyworld"));
            Assert.Equal(25, map.GetRegionShamrockCompletedProgress("Skyworld"));

            // The level's exit takes the player to the region's hub, where the clover stays counted.
            SharedTrigger.Send(exit, "exit_to_map");
            Enter("Chapter01_Hub_Skyworld", GameHook.LoadType.HubTransition);
            Assert.Equal(GameHook.LoadType.HubTransition, GameHook.Instance.LastLoadType);
            Assert.Equal("Skyworld", map.GetCurrentRegionId());
            Assert.True(map.IsCurrentLevelRegionHub());
            Assert.Equal(1, map.GetRegionCollectedShamrockCount("Skyworld"));
            Assert.Same(map.GetLevelInfo(Level), map.GetCachedMetaData(Level).LevelInfo);

            // Back in the level, the clover's trinket is gone for good.
            Enter(Level);
            var again = Trinket("HiddenClover", TrinketType.Shamrock, 2, RecordPermanence.Disk);
            EngineLoop.RunFrames(2);
            Assert.True(again == null);
            Assert.Equal(1, SuperLuckyRecordManager.Instance.LevelStats.GetPermanentIntStat(TrinketRewardManager.HiddenCloverId));
            Assert.Equal(1, map.GetRegionCollectedShamrockCount("Skyworld"));
        }
    }
}
