/*
 * Drives the game's menus, boot and credits screens, world map and costume row through simulated
 * key presses, mouse clicks and frame steps. The tests assert which objects are active, which
 * scene is current and what the save records. The constructor boots the game and returns to the
 * title, and Dispose returns there again, so every test begins and ends at the title screen. Most
 * screens are assembled in code, and instances of their non-public nested types are made through
 * reflection. Static helpers build the repeated pieces, and EngineLoop.RunFrames or
 * GameBoot.RunUntil advance the game between input and assertions.
 */
using System.Collections.Generic;
using Cinemachine;
using InControl;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Player;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.StateMachine;
using Playful.SuperLucky.Ui.Costume;
using Playful.SuperLucky.Ui.MapScreen;
using Playful.SuperLucky.UI.PauseScreen;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.UI;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Animation;
using Playful.Unity.Config;
using Playful.Unity.Events;
using TMPro;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using UnityEngine;
using Xunit;

namespace Tests.UiMenus
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so these tests never drive the shared
    /// game at the same moment.
    /// </summary>
    [Collection("Game UiMenus")]
    public class MenuTests : System.IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this setup runs before every one of them.
        /// </summary>
        public MenuTests()
        {
            GameBoot.Ensure();
            Ui.BuildScenes(true);
            Ui.BackToTitle();
        }

        /// <summary>
        /// Goes back to the title before undoing the scene setup, the reverse of the constructor's
        /// order.
        /// </summary>
        public void Dispose()
        {
            Ui.BackToTitle();
            Ui.BuildScenes(false);
        }

        // The pause menu as GameHook opens it when the player presses the menu button.
        static GameObject OpenPauseMenu()
        {
            // Ten frames let the menu finish starting before the test sends it input.
            var menu = GameDB.CreatePrefab("UI/UIPawsMenu", new Vector3(0, 200, -100));
            EngineLoop.RunFrames(10);
            return menu;
        }

        [Fact]
        public void PauseMenuResumesAndRestartsTheLevel()
        {
            Ui.Load("HubLuckysHouse");
            // Zeroed so that the paused time read after Resume covers only this pause.
            UIPauseScreen.ResetPauseTimer();
            var menu = OpenPauseMenu();
            Assert.True(UIPauseScreen.Instance == menu.GetComponent<UIPauseScreen>());
            // Return activates the selected entry, which is Resume, the first one.
            Ui.Press(Key.Return);
            // A destroyed Unity object compares equal to null, and that is how the test sees the
            // menu close.
            Assert.True(menu == null, "Resume closes the pause menu");
            Assert.InRange(UIPauseScreen.TimeSpentPaused, 0.2f, 1f);

            // Counts loads of the hub through the scene-loaded event. The handler is removed once
            // the scene has settled, so later tests don't add to the count.
            int loads = 0;
            System.Action<Scene, LoadSceneMode> count = (scene, mode) => { if (scene.name == "HubLuckysHouse") loads++; };
            SceneManager.sceneLoaded += count;
            menu = OpenPauseMenu();
            // The click lands on the Restart entry's position as seen through the camera found for
            // the menu.
            Ui.Click(Ui.UiCamera(menu.transform.position), menu.transform.Find("List/Restart").position);
            Assert.True(menu == null, "Restart, clicked with the mouse, closes the pause menu");
            Ui.Settle();
            SceneManager.sceneLoaded -= count;
            // Restart reloads the current scene exactly once.
            Assert.Equal(1, loads);
            Assert.Equal("HubLuckysHouse", SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// The boot and credits tests recognise the next level by this index rising by one.
        /// </summary>
        static int BuildIndex()
        {
            return SceneManager.GetActiveScene().buildIndex;
        }

        [Fact]
        public void BootScreensWaitForAPressOrSkipThemselvesThenTheNextLevelLoads()
        {
            Ui.Load("HubLuckysHouse");
            // Builds a boot sequence in code: the controller, two items shown in turn, and the
            // prompt, which carries a ScaleTo effect.
            var boot = Ui.Object("BootScene", null, typeof(UIBootScene));
            var logo = Ui.Object("Logo", boot.transform);
            var studio = Ui.Object("Studio", boot.transform);
            var press = Ui.Object("PressA", boot.transform, typeof(Playful.SuperLucky.Effects.ScaleTo));
            var scene = boot.GetComponent<UIBootScene>();
            scene.PressA = press.GetComponent<Playful.SuperLucky.Effects.ScaleTo>();
            // SequenceItem is a non-public nested type, so its instances, and a List of that type,
            // are created through reflection.
            var itemType = typeof(UIBootScene).GetNestedType("SequenceItem", System.Reflection.BindingFlags.NonPublic);
            var items = (System.Collections.IList)System.Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(itemType));
            // The logo waits for input and shows the prompt after 0.5 s. The studio card skips
            // itself after 0.2 s.
            foreach (var (go, delay, auto) in new[] { (logo, 0.5f, false), (studio, 0.2f, true) })
            {
                object item = System.Activator.CreateInstance(itemType, true);
                Ui.Set(item, "ToEnable", go);
                Ui.Set(item, "SkipDelay", delay);
                Ui.Set(item, "AutoSkip", auto);
                items.Add(item);
            }
            Ui.Set(scene, "_sequenceItems", items);
            // Taken before the sequence runs, so its end shows up as the next index.
            int startIndex = BuildIndex();
            boot.SetActive(true);
            EngineLoop.RunFrames(10);
            // After 10 frames the first item is shown, but its skip delay hasn't passed yet.
            Assert.True(logo.activeSelf);
            Assert.False(press.activeSelf, "The prompt waits for the item's skip delay");
            // After 40 frames in total the delay has passed: the prompt appears and the logo
            // stays.
            EngineLoop.RunFrames(30);
            Assert.True(press.activeSelf);
            Assert.True(logo.activeSelf, "An item that waits for input stays");

            // Space is held for two frames so that the press is seen on a frame before the
            // release.
            Keyboard.Press(Key.Space);
            EngineLoop.RunFrames(2);
            Keyboard.Release(Key.Space);
            // The press moves on to the studio card. That card skips itself, so the prompt is
            // hidden.
            Assert.False(logo.activeSelf);
            Assert.False(press.activeSelf, "An item that skips itself shows no prompt");
            Assert.True(studio.activeSelf);
            // The next level waits until the studio card has skipped itself.
            Assert.Equal(startIndex, BuildIndex());
            // Waits up to 300 steps for the load to start, then settles before checking the scene
            // name.
            GameBoot.RunUntil(() => BuildIndex() == startIndex + 1, 300);
            Ui.Settle();
            Assert.Equal("Chapter01_Hub_Skyworld", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void CreditsCountDownRunFasterWhileHeldAndThenTheNextLevelLoads()
        {
            Ui.Load("HubLuckysHouse");
            // A credits controller with a 4-second countdown, speed-up allowed, and a text that
            // shows the time left.
            var credits = Ui.Object("Credits", null, typeof(UICreditsSceneController));
            var controller = credits.GetComponent<UICreditsSceneController>();
            controller.Duration = 4f;
            controller.AllowSpeedup = true;
            controller.TimeRemainingText = Ui.Object("Remaining", credits.transform, typeof(TMPro.TextMeshPro)).GetComponent<TMPro.TextMeshPro>();
            // Activates the whole tree, including the text child, so the countdown starts.
            foreach (var t in credits.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
            EngineLoop.RunFrames(50);
            // After 50 frames the countdown has dropped 1.0 from its 4.
            Assert.Equal("3.0", controller.TimeRemainingText.text);

            // While Space is held the countdown runs faster: it drops another 1.5 in 26 frames,
            // where the first 1.0 took 50.
            InControl.Keyboard.Press(Key.Space);
            EngineLoop.RunFrames(25);
            InControl.Keyboard.Release(Key.Space);
            EngineLoop.RunFrames(1);
            Assert.Equal("1.5", controller.TimeRemainingText.text);
            // Time is still left, so the current scene hasn't changed.
            Assert.Equal("HubLuckysHouse", SceneManager.GetActiveScene().name);

            // Eighty more frames run the countdown out, and the next level loads after it.
            EngineLoop.RunFrames(80);
            Ui.Settle();
            Assert.Equal("Chapter01_Hub_Skyworld", SceneManager.GetActiveScene().name);
        }

        // Exit in a level asks first, and No keeps the game running (Yes and the title screen's
        // immediate exit would quit the shared game, which only the core's exit test does).
        [Fact]
        public void ExitInALevelAsksFirstAndNoKeepsTheGameRunning()
        {
            Ui.Load("HubLuckysHouse");
            Assert.Equal("HubLuckysHouse", SceneManager.GetActiveScene().name);

            var menu = OpenPauseMenu();
            // Two presses down from Resume select Exit, and Return opens the confirmation.
            Ui.Press(Key.DownArrow);
            Ui.Press(Key.DownArrow);
            Ui.Press(Key.Return);
            Assert.True(UiDialogueBox.IsDialogueActive(), "Exit in a level asks first");

            // Right moves the question's selection to No before it is confirmed.
            Ui.Press(Key.RightArrow);
            Ui.Press(Key.Return);
            Ui.Settle();
            Assert.False(UiDialogueBox.IsDialogueActive(), "No closes the question");
            // Answering No doesn't ask the loop to quit.
            Assert.False(EngineLoop.QuitRequested);
            // No leaves the pause menu open, so the test destroys it here and runs frames to
            // complete the destruction.
            Object.Destroy(menu);
            EngineLoop.RunFrames(10);
        }

        /// <summary>
        /// Builds one chapter button under the given list and its preview object under the given
        /// previews parent, and sets the chapter name and preview on the button.
        /// </summary>
        static UIChapterSelectButton Chapter(string chapter, Transform list, Transform previews)
        {
            var preview = Ui.Object(chapter + "Preview", previews);
            var button = Ui.Object(chapter, list, typeof(LocalEvents), typeof(TextMeshPro), typeof(UIChapterSelectButton)).GetComponent<UIChapterSelectButton>();
            Ui.Set(button, "_chapterName", chapter);
            Ui.Set(button, "_previewGameObject", preview);
            return button;
        }

        [Fact]
        public void PauseMenuOpensChapterSelectWhichSwapsPreviewsAndAsksBeforeLeavingALevel()
        {
            // A clover earned in the level; on the level's next load, its tally of the chapter's clovers sends the
            // trigger that the chapter's unlocker listens for.
            Ui.Load("SC_GatheringGolems_01");
            // The chapter is locked before the clover is picked up.
            SuperLuckyRecordManager.Instance.ProfileStats.SkyWorldUnlocked.SetValue(0); // a save where the chapter is still locked
            // The chapter's clover count once the clover about to be swiped is added.
            int earned = TypeRegistry.Resolve<IWorldMapManager>().GetRegionCollectedShamrockCount("chapter_a") + 1;
            var clover = Tests.World.Scene.Trinket("Clover", TrinketType.Shamrock, 3, RecordPermanence.Disk);
            // One frame lets the trinket start before it is swiped.
            EngineLoop.RunFrames(1);
            Tests.World.Scene.Swipe(clover);
            Assert.Contains(2, ShamrockCollectionManager.Instance.GetNewShamrockCollections()); // new, as the map shows it
            var regionCounter = Ui.Object("RegionClovers", null, typeof(TextMeshProUGUI), typeof(UiRegionShamrockCounter));
            var regionCount = Ui.Set(regionCounter.GetComponent<UiRegionShamrockCounter>(), "_regionShamrockCount", regionCounter.GetComponent<TextMeshProUGUI>());
            regionCounter.SetActive(true);
            // UpdateCounter writes the chapter's collected clovers over a total of 4.
            regionCount.UpdateCounter("chapter_a"); // the chapter's clovers, this one among them
            Assert.Equal(earned + " / 4 Clovers", regionCounter.GetComponent<TextMeshProUGUI>().text);
            // The collection manager's own tally agrees with the counter.
            Assert.Equal(earned, ShamrockCollectionManager.Instance._currentRegionShamrockCount);
            // Enters the level again with a setup step that builds two objects inside it. One is
            // an unlocker waiting for chapter_a_clovers. The other is a tally that sends that
            // trigger once the chapter's clover count reaches the earned number.
            Tests.World.Scene.Enter("SC_GatheringGolems_01", GameHook.LoadType.Start, () =>
            {
                var unlock = Ui.Object("UnlockChapter", null, typeof(UnlockNextRegion)).GetComponent<UnlockNextRegion>();
                Ui.Set(Ui.Set(Ui.Set(unlock, "regionToUnlock", "Skyworld"), "_startType", "Trigger"), "_triggerToListenFor", "chapter_a_clovers");
                var tally = Ui.Object("CloverTally", null, typeof(SendTriggerForGameProgressTally)).GetComponent<SendTriggerForGameProgressTally>();
                // Trigger is a non-public nested type, so a one-element array of it is made
                // through reflection and filled with a trigger that requires a count of 1.
                var trigger = System.Array.CreateInstance(tally.GetType().GetNestedType("Trigger", System.Reflection.BindingFlags.NonPublic), 1);
                trigger.SetValue(Ui.Set(Ui.Set(System.Activator.CreateInstance(trigger.GetType().GetElementType()), "ToSendIfBestMet", "chapter_a_clovers"), "RequiredCount", 1), 0);
                Ui.Set(Ui.Set(tally, "_triggers", trigger), "_progressRequirements", new[] { new GameProgressRequirement
                    { RequirementType = GameProgressRequirement.GameProgressRequirementType.ShamrockCount, RegionName = "chapter_a", ShamrockCount = earned } });
                unlock.gameObject.SetActive(true);
                tally.gameObject.SetActive(true);
            });
            // The tally's trigger reached the unlocker during the reload.
            Assert.True(SuperLuckyRecordManager.Instance.IsChapterUnlocked("chapter_a"), "Unlocked once its clovers are earned");
            // A pause menu assembled in code: a root list with Chapter select first and Resume
            // second, two preview roots, and one timeline used for opening, for selection changes
            // and for returning.
            var root = Ui.Object("PauseMenu", null, typeof(UIPauseMenuController));
            var rootList = Ui.Object("RootList", root.transform, typeof(LocalEvents), typeof(UIList)).GetComponent<UIList>();
            var chaptersButton = Ui.Object("ChapterSelect", rootList.transform, typeof(LocalEvents), typeof(TextMeshPro), typeof(UIButton)).GetComponent<UIButton>();
            var resume = Ui.Object("Resume", rootList.transform, typeof(LocalEvents), typeof(TextMeshPro), typeof(UIResumeOnClick)).GetComponent<UIResumeOnClick>();
            // Resume destroys the whole root, which the final Escape on the root list relies on.
            resume.ObjectToDestroy = root;
            rootList.ListObjects = new List<GameObject> { chaptersButton.gameObject, resume.gameObject };
            var levelPreview = Ui.Object("LevelPreview", root.transform);
            var previews = Ui.Object("Previews", root.transform);
            var timeline = Ui.Object("Timeline", root.transform, typeof(PlayableDirector)).GetComponent<PlayableDirector>();

            // The chapter menu lists chapter_a and then chapter_b. The button previews sit under
            // one shared root that the chapter menu controller is given.
            var chapterMenu = Ui.Object("ChapterMenu", root.transform, typeof(LocalEvents), typeof(UIList), typeof(UIChapterSelectMenuController));
            var chapterPreviews = Ui.Object("ChapterPreviews", root.transform);
            var skyworld = Chapter("chapter_a", chapterMenu.transform, chapterPreviews.transform);
            var veggies = Chapter("chapter_b", chapterMenu.transform, chapterPreviews.transform);
            chapterMenu.GetComponent<UIList>().ListObjects = new List<GameObject> { skyworld.gameObject, veggies.gameObject };
            var chapters = chapterMenu.GetComponent<UIChapterSelectMenuController>();
            Ui.Set(chapters, "_pauseMenuController", root.GetComponent<UIPauseMenuController>());
            Ui.Set(chapters, "_chapterSelectPreviewRoot", chapterPreviews);
            Ui.Set(chapters, "_chapterSelectButtons", new[] { skyworld, veggies });

            var bar = Ui.ActionBar(root.transform);
            // RootMenuOption is a non-public nested type. The single option ties the Chapter
            // select button to the chapter menu and its list.
            var optionType = typeof(UIPauseMenuController).GetNestedType("RootMenuOption", System.Reflection.BindingFlags.NonPublic);
            var options = System.Array.CreateInstance(optionType, 1);
            object option = System.Activator.CreateInstance(optionType, true);
            Ui.Set(option, "_menuButton", chaptersButton);
            Ui.Set(option, "_menuToShowGameObject", chapterMenu);
            Ui.Set(option, "_menuItemUIList", chapterMenu.GetComponent<UIList>());
            options.SetValue(option, 0);
            var controller = root.GetComponent<UIPauseMenuController>();
            Ui.Set(controller, "_rootMenuOptions", options);
            Ui.Set(controller, "_myUIList", rootList);
            Ui.Set(controller, "_myListVisualRoot", rootList.gameObject);
            Ui.Set(controller, "_previewVisualsRoot", previews);
            Ui.Set(controller, "_currentLevelPreviewRoot", levelPreview);
            Ui.Set(controller, "_timelineToPlayOnSelectionRootMenuChange", timeline);
            Ui.Set(controller, "_timelineToPlayOnReturnToRootMenu", timeline);
            Ui.Set(controller, "_timelineToPlayOnOpen", timeline);
            Ui.Set(controller, "_resumeButton", resume);
            Ui.Set(controller, "_actionBar", bar);
            // Activates everything except the chapter menu, which stays hidden until it is chosen,
            // and the individual chapter previews.
            foreach (var t in root.GetComponentsInChildren<Transform>(true)) if (t.gameObject != chapterMenu && t.parent != chapterPreviews.transform) t.gameObject.SetActive(true);
            // The previews root starts hidden, and only opening the chapter select shows it.
            chapterPreviews.SetActive(false);
            EngineLoop.RunFrames(10);
            Assert.False(chapterMenu.activeSelf);
            Assert.True(levelPreview.activeSelf);
            Assert.Equal(4, bar.transform.childCount); // the hidden cell and one a hint: navigate, back, select

            // Return on the first root entry opens the chapter select.
            Ui.Press(Key.Return);
            Assert.True(chapterMenu.activeSelf, "The chapter select opens");
            Assert.False(rootList.gameObject.activeSelf);
            Assert.False(levelPreview.activeSelf, "The chapter select hides the level preview");
            // The first chapter is selected, so its preview is the one shown.
            Assert.True(skyworld.PreviewGameObject.activeSelf);

            // Moving down swaps the shown preview to chapter_b's.
            Ui.Press(Key.DownArrow);
            Assert.True(veggies.PreviewGameObject.activeSelf);
            Assert.False(skyworld.PreviewGameObject.activeSelf);
            // chapter_b was never unlocked, so choosing it opens no question.
            Ui.Press(Key.Return);
            Assert.False(UiDialogueBox.IsDialogueActive(), "A locked chapter does nothing");

            // Back up to chapter_a, unlocked earlier, whose choice asks before leaving the level.
            Ui.Press(Key.UpArrow);
            Ui.Press(Key.Return);
            Assert.True(UiDialogueBox.IsDialogueActive(), "Leaving a level for a chapter asks first");
            // Answering No keeps the current level.
            Ui.Press(Key.RightArrow);
            Ui.Press(Key.Return);
            Ui.Settle();
            Assert.False(UiDialogueBox.IsDialogueActive());

            // Escape backs out of the chapter select and restores the root list and the level
            // preview.
            Ui.Press(Key.Escape);
            Assert.False(chapterMenu.activeSelf, "Back returns to the root list");
            Assert.True(rootList.gameObject.activeSelf);
            Assert.True(levelPreview.activeSelf);
            Assert.False(chapterPreviews.activeSelf);
            // Nothing was loaded, so the level is still current.
            Assert.Equal("SC_GatheringGolems_01", SceneManager.GetActiveScene().name);

            // Escape on the root list acts as Resume and destroys the root.
            Ui.Press(Key.Escape);
            Assert.True(root == null, "Back on the root list resumes the game");

            // A chapter button naming no chapter stands for the level's own, unlocked: it stays and opens its hub.
            var list = Ui.Object("Chapters", null, typeof(LocalEvents), typeof(UIList)).GetComponent<UIList>();
            // The empty name is the case under test; the list also serves as the button's preview
            // parent.
            var current = Chapter("", list.transform, list.transform);
            list.ListObjects = new List<GameObject> { current.gameObject };
            foreach (var t in list.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
            EngineLoop.RunFrames(5);
            Assert.True(current != null, "The level's chapter is unlocked");
            // The first Return chooses the chapter. The second accepts the question with its
            // default answer, and the hub loads.
            Ui.Press(Key.Return);
            Ui.Press(Key.Return);
            Ui.Settle();
            Assert.Equal("Chapter01_Hub_Skyworld", SceneManager.GetActiveScene().name);
        }

        // The title screen's menu: Continue (the saved hub) and a chapter button for a level of its own.
        static UIList TitleMenu(string chapterLevel)
        {
            // Builds two buttons, Continue and a chapter button. Both load with Start and are
            // bound to this list.
            var menu = Ui.Object("TitleMenu", null, typeof(LocalEvents), typeof(UIList)).GetComponent<UIList>();
            var resume = Ui.Object("Continue", menu.transform, typeof(LocalEvents), typeof(TextMeshPro), typeof(UILoadLevelOnClick)).GetComponent<UILoadLevelOnClick>();
            // Continue takes its level from the saved hub, not from a level name.
            Ui.Set(resume, "_useSavedHub", true);
            var chapter = Ui.Object("Chapter", menu.transform, typeof(LocalEvents), typeof(TextMeshPro), typeof(UILoadLevelOnClick)).GetComponent<UILoadLevelOnClick>();
            Ui.Set(chapter, "_levelName", chapterLevel);
            foreach (var button in new[] { resume, chapter })
            {
                Ui.Set(button, "_loadType", "Start");
                Ui.Set(button, "_uiList", menu);
            }
            // Continue comes first, so a plain Return chooses it and Down reaches the chapter
            // button.
            menu.ListObjects = new List<GameObject> { resume.gameObject, chapter.gameObject };
            foreach (var t in menu.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
            // A few frames so the list is running before the test presses keys.
            EngineLoop.RunFrames(5);
            return menu;
        }

        [Fact]
        public void TitleScreenContinuesInTheLastHubOnceItsChapterIsEarnedAndRefusesALockedLevel()
        {
            // Before the first chapter is earned its hub is locked: Continue starts the first level.
            SuperLuckyRecordManager.Instance.ProfileStats.SkyWorldUnlocked.SetValue(0);
            // Visiting the hub and then going to the title records it as the last hub.
            Ui.Load("Chapter01_Hub_Skyworld");
            Ui.Load("TitleScreen");
            Assert.Equal("Chapter01_Hub_Skyworld", SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.GetValue());
            // Continue is selected first. With the chapter locked, it loads the first level
            // instead of the saved hub.
            TitleMenu("Chapter02_Hub_VeggieVillage");
            Ui.Press(Key.Return);
            GameBoot.RunUntil(() => SceneManager.GetActiveScene().name == "SC_GatheringGolems_01", 300);
            Ui.Settle();

            Ui.Load("TitleScreen");
            // Unlocks the chapter, then rebuilds the title menu in the freshly loaded title scene.
            SuperLuckyRecordManager.Instance.UnlockRegion(SuperLuckyRecordManager.Region.Skyworld);
            TitleMenu("Chapter02_Hub_VeggieVillage");
            // Down selects the chapter button, whose level is locked: sixty frames later the title
            // is still current.
            Ui.Press(Key.DownArrow);
            Ui.Press(Key.Return);
            EngineLoop.RunFrames(60);
            Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);

            // The hub of the first chapter is entered through the intro until the intro has been seen.
            Ui.Press(Key.UpArrow);
            Ui.Press(Key.Return);
            GameBoot.RunUntil(() => SceneManager.GetActiveScene().name == "LW_Intro_Cinematic", 300);
            Ui.Settle();
            // The clock runs at normal speed once the intro has loaded.
            Assert.Equal(1f, Time.timeScale);

            // The intro scene's video plays with its sound; a press stops it and the level that follows loads.
            var intro = Ui.Object("IntroVideo", null, typeof(VideoPlayer), typeof(AudioSource), typeof(SkipSequenceOnButtonPress));
            var video = intro.GetComponent<VideoPlayer>();
            // A sixty-second clip outlasts the frames run here, so only the press can stop it.
            video.clip = new VideoClip { length = 60.0 };
            intro.SetActive(true);
            EngineLoop.RunFrames(5);
            Assert.True(video.isPlaying);
            // Space stops playback, and the level that follows the intro then loads.
            Ui.Press(Key.Space);
            Assert.False(video.isPlaying);
            Ui.Settle();
            Assert.Equal("HubLuckysHouse", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AListInColumnsMovesAColumnSidewaysRightAfterAMoveDownInALevelContinuedFromTheTitle()
        {
            TitleMenu("Chapter02_Hub_VeggieVillage");
            Ui.Press(Key.Return); // Continue: the game's clock stands still while the level loads
            Ui.Settle();
            var grid = Ui.Object("Grid", null, typeof(LocalEvents), typeof(UIList)).GetComponent<UIList>();
            // Two cells per column make the four cells into two columns: cells 0 and 1, then cells
            // 2 and 3.
            grid.CountPerColumn = 2;
            grid.ListObjects = new List<GameObject>();
            for (int i = 0; i < 4; i++) grid.ListObjects.Add(Ui.Object("Cell" + i, grid.transform, typeof(LocalEvents), typeof(TextMeshPro), typeof(UIButton)));
            foreach (var t in grid.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
            EngineLoop.RunFrames(5);
            // Down from cell 0 goes to cell 1, the second row of the first column.
            Ui.Press(Key.DownArrow);
            Assert.Equal(1, grid.SelectionIndex);
            // Left from cell 1 goes to cell 3, the same row of the other column.
            Ui.Press(Key.LeftArrow);
            Assert.Equal(3, grid.SelectionIndex); // one column over, a press after the move down
        }

        // A chapter's stop on the table map, with its camera and the requirements that unlock it.
        static MapChapterNode Node(string chapter, Vector3 position, params GameProgressRequirement[] requirements)
        {
            // Each node gets a child virtual camera, its chapter name, its unlock requirements and
            // an empty revelations list. It is then activated so that it initialises.
            var node = Ui.Object(chapter, null, typeof(MapChapterNode)).GetComponent<MapChapterNode>();
            node.transform.position = position;
            var camera = Ui.Object("Camera", node.transform, typeof(CinemachineVirtualCamera));
            camera.SetActive(true);
            Ui.Set(node, "_virtualCamera", camera.GetComponent<CinemachineVirtualCamera>());
            Ui.Set(node, "_chapterName", chapter);
            Ui.Set(node, "_unlockRequirements", new List<GameProgressRequirement>(requirements));
            Ui.Set(node, "_revelations", new List<MapRevelation>());
            node.gameObject.SetActive(true);
            return node;
        }

        [Fact]
        public void MapCursorWalksAnOpenPathAndAChapterStopLeadsToItsHub()
        {
            // No requirements, so this node is open.
            var skyworld = Node("chapter_a", Vector3.zero);
            // This node opens only once chapter_b is unlocked, which this save doesn't have.
            var veggies = Node("VeggieVillage", new Vector3(10f, 0f, 0f), new GameProgressRequirement
            {
                RequirementType = GameProgressRequirement.GameProgressRequirementType.UnlockedChapter,
                ChapterName = "chapter_b"
            });
            // A three-point spline from the first node's position to the second's, bending out to
            // z = 3 at x = 4.
            var spline = Ui.Object("Spline", null, typeof(Spline)).GetComponent<Spline>();
            foreach (var x in new[] { 0f, 4f, 10f })
            {
                var point = new GameObject("Point");
                point.transform.SetParent(spline.transform, false);
                point.transform.position = new Vector3(x, 0f, x == 4f ? 3f : 0f);
                spline.AddSplineNode(point);
            }
            spline.gameObject.SetActive(true);
            // The path joins the two nodes along the spline, and it stays closed while either end
            // is closed.
            var path = Ui.Object("Path", null, typeof(MapPath)).GetComponent<MapPath>();
            Ui.Set(path, "_nodeA", skyworld);
            Ui.Set(path, "_nodeB", veggies);
            Ui.Set(path, "_spline", spline);
            path.gameObject.SetActive(true);

            // The cursor follows a spline animator moving at speed 5 and closes in on it at
            // interpolation speed 10.
            var cursor = Ui.Object("Cursor", null, typeof(MapCursor), typeof(Animator)).GetComponent<MapCursor>();
            var target = Ui.Object("CursorTarget", null, typeof(PlayfulSplineAnimator)).GetComponent<PlayfulSplineAnimator>();
            target.Speed = 5f;
            target.gameObject.SetActive(true);
            Ui.Set(cursor, "_splineAnimatorTarget", target);
            Ui.Set(cursor, "_animator", cursor.GetComponent<Animator>());
            Ui.Set(cursor, "_interpSpeed", 10f);
            cursor.gameObject.SetActive(true);
            EngineLoop.RunFrames(5);
            Assert.True(skyworld.IsInitialized && veggies.IsInitialized);
            Assert.True(skyworld.IsUnlocked);
            Assert.False(veggies.IsUnlocked, "The second chapter is not earned yet");
            Assert.False(path.IsUnlocked, "A path opens only when both its ends are open");
            Assert.False(cursor.gameObject.activeSelf, "The cursor waits hidden for its intro");

            // The cursor walks the path after its target and reports its arrival.
            cursor.gameObject.SetActive(true);
            // Shown again by hand and placed at the first node before the walk starts.
            cursor.ForceSetPosition(Vector3.zero);
            bool arrived = false;
            // Arrival is reported both through the callback and through the blackboard key.
            cursor.SetPathAndStartMoving(path, false, () => arrived = true, "map_arrived");
            // Thirty frames in, the cursor is walking and partway along the path.
            EngineLoop.RunFrames(30);
            Assert.True(cursor.GetComponent<Animator>().GetBool("IsWalking"));
            Assert.False(arrived);
            Assert.InRange(cursor.transform.position.x, 0.5f, 9f);
            // A hundred and twenty more frames bring it to the second node and stop the walk.
            EngineLoop.RunFrames(120);
            Assert.True((cursor.transform.position - new Vector3(10f, 0f, 0f)).magnitude < 0.1f);
            Assert.False(cursor.GetComponent<Animator>().GetBool("IsWalking"));
            Assert.True(arrived);
            Assert.True(SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue("map_arrived"));

            // Using a chapter's stop asks first and then hands over the chapter's hub.
            string used = null;
            // With presentConfirmDlg set, the node asks first. Return accepts, and the callback
            // receives the hub's scene name.
            skyworld.UseNode(scene => used = scene, presentConfirmDlg: true);
            Assert.True(UiDialogueBox.IsDialogueActive());
            Ui.Press(Key.Return);
            Assert.Equal("Chapter01_Hub_Skyworld", used);

            // Unlocking the region opens the second node. The node is updated before the path
            // because the path's state depends on both of its ends.
            SuperLuckyRecordManager.Instance.UnlockRegion(SuperLuckyRecordManager.Region.VeggieVillage);
            veggies.UpdateUnlockStatus();
            path.UpdateUnlockStatus();
            EngineLoop.RunFrames(2);
            Assert.True(path.IsUnlocked);
            // Resets the second region's unlock and destroys the objects made here, since later
            // tests in the collection use the same game.
            SuperLuckyRecordManager.Instance.ProfileStats.VeggieVillageUnlocked.SetValue(0);
            foreach (var made in new Component[] { skyworld, veggies, spline, path, cursor, target }) Object.Destroy(made.gameObject);
        }

        // A head costume of the shop's row, as its asset holds it.
        static PlayerCostume Head(string name, int order, int price, params GameProgressRequirement[] requirements)
        {
            // A head costume asset created in memory with its scroll order, price and
            // requirements.
            var costume = ScriptableObject.CreateInstance<PlayerCostumeHead>();
            costume.name = name;
            costume.CostumeScrollOrder = order;
            costume.Price = price;
            costume.Requirements = new List<GameProgressRequirement>(requirements);
            return costume;
        }

        [Fact]
        public void CostumeRowSortsTheCostumesShowsWhatIsOwnedForSaleOrUndiscoveredAndReportsTheSelection()
        {
            // A costume row built in code around one cell template with scroll and state
            // animators, a price text and five preview images.
            var row = Ui.Object("HeadRow", null, typeof(UnityEngine.UI.Extensions.ScrollPositionController), typeof(CostumeScrollView));
            var cell = Ui.Object("Cell", row.transform, typeof(RectTransform), typeof(CostumeScrollViewCell));
            var cellView = cell.GetComponent<CostumeScrollViewCell>();
            Ui.Set(cellView, "_scrollAnimator", cell.AddComponent<Animator>());
            Ui.Set(cellView, "_stateAnimator", Ui.Object("State", cell.transform, typeof(Animator)).GetComponent<Animator>());
            Ui.Set(cellView, "_price", Ui.Object("Price", cell.transform, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            foreach (var image in new[] { "_previewImage", "_previewImageBg", "_previewImageLocked", "_lockIcon", "_previewImageLockedBg" })
                Ui.Set(cellView, image, Ui.Object(image, cell.transform, typeof(RectTransform), typeof(UnityEngine.UI.RawImage)).GetComponent<UnityEngine.UI.RawImage>());
            foreach (Transform t in cell.transform) t.gameObject.SetActive(true);
            var view = row.GetComponent<CostumeScrollView>();
            Ui.Set(view, "_scrollPositionController", row.GetComponent<UnityEngine.UI.Extensions.ScrollPositionController>());
            // The template cell the view copies for each costume.
            Ui.Set(view, "cellBase", cell);
            var chosen = new List<string>();
            view.OnCostumeChanged = new CostumeScrollView.CostumeSelectionChangedEvent();
            // Records every selection the row reports, by costume name.
            view.OnCostumeChanged.AddListener(c => chosen.Add(c.name));
            row.SetActive(true);
            EngineLoop.RunFrames(1);

            // The default head from the manager's list; its cell shows it as owned.
            var owned = System.Array.Find(PlayerCostumeManager.Instance.AvailableHeadCostumes, c => c.name == "HeadDefault");
            var crown = Head("Crown", 2, 250);
            var halo = Head("Halo", 1, 500, new GameProgressRequirement
            {
                RequirementType = GameProgressRequirement.GameProgressRequirementType.UnlockedChapter,
                ChapterName = "chapter_f"
            });
            // Passed in as crown, owned, halo; the view reorders this same array.
            var costumes = new[] { crown, owned, halo };
            view.UpdateData(costumes);
            EngineLoop.RunFrames(1);
            // Halo, with scroll order 1, now comes before Crown, with order 2.
            Assert.Equal(new[] { owned, halo, crown }, costumes);
            // Returns which of the three state triggers is set on a cell's state animator.
            string State(int i) => System.Array.Find(new[] { "TriggerOwned", "TriggerLocked", "TriggerUndiscovered" },
                trigger => view.GetCellAtDataIndex(i).transform.Find("State").GetComponent<Animator>().GetBool(trigger));
            string Price(int i) => view.GetCellAtDataIndex(i).transform.Find("Price").GetComponent<TextMeshProUGUI>().text;
            Assert.Equal("TriggerOwned", State(0));
            Assert.Equal("TriggerUndiscovered", State(1)); // its chapter is not earned: no price either
            Assert.Equal(string.Empty, Price(1));
            Assert.Equal("TriggerLocked", State(2)); // for sale
            // Crown's price of 250 is shown with an x in front.
            Assert.Equal("x250", Price(2));

            // Starts at the owned costume, at index 0; moving by 2 lands on Crown.
            view.SelectedCostume = owned;
            view.MoveSelection(2);
            // Frames let the row's scroll finish before the selection is read.
            EngineLoop.RunFrames(25);
            Assert.Same(crown, view.SelectedCostume);
            view.MoveSelection(1); // the row ends there
            EngineLoop.RunFrames(25);
            Assert.Same(crown, view.SelectedCostume);
            // The event fires for every move, including the one that left the selection on Crown.
            Assert.Equal(new[] { "HeadDefault", "Crown", "Crown" }, chosen);
            Object.Destroy(row);
        }
    }
}
