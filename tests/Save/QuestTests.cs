/*
 * Drives the game's QuestManager with a level loaded on a fresh save: destroying tracked objects,
 * sending quest item events, and reading blackboard flags and reward bursts back after a lost
 * life. Manager rebuilds the manager's quest list from the shipped setup plus the test's own
 * quests. Each Dispose calls it with no quests, so later tests see only the shipped ones.
 * ReceptacleTests brings an item to its receptacle in a player scene and checks that it stays
 * placed after the level reloads.
 */
using System.Collections.Generic;
using System.Linq;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.QuestSystem;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Rewards;
using Playful.SuperLucky.Ui;
using Steamworks;
using UnityEngine;
using Xunit;
using Progress = Playful.SuperLucky.QuestSystem.QuestInfo.QuestProgressInfo;
using Requirement = Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement.GameProgressRequirementType;

namespace Tests.Save
{
    // Quests tracked by the game's QuestManager, the requirements that read them, and rewards kept in the records.
    [Collection("Game Save")]
    public class QuestTests : System.IDisposable
    {
        readonly SuperLuckyRecordManager _records;

        public QuestTests()
        {
            _records = Play.FreshSave();
            Play.Load(Play.Level, GameHook.LoadType.Start, () =>
            {
                var toast = new GameObject("Toast"); // the level's HUD shows quest progress in its toast
                // The toast is kept inactive while its serialized fields are set, because Unity
                // runs a component's Awake only once its object is active, so UiToast has its
                // animator and text when it starts.
                toast.SetActive(false);
                var ui = toast.AddComponent<UiToast>();
                Play.Set(ui, "_animator", toast.AddComponent<Animator>());
                Play.Set(ui, "_content", toast.AddComponent<TMPro.TextMeshPro>());
                toast.SetActive(true);
            });
        }

        public void Dispose() { Manager(); }

        static Quest NewQuest(string name, int itemsRequired)
        {
            var quest = ScriptableObject.CreateInstance<Quest>();
            quest.name = name;
            quest.NumQuestItemsRequired = itemsRequired;
            quest.QuestPrerequisites = new List<GameProgressRequirement>();
            return quest;
        }

        // The quest manager's serialized list holds the quests' infos, the setup prefab's that it holds and those given; the
        // engine writes the list out and hands it back as it deserializes it.
        internal static QuestManager Manager(params Quest[] quests)
        {
            var manager = QuestManager.Instance;
            var shipped = Resources.Load<GameObject>("Setup").GetComponent<QuestManager>()._questInfoList;
            manager.OnBeforeSerialize();
            // Intersect keeps the shipped infos still in the live list and drops those added by
            // earlier tests; it also removes duplicates. For example, with shipped A and B and a
            // live list of A, B and BringBalls, Manager(q) leaves A, B and a new info named after
            // q.
            manager._questInfoList = manager._questInfoList.Intersect(shipped).Concat(quests.Select(q => new QuestInfo(q.name, q))).ToList();
            manager.OnAfterDeserialize();
            return manager;
        }

