/*
 * Checks what the game hands to the telemetry endpoint and two data singletons. TelemetryGameTests
 * boots the game and reads TelemetryEndpoint.Received as JSON strings: the boot posts device
 * details, and a level load, a heart pickup and a level end each add an event whose fields are
 * matched by substring. TelemetryTests reset the engine loop and check the release tags and the
 * reward data: levels from experience, chests keyed by tier name and the lookup of an unknown
 * reward.
 */
using System.Linq;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gsfu;
using Playful.SuperLucky.StatTracking;
using Playful.Unity.Config;
using Playful.Unity.Storage;
using Telemetry;
using UnityEngine;
using Xunit;

namespace Tests.Save
{
    // Telemetry events the game hands to the endpoint.
    [Collection("Game Save")]
    public class TelemetryGameTests
    {
        [Fact]
        public void StartupLevelAndPickupEventsReachTheEndpointAsJson()
        {
            GameBoot.Ensure();
            Assert.Contains(TelemetryEndpoint.Received, json => json.Contains("\"_ram\"") && json.Contains("\"_cpuCores\""));
            // Boot events are already in the list, so only entries added after this count are
            // checked below.
            int before = TelemetryEndpoint.Received.Count;
            Play.Load(Play.Level, GameHook.LoadType.Start);
            // One frame lets the level start post its event before the pickup.
            EngineLoop.RunFrames(1);
            TypeRegistry.Resolve<IStatTracker>().ForcePostStatEvent(
                new CollectiblePickedUpStatEvent(CollectiblePickedUpStatEvent.CollectibleType.Heart, Play.Level, "Region_1", 1), "heart_03");
            GameConfiguration.Instance.SendLevelEnd("Victory"); // as the level's exit trigger does

            var posted = TelemetryEndpoint.Received.Skip(before).ToList();
            Assert.Contains(posted, json => json.Contains("\"_activeLevel\":\"" + Play.Level + "\""));
            Assert.Contains(posted, json => json.Contains("\"_itemType\":\"Heart\"") && json.Contains("\"_itemId\":\"heart_03\""));
            // No coins were collected in this run, so the level end reports a total of 0.
            Assert.Contains(posted, json => json.Contains("\"_exitStatus\":\"Victory\"") && json.Contains("\"_totalCoinsInLevel\":0"));
        }
    }

    // The release tags and the reward spreadsheet data.
    public class TelemetryTests
    {
        public TelemetryTests() { EngineLoop.Reset(); }

        [Fact]
        public void TheReleaseIsTheLastTagOfTheShippedList()
        {
            var tags = ReleaseTagManager.Instance;
            // The last name of the shipped list, base, is the current release.
            Assert.Equal("base", tags.CurrentRelease.ReleaseName);
            Assert.Null(tags.InheritedRelease);
            Assert.Equal(new[] { "", "base" }, tags.ReleaseTagNames);
        }

        [Fact]
        public void RewardDataGivesFractionalLevelsAndChestsByName()
        {
            var data = Play.Add<GsfuDataSerializer>("GsfuData");
            // Leveling chart rows: level 1 at 0 XP, level 2 at 100, level 3 at 300.
            foreach (var (level, xp) in new[] { (1, 0), (2, 100), (3, 300) })
                data.LevelingInfoList.Add(new GsfuDataSerializer.LevelingChartInfo { LevelingChartPrimitives = new GsfuDataSerializer.LevelingChartInfoPrimitive { Level = level, XpNeeded = xp } });
            data.AddOrReplaceChestInfo(new GsfuDataSerializer.RewardChestInfo { TierName = "GoldChest" });
            // A second chest with the same tier name replaces the first, so ChestList holds one
            // entry.
            data.AddOrReplaceChestInfo(new GsfuDataSerializer.RewardChestInfo { TierName = "GoldChest" });

            Assert.Same(data, GsfuDataSerializer.Instance);
            // 200 XP lies halfway between level 2 (100) and level 3 (300), so the level comes out
            // as 2.5.
            Assert.Equal(2.5f, data.GetLevelForXpTotal(200));
            // Experience past the last row stays at the top level, 3.
            Assert.Equal(3f, data.GetLevelForXpTotal(5000));
            Assert.Single(data.ChestList);
            // An unknown name gives back an entry whose ItemName is null, not a null entry.
            Assert.Null(data.GetRewardInfoFromName("Nothing").ItemName);
        }
    }
}
