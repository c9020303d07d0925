/*
 * Plays progress through SuperLuckyRecordManager across loads and sessions: what a level and the
 * hub keep once the save file is written and read again, what a lost life restores from the last
 * checkpoint, and how a foreign or cut-short save file is handled. Play supplies the fresh save,
 * the next session, and scene loads whose builders add the remembered objects.
 */
using System.IO;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Records.Helpers;
using Playful.SuperLucky.Records.Serialization.Binary;
using Playful.SuperLucky.Storage;
using Playful.SuperLucky.Ui;
using Playful.Unity.Config;
using UnityEngine;
using Xunit;

namespace Tests.Save
{
    // Progress kept by the game's SuperLuckyRecordManager: written to the save file through the storage manager when a
    // level is left, and read back in the next session.
    [Collection("Game Save")]
    public class SaveTests
    {
        /// <summary>
        /// These items are collected in the level during the first session only, and every later
        /// session expects them back from the file.
        /// </summary>
        static readonly string[] LevelItems = { "shamrock1", "shamrock3", "heart_02", "lucky_letter_l", "lucky_letter_u" };

        [Fact]
        public void HubProgressAndObjectsComeBackInTheNextSession()
        {
            var records = Play.FreshSave();
            Play.Load(Play.Level, GameHook.LoadType.Start);
            // There are three sessions: the first makes changes in the hub, and the next two find
            // them after each reread, so a save loaded from the file also saves again intact.
            for (int session = 0; session < 3; session++)
            {
                RememberDestruction crate = null;
                RememberActivation door = null;
                if (session == 0) foreach (var item in LevelItems) records.LevelStats.CollectItem(item); // picked up in the level
                Play.LeaveToHub(() =>
                {
                    // The builder runs on each hub load, so crate and door are new objects every
                    // session, and their Remember components restore their state.
                    crate = Play.Add<RememberDestruction>("Crate");
                    door = Play.Add<RememberActivation>("Door");
                });
                EngineLoop.RunFrames(2);
                Assert.All(LevelItems, item => Assert.True(records.GetLevelStats(Play.Level).HasCollectedItem(item), item));
                if (session == 0)
                {
                    Assert.True(crate != null && door.gameObject.activeSelf);
                    records.ProfileStats.TotalCoins.SetValue(120);
                    records.GlobalBlackboard.SetBool("Intro_Finished", true, (string)null);
                    records.LevelStats.CollectItem("shamrock1");
                    // Destroy takes effect at the end of the frame, hence the frame that runs
                    // before the hub is left.
                    Object.Destroy(crate.gameObject);
                    door.gameObject.SetActive(false);
                    EngineLoop.RunFrames(1);
                }
                else
                {
                    // Unity's == treats a destroyed object as null, so this holds once the
                    // remembered destruction has removed the new crate.
                    Assert.True(crate == null, "the crate's destruction is remembered");
                    Assert.False(door.gameObject.activeSelf);
                    Assert.Equal(120, records.ProfileStats.TotalCoins.GetIntValue());
                    Assert.True(records.LevelStats.HasCollectedItem("shamrock1"));
                    Assert.True(records.GlobalBlackboard.IsBoolTrue("Intro_Finished"));
                    Assert.True(records.GetLevelStats(Play.Hub).WasLevelComplete());
                }
                Play.Load(Play.Level, GameHook.LoadType.Start); // leaving the hub saves it
                Assert.True(File.Exists(Path.Combine(GameConfiguration.CalculateStandaloneBaseFilePath(), RecordManagerStorageSerializer.SaveContainer)));
                records = Play.NextSession();
                // Right after the reread, the level that was just started has no coins; the 120
                // were profile coins, not level coins.
                Assert.Equal(0, records.LevelStats.TotalCoins.GetIntValue());
            }
        }

        [Fact]
        public void ALostLifeGoesBackToTheLastCheckpointAndANewStartForgetsTheLevel()
        {
            var records = Play.FreshSave();
            RememberDestruction crate = null, late = null;
            RememberPosition ball = null;
            System.Action level = () =>
            {
                crate = Play.Add<RememberDestruction>("Crate");
                late = Play.Add<RememberDestruction>("LateCrate");
                ball = Play.Add<RememberPosition>("Ball", new Vector3(1, 0, 0));
            };
            Play.Load(Play.Level, GameHook.LoadType.Start, level);

            records.LevelStats.TotalCoins.Increment(5);
            Object.Destroy(crate.gameObject);
            ball.transform.position = new Vector3(4, 0, 2);
            EngineLoop.RunFrames(1);
            records.UpgradeCheckpointPermanence(); // a checkpoint is reached

            records.LevelStats.TotalCoins.Increment(3);
            Object.Destroy(late.gameObject);
            ball.transform.position = new Vector3(9, 0, 9);
            EngineLoop.RunFrames(1);
            // The lost life goes back to the checkpoint: 5 + 3 = 8 coins become 5 again, the crate
            // destroyed before the checkpoint stays gone, LateCrate destroyed after it returns,
            // and the ball goes back to (4, 0, 2).
            Play.Load(Play.Level, GameHook.LoadType.LifeLost, level);
            Assert.Equal(5, records.LevelStats.TotalCoins.GetIntValue());
            Assert.True(crate == null);
            Assert.True(late != null);
            Assert.Equal(new Vector3(4, 0, 2), ball.transform.position);

            Play.Load(Play.Level, GameHook.LoadType.Start, level); // started over
            Assert.Equal(0, records.LevelStats.TotalCoins.GetIntValue());
            Assert.True(crate != null);
        }

        [Fact]
        public void AMissingOrDamagedSaveStartsAFreshProfileOrStopsTheRead()
        {
            var records = Play.FreshSave();
            Assert.Equal(InitializationState.Initialized, SuperLuckyRecordManager.GetState());
            records.ProfileStats.TotalCoins.SetValue(50);
            records.Save();
            Assert.Equal(50, Play.NextSession().ProfileStats.TotalCoins.GetIntValue());

            var storage = TypeRegistry.Resolve<IStorageManager>();
            // The next session does not accept these bytes and starts an empty, initialized
            // profile instead of failing.
            storage.Write(RecordManagerStorageSerializer.SaveContainer, new MemoryStream(new byte[] { 7, 0, 0, 0, 1, 2, 3 }));
            records = Play.NextSession();
            Assert.Equal(InitializationState.Initialized, SuperLuckyRecordManager.GetState());
            Assert.Equal(0, records.ProfileStats.TotalCoins.GetIntValue()); // another format's file is not read

            // The reader runs off the end of these bytes. After Unload, Initialize throws
            // EndOfStreamException and the state stays Initializing until FreshSave builds the
            // profile again.
            storage.Write(RecordManagerStorageSerializer.SaveContainer, new MemoryStream(new byte[] { 1, 0, 0, 0, 1, 0 }));
            records.Unload();
            Assert.Throws<EndOfStreamException>(() => records.Initialize());
            Assert.Equal(InitializationState.Initializing, SuperLuckyRecordManager.GetState());
            Play.FreshSave();
            Assert.Equal(InitializationState.Initialized, SuperLuckyRecordManager.GetState());
        }
    }
}