        [Fact]
        public void DestroyingEveryTrackedObjectSatisfiesTheQuestAndItsRequirement()
        {
            var quest = Resources.Load<Quest>("Quests/SmashPots"); // the game's own quest, which the scene's tracker holds
            var pots = new List<GameObject> { new GameObject("Pot1"), new GameObject("Pot2") };
            var trackerObject = new GameObject("PotTracker");
            // The tracker is inactive while its fields are set, so it starts with the quest, the
            // two pots and its options already in place.
            trackerObject.SetActive(false);
            var tracker = trackerObject.AddComponent<DestructionQuestTracker>();
            Play.Set(tracker, "_quest", quest);
            Play.Set(tracker, "_objectsToTrack", pots);
            Play.Set(tracker, "_triggerOnComplete", ""); // serialized strings are empty, never null
            Play.Set(tracker, "_receiverOnCutsceneComplete", "");
            Play.Set(tracker, "_skipCelebration", true);
            Play.Set(tracker, "_setCompleteImmediately", true);
            trackerObject.SetActive(true);
            var requirement = new GameProgressRequirement { RequirementType = Requirement.Quest, RequiredQuest = quest, RequiredQuestState = Progress.Satisfied };
            EngineLoop.RunFrames(60); // the player reaches the pots a while after the level loaded
            Assert.Equal(Progress.NotStarted, QuestManager.GetQuestInfo("SmashPots").QuestProgress);

            // Destroy takes effect at the end of the frame, so frames run before each check. One
            // pot of two moves the quest to InProgress but does not yet complete the requirement.
            Object.Destroy(pots[0]);
            EngineLoop.RunFrames(2);
            Assert.Equal(Progress.InProgress, QuestManager.GetQuestInfo("SmashPots").QuestProgress);
            Assert.False(requirement.IsRequirementComplete());

            // With the second pot gone, every tracked object is destroyed. The quest reads
            // Satisfied, and the requirement waiting for that state is complete.
            Object.Destroy(pots[1]);
            EngineLoop.RunFrames(2);
            Assert.Equal(Progress.Satisfied, QuestManager.GetQuestInfo("SmashPots").QuestProgress);
            Assert.True(requirement.IsRequirementComplete());
        }

        [Fact]
        public void EachPlacedItemCountsOnceAndTheLastOneUnlocksTheAchievement()
        {
            // The achievement is cleared first so that a leftover unlock cannot make the later
            // check pass.
            SteamUserStats.ClearAchievement("ACH_PROLOGUE");
            var quest = NewQuest("BringBalls", 2);
            quest.AchievementToUnlock = Playful.SuperLucky.Achievements.AchievementTable.Achievements.ACH_PROLOGUE;
            var manager = Manager(quest);
            var info = QuestManager.GetQuestInfo("BringBalls");

            // Each event carries an item id, the quest name and +1 or -1, and a repeated +1 for
            // the same id is ignored. The count goes 1, still 1, then 0 after ball_a's -1, then 1
            // after ball_b, and finally 2 when ball_a returns, which meets the two items required.
            manager.Events.SendEvent(new QuestEvent("ball_a", "BringBalls", 1));
            manager.Events.SendEvent(new QuestEvent("ball_a", "BringBalls", 1));
            Assert.Equal(1, info.CurrentItemsActivated);
            manager.Events.SendEvent(new QuestEvent("ball_a", "BringBalls", -1));
            manager.Events.SendEvent(new QuestEvent("ball_b", "BringBalls", 1));
            Assert.Equal(Progress.InProgress, info.QuestProgress);
            SteamUserStats.GetAchievement("ACH_PROLOGUE", out bool unlocked);
            Assert.False(unlocked);

            manager.Events.SendEvent(new QuestEvent("ball_a", "BringBalls", 1));
            Assert.Equal(Progress.Satisfied, info.QuestProgress);
            SteamUserStats.GetAchievement("ACH_PROLOGUE", out unlocked);
            Assert.True(unlocked);

            var stack = ScriptableObject.CreateInstance<QuestStack>();
            var later = NewQuest("Later", 1);
            stack.AddQuest(quest);
            stack.AddQuest(later); // not known to the manager: skipped
            // GetTopValidQuest returns the manager's own info for the first stacked quest. Later,
            // never given to Manager, is passed over.
            Assert.Same(info, stack.GetTopValidQuest());
        }

