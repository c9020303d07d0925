using System.Collections.Generic;
using I2.Loc;
using InControl;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Triggerable;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Timeline;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.UI;
using PLayful.SuperLucky.Ui;
using TMPro;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine;
using Xunit;

namespace Tests.UiMenus
{
    [Collection("Game UiMenus")]
    public class HudTests : System.IDisposable
    {
        public HudTests()
        {
            GameBoot.Ensure();
            // Scenes are built so that Ui.Load and the loading screen can run.
            Ui.BuildScenes(true);
            Ui.BackToTitle();
        }

        public void Dispose()
        {
            Ui.BackToTitle();
            Ui.BuildScenes(false);
        }

        [Fact]
        public void CoinsPaidToThePlayerShowTheNewTotalOnTheHudAndFlyOff()
        {
            var hud = Ui.Object("CoinDisplay", null, typeof(UiPlayerCoinDisplay));
            var count = Ui.Object("Count", hud.transform, typeof(TextMeshPro)).GetComponent<TextMeshPro>();
            var flyoffLabel = Ui.Object("Flyoff", hud.transform, typeof(TextMeshPro), typeof(UICoinFlyoff)).GetComponent<TextMeshPro>();
            Ui.Set(flyoffLabel.GetComponent<UICoinFlyoff>(), "_textLabel", flyoffLabel);
            Ui.Set(flyoffLabel.GetComponent<UICoinFlyoff>(), "_fadeDuration", 0.5f);
            Ui.Set(hud.GetComponent<UiPlayerCoinDisplay>(), "_countText", count);
            Ui.Set(hud.GetComponent<UiPlayerCoinDisplay>(), "_flyoff", flyoffLabel.GetComponent<UICoinFlyoff>());
            foreach (var t in hud.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
            EngineLoop.RunFrames(1);
            // The display shows the level's coin total, so the expected texts count from this
            // value.
            int before = SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.GetIntValue();

            // Paying 5 coins shows the new total and an opaque "5" flyoff; with a 0.5 s fade it is
            // transparent 40 frames later.
            TrinketRewardManager.CollectPendingCoins(5);
            Assert.Equal((before + 5).ToString(), count.text);
            Assert.Equal("5", flyoffLabel.text);
            Assert.Equal(1f, flyoffLabel.color.a);
            EngineLoop.RunFrames(40);
            Assert.Equal(0f, flyoffLabel.color.a);

            // A purchase pays out without a flyoff of its own.
            TrinketRewardManager.CollectPendingCoins(-3, wasPurchase: true);
            Assert.Equal((before + 2).ToString(), count.text);
            Assert.Equal(0f, flyoffLabel.color.a);
        }

        [Fact]
        public void MessageScreenShowsItsTitleAndTextAndHidesAnEmptyTitle()
        {
            var message = UIMessage.Show("Warning", "Your machine does not meet the min spec.");
            var screen = message.GetComponent<UIMessage>();
            Assert.Equal("Warning", screen.TitleText.GetComponent<TextMeshPro>().text);
            Assert.Equal("Your machine does not meet the min spec.", screen.BodyText.GetComponent<TextMeshPro>().text);

            // An empty title hides the title object but not the body.
            var untitled = UIMessage.Show(string.Empty, "Controller disconnected").GetComponent<UIMessage>();
            Assert.False(untitled.TitleText.activeSelf);
            Assert.True(untitled.BodyText.activeSelf);
            untitled.Destroy();
            // Destroy takes effect at the end of the frame; after that, Unity's == null is true
            // for the destroyed object.
            EngineLoop.RunFrames(1);
            Assert.True(untitled == null);
        }

        [Fact]
        public void LoadingScreenShowsATipWhileALevelLoadsAndGoesAway()
        {
            // An in-memory language source with a single tip, so the tip's text is known.
            var languages = new GameObject("Languages").AddComponent<LanguageSource>();
            languages.mSource.mLanguages.Add(new LanguageData { Name = "English", Code = "en" });
            languages.mSource.mTerms.Add(new TermData { Term = "loading_tip_01", Languages = new[] { "Burrow under fences!" } });
            LocalizationManager.CurrentLanguage = "English";
            var tipText = UiLoadingScreen.Instance.transform.Find("Tip/TipText").GetComponent<TextMeshProUGUI>();

            bool shown = false;
            GameHook.Instance.LoadScene("SC_GatheringGolems_01", GameHook.LoadType.Start);
            // Polls for up to 300 frames until the loading screen comes up.
            for (int i = 0; i < 300 && !shown; i++)
            {
                EngineLoop.RunFrames(1);
                shown = UiLoadingScreen.Instance.gameObject.activeSelf;
            }
            Assert.True(shown);
            Assert.Equal("Burrow under fences!", tipText.text);
            Ui.Settle();
            Assert.False(UiLoadingScreen.Instance.gameObject.activeSelf);
            Assert.Equal("SC_GatheringGolems_01", SceneManager.GetActiveScene().name);

            // A hide asked for while a show still fades the game out ends that show: the screen stays off.
            StaticCoroutine.Do(UiLoadingScreen.Instance.Show());
            StaticCoroutine.Do(UiLoadingScreen.Instance.Hide());
            EngineLoop.RunFrames(300);
            Assert.False(UiLoadingScreen.Instance.gameObject.activeSelf);
            Assert.False(GlobalFadeController.IsPartiallyFadedOut);
        }

        [Fact]
        public void ShamrockCounterShowsTheDisplayForTheLevelsCloverCount()
        {
            var counter = Ui.Object("ShamrockCounter", null, typeof(UIShamrockCounter));
            var one = Ui.Object("One", counter.transform);
            var four = Ui.Object("Four", counter.transform);
            Ui.Set(counter.GetComponent<UIShamrockCounter>(), "_oneCloverLevelDisplay", one);
            Ui.Set(counter.GetComponent<UIShamrockCounter>(), "_fourCloverLevelDisplay", four);
            // The counter is kept across the load, like the HUD.
            Object.DontDestroyOnLoad(counter);
            counter.SetActive(true);
            EngineLoop.RunFrames(1);
            // Before a level loads, neither display is shown.
            Assert.False(one.activeSelf || four.activeSelf);

            Ui.Load("SC_GatheringGolems_01");
            // This level has four clovers, so only the four-clover display is on.
            Assert.True(four.activeSelf);
            Assert.False(one.activeSelf);
            Object.Destroy(counter);
        }

        // Plays the toast's animator controller: its State (0 hidden, 2 visible) follows BeVisible a frame later.
        class ToastAnimation : MonoBehaviour
        {
            void LateUpdate()
            {
                var animator = GetComponent<Animator>();
                animator.SetInteger("State", animator.GetBool("BeVisible") ? 2 : 0);
            }
        }

        static TextMeshPro Toast(out Animator animator)
        {
            var go = new GameObject("Toast");
            // Kept inactive until UiToast's fields are set, then activated.
            go.SetActive(false);
            animator = go.AddComponent<Animator>();
            go.AddComponent<ToastAnimation>();
            var content = new GameObject("Content").AddComponent<TextMeshPro>();
            content.transform.SetParent(go.transform);
            var toast = go.AddComponent<UiToast>();
            Ui.Set(toast, "_animator", animator);
            Ui.Set(toast, "_content", content);
            go.SetActive(true);
            return content;
        }

        [Fact]
        public void ToastsShowOneAtATimeInOrderAndStayLongerWhenNothingWaits()
        {
            var content = Toast(out Animator animator);
            UiToast.Show("coins", ToastContent.CreateRaw("Coins", "100 coins", (Sprite)null));
            UiToast.Show("quest", ToastContent.CreateRaw("Quest", "Quest done", (Sprite)null));
            // A second "coins" notice does not add a third toast: the later content replaces the
            // earlier one and keeps its place ahead of "quest".
            UiToast.Show("coins", ToastContent.CreateRaw("Coins", "200 coins", (Sprite)null));

            EngineLoop.RunFrames(3);
            Assert.Equal("200 coins", content.text);
            Assert.True(animator.GetBool("BeVisible"));

            // Another toast waits, so this one goes after 3 s.
            EngineLoop.RunFrames(148);
            Assert.True(animator.GetBool("BeVisible"));
            EngineLoop.RunFrames(5);
            Assert.Equal("Quest done", content.text);
            Assert.True(animator.GetBool("BeVisible"));

            // The last one stays 5 s, then the toast hides with nothing left.
            EngineLoop.RunFrames(240);
            Assert.True(animator.GetBool("BeVisible"));
            EngineLoop.RunFrames(20);
            Assert.False(animator.GetBool("BeVisible"));
            EngineLoop.RunFrames(50);
            Assert.False(animator.GetBool("BeVisible"));

            // A notice shown before shows again.
            UiToast.Show("coins", ToastContent.CreateRaw("Coins", "300 coins", (Sprite)null));
            EngineLoop.RunFrames(3);
            Assert.Equal("300 coins", content.text);
            Assert.True(animator.GetBool("BeVisible"));
        }

        [Fact]
        public void TheToastOnScreenIsUpdatedInPlaceWithABloop()
        {
            var content = Toast(out Animator animator);
            UiToast.Show("quest", ToastContent.CreateRaw("Quest", "1/3", (Sprite)null));
            EngineLoop.RunFrames(3);
            // A first show does not bloop.
            Assert.False(animator.GetBool("Bloop"));

            // The same key while on screen replaces the text at once.
            UiToast.Show("quest", ToastContent.CreateRaw("Quest", "2/3", (Sprite)null));
            Assert.Equal("2/3", content.text);
            Assert.True(animator.GetBool("Bloop"));

            // Not queued again: it hides after the idle time and nothing follows.
            EngineLoop.RunFrames(260);
            Assert.False(animator.GetBool("BeVisible"));
            EngineLoop.RunFrames(10);
            Assert.False(animator.GetBool("BeVisible"));
        }

        // The tally screen as the level holds it: a timeline sequence of one four-second step and its hint bar.
        static UiTallyScreen Tally(out UIActionBar bar)
        {
            var tally = Ui.Object("Tally", null, typeof(UiTallyScreen));
            var title = Ui.Object("Title", tally.transform, typeof(TextMeshPro), typeof(Localize));
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var track = timeline.CreateTrack<SetLocalizedTextTrack>("title");
            TimelineClip clip = track.CreateClip<SetLocalizedTextClip>();
            clip.duration = 4.0;
            Ui.Set(clip.asset, "_term", "tally_title");
            var step = Ui.Object("Step", tally.transform, typeof(TimelineHelper)).GetComponent<TimelineHelper>();
            // A manual start leaves starting the step to the sequence.
            Ui.Set(step, "_startOnSceneActivationMode", "Manual");
            Ui.Set(step, "_disableHUDOnStart", false);
            Ui.Set(step, "_animEventsToPlayOnEnd", new List<TimelineHelper.TimelineAnimEvents>());
            var director = Ui.Object("Director", step.transform, typeof(PlayableDirector)).GetComponent<PlayableDirector>();
            director.playOnAwake = false;
            // The director is advanced by its owner rather than by the game clock.
            director.timeUpdateMode = DirectorUpdateMode.Manual;
            director.playableAsset = timeline;
            director.SetGenericBinding(track, title.GetComponent<Localize>());
            var sequence = Ui.Object("Sequence", tally.transform, typeof(TimelineSequence)).GetComponent<TimelineSequence>();
            // Empty trigger names: the tally screen drives the sequence.
            Ui.Set(sequence, "_startSequenceTrigger", "");
            Ui.Set(sequence, "_sequenceCompleteTrigger", "");
            Ui.Set(sequence, "_steps", new List<TimelineSequence.Step> { new TimelineSequence.Step { TimelineHelper = step, Requirements = new List<Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement>() } });
            bar = Ui.ActionBar(tally.transform);
            var screen = tally.GetComponent<UiTallyScreen>();
            Ui.Set(screen, "_timelineSequence", sequence);
            Ui.Set(screen, "_actionBar", bar);
            foreach (var t in tally.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
            return screen;
        }

        // The level's end coin, the player and the camera, as the level holds them; the player then touches the coin.
        static void FinishLevel()
        {
            var camera = Ui.Object("Camera", null, typeof(Camera));
            // The tag makes this camera the main camera.
            camera.tag = "MainCamera";
            var player = LevelPlayer.Build(Ui.Object("Player"));
            player.gameObject.AddComponent<PlayerHeadLookController>();
            var coin = Ui.Object("EndCoin", null, typeof(LevelEndingCoin));
            var coins = new[] { new LevelEndingCoin.MegaCoin { Coin = Ui.Object("Gold", coin.transform) }, new LevelEndingCoin.MegaCoin { Coin = Ui.Object("Silver", coin.transform) } };
            Ui.Set(coin.GetComponent<LevelEndingCoin>(), "_coins", coins);
            foreach (var go in new[] { camera, player.gameObject, coin }) go.SetActive(true);
            EngineLoop.RunFrames(2);
            // The trigger message is sent directly, without waiting for a physics contact.
            coin.SendMessage("OnTriggerEnter", player.Collider);
        }

        [Fact]
        public void FinishingALevelShowsItsTallyWhichSkipsAfterTwoSecondsThenContinuesOrReplaysTheLevel()
        {
            Ui.Load("SC_GatheringGolems_01");
            var screen = Tally(out UIActionBar bar);
            var tally = screen.gameObject;
            EngineLoop.RunFrames(2);
            Assert.False(tally.activeSelf);
            Assert.True(UiTallyScreen.ShouldShow(), "A level with four clovers has a tally");

            FinishLevel();
            GameBoot.RunUntil(() => tally.activeSelf, 200);
            EngineLoop.RunFrames(10);
            // Only the hidden template cell exists, so no hint is shown yet.
            Assert.Equal(1, bar.transform.childCount); // only the hidden cell: no hint yet
            // A press this early only reaches PreShowSkip; about two seconds (80 frames) later,
            // skipping is offered.
            Ui.Press(Key.Return);
            Assert.Equal(UiTallyScreen.State.PreShowSkip, screen.CurrentState);
            EngineLoop.RunFrames(80);
            Assert.Equal(UiTallyScreen.State.PostShowSkip, screen.CurrentState);
            Assert.Equal(2, bar.transform.childCount); // skip

            // Skipping plays the rest five times as fast: about 20 frames instead of 90.
            Ui.Press(Key.Return);
            Assert.Equal(UiTallyScreen.State.Skipping, screen.CurrentState);
            EngineLoop.RunFrames(10);
            Assert.Equal(UiTallyScreen.State.Done, screen.CurrentState);
            Assert.Equal(3, bar.transform.childCount); // continue, replay
            int loads = 0;
            // Counts scene loads to show that replay loads the level once.
            System.Action<Scene, LoadSceneMode> count = (scene, mode) => loads++;
            SceneManager.sceneLoaded += count;
            Ui.Press(Key.R);
            Assert.Equal(UiTallyScreen.State.None, screen.CurrentState);
            Assert.False(tally.activeSelf);
            Ui.Settle();
            SceneManager.sceneLoaded -= count;
            Assert.Equal(1, loads); // Replay plays the level again
            Assert.Equal("SC_GatheringGolems_01", SceneManager.GetActiveScene().name);

            // Continue goes on to the score screen.
            screen = Tally(out bar);
            FinishLevel();
            // No skip this time: the tally runs to Done on its own.
            GameBoot.RunUntil(() => screen.CurrentState == UiTallyScreen.State.Done, 600);
            Ui.Press(Key.Return);
            Ui.Settle();
            Assert.Equal(GameHook.ScoreScreenLevel, SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void HeartBoardShowsAHeartAPointOfMaxHealthAndHidesAfterItsTimeUnlessPaused()
        {
            Ui.Load("SC_GatheringGolems_01");
            // The level's settings and a player with three points of health, as a level holds them.
            var levelSettings = new GameObject("LevelSettings");
            levelSettings.AddComponent<LevelSettings>();
            var player = Ui.Object("Player");
            // The tag and layer make this object the player, as a level's player is.
            player.tag = "Player";
            player.layer = LayerMask.NameToLayer("Player");
            var rig = new GameObject("Rig");
            rig.transform.SetParent(player.transform, false);
            rig.AddComponent<Animator>();
            player.AddComponent<PlayerVisualController>().VisualAnchor = rig;
            var controller = player.AddComponent<PlayerController>();
            controller.Collider = player.AddComponent<CharacterController>();
            controller.BodyCollider = player.AddComponent<CapsuleCollider>();
            controller.Pusher = player.AddComponent<Rigidbody>();
            // The pusher is moved by the controller, not by physics.
            controller.Pusher.isKinematic = true;
            Ui.Set(player.AddComponent<PlayerDefaultMotor>(), "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.Default });
            var health = player.AddComponent<CharacterHealth>();
            health.MaxHealth = health.CurrentHealth = 3;

            // The heart prefab: a container whose visuals hold the full and the empty heart.
            var prefabs = Ui.Object("Prefabs");
            var heart = new GameObject("Heart");
            heart.transform.SetParent(prefabs.transform, false);
            var visuals = new GameObject("Visuals");
            visuals.transform.SetParent(heart.transform, false);
            var container = heart.AddComponent<UIHeartContainer>();
            container.FullHeart = new GameObject("Full");
            container.FullHeart.transform.SetParent(visuals.transform, false);
            container.EmptyHeart = new GameObject("Empty");
            container.EmptyHeart.transform.SetParent(visuals.transform, false);
            container.SetVisibleOnStart = true;
            Ui.Set(container, "_toShow", visuals);
            heart.AddComponent<Animator>();

            // The board lives with the HUD, across levels.
            var board = Ui.Object("Hearts", null, typeof(UIHeartDisplay), typeof(Animator));
            Object.DontDestroyOnLoad(board);
            var anchor = Ui.Object("Anchor", board.transform);
            var display = board.GetComponent<UIHeartDisplay>();
            Ui.Set(display, "_heartPrefab", heart);
            Ui.Set(display, "_anchorToMoveHeartContainer", anchor.transform);
            Ui.Set(display, "_animator", board.GetComponent<Animator>());
            Ui.Set(display, "_rotateFaceCamera", false);
            Ui.Set(display, "_overrideExistingInstance", true); // a board left by an earlier test gives way
            var animator = board.GetComponent<Animator>();
            player.SetActive(true);
            anchor.SetActive(true);
            board.SetActive(true);
            // 60 frames, about a second, lets the board set up after the load.
            EngineLoop.RunFrames(60);
            Assert.True(display.Setup, "The board sets up a second after the level loads");
            var hearts = new List<Transform>();
            foreach (Transform t in board.transform) if (t != anchor.transform) hearts.Add(t);
            Assert.Equal(3, hearts.Count); // one a point of the player's max health
            for (int i = 0; i < 3; i++)
            {
                // The hearts are spaced 0.25 apart along x: 0, 0.25 and 0.5, and all start full.
                Assert.Equal(new Vector3(0.25f * i, 0f, 0f), hearts[i].localPosition);
                Assert.True(hearts[i].Find("Visuals/Full").gameObject.activeSelf && !hearts[i].Find("Visuals/Empty").gameObject.activeSelf);
            }

            // Shown, it hides again after two seconds; the pause menu keeps it up until it closes.
            UIHeartDisplay.Show();
            Assert.False(animator.GetBool("ScaleOut"));
            // Still up at 90 frames, scaled out by 105.
            EngineLoop.RunFrames(90);
            Assert.False(animator.GetBool("ScaleOut"));
            EngineLoop.RunFrames(15);
            Assert.True(animator.GetBool("ScaleOut"));
            UIHeartDisplay.ShowPause();
            EngineLoop.RunFrames(150);
            Assert.False(animator.GetBool("ScaleOut"));
            UIHeartDisplay.ShowPause(false);
            EngineLoop.RunFrames(2);
            Assert.True(animator.GetBool("ScaleOut"));

            // A second board leaves the first in charge and turns itself off.
            var second = Ui.Object("Hearts2", null, typeof(UIHeartDisplay));
            second.SetActive(true);
            EngineLoop.RunFrames(2);
            // The second board switches itself off, and Instance stays the first one.
            Assert.False(second.activeSelf);
            Assert.True(UIHeartDisplay.Instance == display);
            // The board was kept across loads, so it is switched off here.
            board.SetActive(false);
            Object.Destroy(player);
            Object.Destroy(levelSettings);
        }
    }
}