        [Fact]
        public void BlackboardFlagsAndRewardBurstsAreKeptInTheRecords()
        {
            // The requirement names the flag in lower case while the blackboard is written in
            // upper case, so the test expects the lookup to ignore case.
            var flag = new GameProgressRequirement { RequirementType = Requirement.Blackboard, RequiredBlackboardString = "gate_open" };
            Assert.False(flag.IsRequirementComplete());
            _records.GlobalBlackboard.SetBool("GATE_OPEN", true, (string)null);
            Assert.True(flag.IsRequirementComplete());

            // The dispenser starts with two bursts. It gets one frame to start, fires one burst
            // and is given three frames to finish, which leaves 1.
            var dispenser = Play.Add<RewardDispenser>("Dispenser");
            dispenser.SplosionsRemaining = 2;
            EngineLoop.RunFrames(1);
            dispenser.TryExplodeRewards();
            EngineLoop.RunFrames(3);
            Assert.Equal(1, dispenser.SplosionsRemaining);
            _records.UpgradeCheckpointPermanence(); // a checkpoint is reached

            // The lost life rebuilds the level, where the new dispenser is set back to 2. The
            // records restore the 1 kept at the checkpoint, and the blackboard flag survives as
            // well.
            Play.Load(Play.Level, GameHook.LoadType.LifeLost, () =>
            {
                dispenser = Play.Add<RewardDispenser>("Dispenser");
                dispenser.SplosionsRemaining = 2;
            });
            Assert.Equal(1, dispenser.SplosionsRemaining);
            Assert.True(flag.IsRequirementComplete());
        }
    }
}

namespace Tests.Save
{
    // A receptacle in a level with the player: the quest item brought to it counts for its quest and stays placed.
    [Collection("Game Save")]
    public class ReceptacleTests : System.IDisposable
    {
        /// <summary>
        /// Restores the shipped quest list as QuestTests does, since this test adds its quest to
        /// the same manager.
        /// </summary>
        public void Dispose() { QuestTests.Manager(); }

        [Fact]
        public void AnItemBroughtToItsReceptacleCountsOnceForTheQuestAndStaysPlacedAfterALostLife()
        {
            Play.FreshSave();
            var item = ScriptableObject.CreateInstance<QuestItem>();
            item.name = "Ball";
            var quest = ScriptableObject.CreateInstance<Quest>();
            quest.name = "BringBall";
            quest.QuestItem = item;
            quest.QuestPrerequisites = new List<GameProgressRequirement>();
            QuestTests.Manager(quest);
            var info = QuestManager.GetQuestInfo("BringBall");

            Receptacle receptacle = null;
            GameObject ball = null;
            // The builder runs on every build of the player scene, so after the reload below,
            // receptacle and ball point at the newest objects.
            using (var scene = new Tests.Player.PlayerScene(s =>
            {
                var pedestal = Tests.Player.PlayerScene.Object("Pedestal", new Vector3(5, 0, 0));
                receptacle = pedestal.AddComponent<Receptacle>();
                receptacle.QuestItem = item;
                receptacle.AttachTransform = receptacle.ActivateTransform = pedestal.transform;
                pedestal.SetActive(true);
                ball = Tests.Player.PlayerScene.Object("Ball", new Vector3(5.5f, 0, 0));
                Play.Set(ball.AddComponent<QuestItemAttachment>(), "_questItem", item);
                ball.AddComponent<RecordRootComponent>();
                ball.SetActive(true);
            }))
            {
                // A filled receptacle disables itself. The ball brought to it is deactivated and
                // counted once, which satisfies the quest because no required count was set.
                GameBoot.RunUntil(() => !receptacle.enabled, 300);
                Assert.False(ball.activeSelf);
                Assert.Equal(1, info.CurrentItemsActivated);
                Assert.Equal(Progress.Satisfied, info.QuestProgress);

                GameHook.Instance.LoadScene(Tests.Player.PlayerScene.Level, GameHook.LoadType.LifeLost);
                // Builds reaches 2 once the builder has run for the reloaded level, and
                // WaitForPlayer holds the checks until the player is back.
                GameBoot.RunUntil(() => scene.Builds == 2, 2000);
                scene.WaitForPlayer();
                Assert.False(receptacle.enabled, "the receptacle is restored as filled");
                Assert.True(ball.activeSelf, "and the scene's ball is not taken again");
                Assert.Equal(1, info.CurrentItemsActivated);
            }
        }
    }
}
