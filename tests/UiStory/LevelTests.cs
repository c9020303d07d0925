/*
 * Drives NPC speakers, a cutscene and a coin-tally timeline inside a loaded level, and checks what
 * the player sees and which SharedTrigger messages go out. The constructor boots the game and
 * records the name of each sent message into _sent. Each test calls LoadLevel, which asks GameHook
 * to load the level scene. From Unity's sceneLoaded callback it builds the level's objects and the
 * test's own, then waits for the game to report all scenes loaded. Objects are created inactive,
 * filled through reflection, then activated. Dispose removes the message callback, runs any
 * _restore undo, destroys the built roots and returns to the title screen.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using I2.Loc;
using InControl;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.DialogueSystemV2;
using Playful.SuperLucky.Gameplay.Context;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Timeline;
using Playful.Unity.Events;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using Xunit;

namespace Tests.UiStory
{
    // Speakers of a level with its camera rig: a cutscene cutting between shot cameras on a speaker's lines, and popups.
    [Collection("Game UiStory")]
    public class LevelTests : IDisposable
    {
        /// <summary>
        /// The scene each test asks GameHook to load; BuildLevel fills it with the level's objects
        /// as soon as Unity reports this name loaded.
        /// </summary>
        const string LevelName = "SC_GatheringGolems_01";
        /// <summary>
        /// Root objects made by Add, plus the player and language source that BuildLevel appends;
        /// BuildLevel activates them together and Dispose destroys them, with children going along
        /// with their roots.
        /// </summary>
        readonly List<GameObject> _built = new List<GameObject>();
        /// <summary>
        /// Names of the SharedTrigger messages sent while a test runs, in send order; the cutscene
        /// test looks for cs_started and cs_ended here.
        /// </summary>
        readonly List<string> _sent = new List<string>();
        /// <summary>
        /// The exact delegate registered in the constructor, kept so that Dispose removes that same
        /// instance; a fresh lambda would not match, and the callback would stay registered into
        /// later tests.
        /// </summary>
        readonly Action<string, GameObject, float> _onSent;
        CutsceneSequence _cutscene;
        NpcSpeaker _speaker;
        Camera[] _shots;

        /// <summary>
        /// An optional undo for global state a test changes (the coin test puts the run's coin
        /// total back); Dispose runs it before tearing the objects down.
        /// </summary>
        Action _restore;

        public LevelTests()
        {
            // Boots the game if it is not already running, so GameHook, the managers and
            // SharedTrigger exist before the test body uses them.
            GameBoot.Ensure();
            SharedTrigger.RegisterOnMessageSentCb(_onSent = (name, context, signal) => _sent.Add(name));
        }

        public void Dispose()
        {
            SharedTrigger.RemoveOnMessageSentCb(_onSent);
            _restore?.Invoke();
            foreach (var go in _built) if (go != null) UnityEngine.Object.Destroy(go);
            // Unity's Destroy takes effect at the end of the frame, so one frame runs first; that
            // way the objects are gone, not pending, when the title screen loads.
            EngineLoop.RunFrames(1);
            // Going back to TitleScreen means the next test loads the level afresh instead of
            // inheriting this one's state.
            Load("TitleScreen");
        }

        /// <summary>
        /// Creates an inactive object through Scene.Object. Only parentless objects are tracked,
        /// since destroying a root takes its children with it. Children stay inactive until the
        /// caller activates them.
        /// </summary>
        GameObject Add(string name, Transform parent = null)
        {
            var go = Scene.Object(name, parent);
            if (parent == null) _built.Add(go);
            return go;
        }

        // What the level scene holds: its settings, the camera rig with the HUD camera, the player and the language source.
        void BuildLevel()
        {
            // The flag is set while the object is still inactive, so it holds its value before the
            // component's Awake runs, as a serialized scene value would.
            Add("LevelSettings").AddComponent<LevelSettings>().UseCinemachineCamera = true;
            // The costume screen's private _costumeUnlock animator is set by reflection before
            // activation; the animator's own object is created active and is not tracked in
            // _built.
            Scene.Set(Add("UIScreenCostume").AddComponent<UIScreenCostume>(), "_costumeUnlock", new GameObject("Unlock").AddComponent<Animator>());
            Add("GlobalLod").AddComponent<GlobalLod>();
            // The rig's objects are created through Add, so they join _built and are activated and
            // destroyed with everything else.
            var rig = CameraRig.Build(n => Add(n));
            new GameObject("Camera").AddComponent<Camera>().transform.SetParent(rig.AddHudCamera().transform, false);
            // Scene.Player makes its own LevelSettings object; that duplicate is destroyed so only
            // the one above, with UseCinemachineCamera on, remains.
            _built.Add(Scene.Player(out GameObject settings));
            UnityEngine.Object.Destroy(settings);

            var floor = Add("Floor");
            // A 100-unit cube centred 50 units down puts its top face at y = 0, the ground the
            // player stands on.
            floor.AddComponent<BoxCollider>().size = new Vector3(100f, 100f, 100f);
            floor.transform.position = new Vector3(0f, -50f, 0f);
            // The cs_ terms feed the cutscene and the pop_ terms feed the popups; the popup test
            // expects the <page> in pop_1 to split it into two pages, "Nice hat!" and "Really.".
            _built.Add(Scene.Languages(new[] { "English/en" }, new[] { "cs_1", "First line." }, new[] { "cs_2", "Second line." },
                new[] { "pop_1", "Nice hat!<page>Really." }, new[] { "pop_2", "Bye now." }).gameObject);
            LocalizationManager.CurrentLanguage = "English";
            // Activation is the last step, so every component sees its fields, the other objects
            // and the current language when Awake and OnEnable run.
            foreach (var go in _built) go.SetActive(true);
        }

        void LoadLevel(Action alsoInScene)
        {
            // alsoInScene runs right after BuildLevel inside the sceneLoaded callback, so the
            // test's own objects are in place before the load is reported complete.
            Load(LevelName, () =>
            {
                BuildLevel();
                alsoInScene();
            });
        }

        // The game loads the scene (the level's objects are there when it reports the load) and says when all is loaded.
        static void Load(string name, Action inScene = null)
        {
            // Declared before it is assigned so that the lambda can unsubscribe itself by
            // reference.
            Action<UnityEngine.SceneManagement.Scene, LoadSceneMode> build = null;
            build = (scene, mode) =>
            {
                // sceneLoaded fires for every scene that loads; only the requested name builds,
                // and the handler removes itself so it builds just once.
                if (scene.name != name) return;
                SceneManager.sceneLoaded -= build;
                inScene?.Invoke();
            };
            bool loaded = false;
            // An all-scenes-loaded report counts only when the active scene is the requested one;
            // the |= keeps loaded true once it has been set.
            GameConfiguration.OnAllScenesLoadedDelegate onLoaded = () => loaded |= SceneManager.GetActiveScene().name == name;
            SceneManager.sceneLoaded += build;
            GameConfiguration.OnAllScenesLoaded += onLoaded;
            GameHook.Instance.LoadScene(name);
            // Waits until the load is reported, the game is no longer loading and no fade still
            // partly covers the screen; the second argument bounds the wait.
            GameBoot.RunUntil(() => loaded && !Game.IsLoadingLevel && !GlobalFadeController.IsPartiallyFadedOut, 2000);
            // Unsubscribed after the wait so that later loads, such as the one in Dispose, no
            // longer write to this call's flag.
            GameConfiguration.OnAllScenesLoaded -= onLoaded;
            EngineLoop.RunFrames(10);
        }

        // The cutscene: two shot cameras, a cut to the next on each line of its legacy-cutscene speaker.
        void BuildCutscene()
        {
            // The speaker plays each valid line of its stack in order, cs_1 then cs_2, as a legacy
            // cutscene; Type and the other fields are set before activation.
            _speaker = Add("Npc").AddComponent<NpcSpeaker>();
            _speaker.Type = NpcSpeaker.DialogueType.LegacyCutscene;
            _speaker.DialoguePlayMode = NpcSpeaker.PlayMode.AllValid;
            _speaker.DialogueStack = new DialogueStackV2(new[] { "cs_1", "cs_2" });

            var root = Add("Cutscene");
            _shots = new Camera[2];
            var cuts = new List<CutsceneSequence.CameraCut>();
            for (int i = 0; i < 2; i++)
            {
                // Shots are children of the cutscene root, so Add neither tracks nor activates
                // them; each is activated explicitly below.
                var shot = Add("Shot" + i, root.transform);
                _shots[i] = shot.AddComponent<Camera>();
                // Gives each shot its own field of view, 40 for shot 0 and 30 for shot 1, so the
                // test can tell which shot a virtual camera copied by reading its lens.
                _shots[i].fieldOfView = 40f - 10f * i;
                shot.SetActive(true);
                // Cut i is tied to dialogue line i: cut 0 goes with cs_1 and cut 1 with cs_2, and
                // each copies its camera over 1 second.
                cuts.Add(new CutsceneSequence.CameraCut { CinematicCameraToCopy = _shots[i], CameraCutDuration = 1f, DialogueIndex = i });
            }
            _cutscene = root.AddComponent<CutsceneSequence>();
            _cutscene.NpcSpeaker = _speaker;
            // Private serialized fields are set by reflection while the root is inactive; the
            // three trigger names tie the cutscene to cs_start, which the test sends, and to
            // cs_started and cs_ended, which it watches for in _sent.
            Scene.Set(_cutscene, "_cinematicCamerasToCopy", cuts);
            Scene.Set(_cutscene, "_minTimeStartedBeforePlaying", 0f);
            Scene.Set(_cutscene, "_startSequenceListener", "cs_start");
            Scene.Set(_cutscene, "_sequenceStartedSender", "cs_started");
            Scene.Set(_cutscene, "_sequenceEndedSender", "cs_ended");
            _speaker.gameObject.SetActive(true);
            root.SetActive(true);
        }

        [Fact]
        public void ACutsceneCutsToItsShotsAsTheSpeakersLinesEndAndGivesThePlayerBackAtTheEnd()
        {
            LoadLevel(BuildCutscene);
            // After the load the test expects a CinemachineVirtualCamera on each shot; it compares
            // these with CinemachineBrain.SoloCamera to know which shot is live.
            CinemachineVirtualCamera[] virtualShots = { _shots[0].GetComponent<CinemachineVirtualCamera>(), _shots[1].GetComponent<CinemachineVirtualCamera>() };
            // The shot's own Camera component is expected to be disabled once the cutscene has
            // taken it over.
            Assert.False(_shots[0].enabled);

            // Given a range, it does not start while the player is out of it.
            var spot = Add("CutsceneSpot");
            // The spot is 100 units ahead of the player while the range is 5, so the player is out
            // of range and cs_start must be ignored.
            spot.transform.position = PlayerController.Instance.transform.position + new Vector3(0f, 0f, 100f);
            Scene.Set(_cutscene, "_teleportPlayerTransform", spot.transform);
            Scene.Set(_cutscene, "_triggerRange", 5f);
            SharedTrigger.Send("cs_start", null);
            EngineLoop.RunFrames(2);
            Assert.False(CutsceneSequence.HasActiveCutscene);
            Assert.DoesNotContain("cs_started", _sent);
            // Clearing the spot and setting a negative range takes the range check off for the
            // rest of the test.
            Scene.Set(_cutscene, "_teleportPlayerTransform", null);
            Scene.Set(_cutscene, "_triggerRange", -1f);

            SharedTrigger.Send("cs_start", null);
            // Sending cs_start marks the cutscene active within the same call, before any frame
            // runs.
            Assert.True(CutsceneSequence.HasActiveCutscene);
            GameBoot.RunUntil(() => DialogueManager.Instance.DialogueShown, 200);
            EngineLoop.RunFrames(2);
            Assert.Contains("cs_started", _sent);
            Assert.Equal("First line.", DialogueManager.Instance.DialogueText.text);
            Assert.Same(virtualShots[0], CinemachineBrain.SoloCamera);
            // 40 is shot 0's field of view (40 - 10 × 0), now copied into the virtual camera's
            // lens.
            Assert.Equal(40f, virtualShots[0].m_Lens.FieldOfView);

            // The end of the first line cuts (behind a fade) to the second shot.
            EngineLoop.RunFrames(30);
            Scene.Press();
            // The cut happens behind a fade, so the test waits for the fade to clear before
            // checking which camera is solo.
            GameBoot.RunUntil(() => !GlobalFadeController.IsPartiallyFadedOut, 200);
            Assert.Same(virtualShots[1], CinemachineBrain.SoloCamera);
            // 30 is shot 1's field of view (40 - 10 × 1).
            Assert.Equal(30f, virtualShots[1].m_Lens.FieldOfView);
            Assert.Equal("Second line.", DialogueManager.Instance.DialogueText.text);

            // The last line ends the cutscene: the gameplay camera and the player come back.
            EngineLoop.RunFrames(30);
            Scene.Press();
            GameBoot.RunUntil(() => _sent.Contains("cs_ended"), 200);
            GameBoot.RunUntil(() => !GlobalFadeController.IsPartiallyFadedOut, 200);
            Assert.False(CutsceneSequence.HasActiveCutscene);
            // With no solo camera left, the gameplay camera takes over again, and CameraManager
            // reports it enabled.
            Assert.Null(CinemachineBrain.SoloCamera);
            Assert.True(CameraManager.Instance.CameraEnabled);
            Assert.False(DialogueManager.Instance.DialogueShown);

            // It plays once.
            SharedTrigger.Send("cs_start", null);
            // Even 30 frames after a second cs_start, the cutscene stays inactive.
            EngineLoop.RunFrames(30);
            Assert.False(CutsceneSequence.HasActiveCutscene);
        }
    
        [Fact]
        public void APopupSpeakerTalksInThePopupWhileThePlayerIsNearTurningItsPagesByItself()
        {
            NpcSpeaker speaker = null;
            Animator popupAnimator = null;
            TMP_Text popupText = null;
            LoadLevel(() =>
            {
                // The popup manager and the speaker are built inside the load callback, with their
                // private fields set while inactive.
                var popup = Add("SpeakerPopup");
                popup.AddComponent<RectTransform>();
                var visuals = Add("Visuals", popup.transform);
                visuals.AddComponent<RectTransform>();
                popupText = visuals.AddComponent<TextMeshProUGUI>();
                visuals.SetActive(true);
                var manager = popup.AddComponent<NpcSpeakerPopupManager>();
                Scene.Set(manager, "_textMesh", popupText);
                Scene.Set(manager, "_animator", popupAnimator = popup.AddComponent<Animator>());
                Scene.Set(manager, "_visualsRectTransform", visuals.GetComponent<RectTransform>());
                popup.SetActive(true);
                var npc = Add("Passerby");
                // The speaker starts 20 units from the player, out of popup range.
                npc.transform.position = new Vector3(20f, 0f, 0f);
                speaker = npc.AddComponent<NpcSpeaker>();
                speaker.Type = NpcSpeaker.DialogueType.Popup;
                speaker.DialoguePlayMode = NpcSpeaker.PlayMode.AllValid;
                speaker.DialogueStack = new DialogueStackV2(new[] { "pop_1", "pop_2" });
                npc.SetActive(true);
            });
            Assert.False(popupAnimator.GetBool("OpenPopup"));

            // Walking up to it opens the popup with the whole first page; the dialogue box stays closed.
            speaker.transform.position = new Vector3(3f, 0f, 0f);
            EngineLoop.RunFrames(20);
            Assert.True(popupAnimator.GetBool("OpenPopup"));
            Assert.Equal("Nice hat!", popupText.text);
            // 9 is the length of "Nice hat!", so the whole first page is visible at once rather
            // than typed out.
            Assert.Equal(9, popupText.maxVisibleCharacters);
            Assert.False(DialogueManager.Instance.DialogueShown);

            // A second after each page is shown, the next one comes.
            EngineLoop.RunFrames(55);
            Assert.Equal("Really.", popupText.text);
            EngineLoop.RunFrames(55);
            Assert.Equal("Bye now.", popupText.text);

            // Out of range, the popup closes.
            speaker.transform.position = new Vector3(20f, 0f, 0f);
            // Back at 20 units, the popup's animator gets ClosePopup and the manager no longer
            // counts this speaker as active.
            EngineLoop.RunFrames(20);
            Assert.True(popupAnimator.GetBool("ClosePopup"));
            Assert.False(NpcSpeakerPopupManager.IsActiveSpeaker(speaker));
        }
    
        [Fact]
        public void AnInteractSpeakerShowsTheRegistrysContextButtonNearThePlayerAndTalksOnTheInteractPress()
        {
            // A virtual pad attached for this test only; it is detached in finally, so a failed
            // assertion cannot leave it attached for later tests.
            var pad = new InputDevice("Pad");
            InputManager.AttachDevice(pad);
            NpcSpeaker speaker = null;
            try
            {
                LoadLevel(() =>
                {
                    var npc = Add("Villager");
                    npc.transform.position = new Vector3(12f, 0f, 0f);
                    speaker = npc.AddComponent<NpcSpeaker>();
                    // No Type is set, so the speaker keeps its default kind, which this test
                    // expects to go through a ContextInteractor.
                    speaker.DialogueStack = new DialogueStackV2(new[] { "pop_2" });
                    npc.SetActive(true);
                });
                // Waits for the player's input lock to lift so that the presses below can reach
                // the game.
                GameBoot.RunUntil(() => !PlayerController.Instance.HasInputLock, 300);
                var context = speaker.GetComponent<ContextInteractor>();
                // At 12 units the interactor is not valid and no ContextButton exists yet.
                Assert.False(context.IsValid);
                Assert.Null(speaker.GetComponentInChildren<ContextButton>());

                speaker.transform.position = new Vector3(2f, 0f, 0f);
                // Once the player is 2 units away, the interactor turns valid and a ContextButton
                // appears under the speaker.
                GameBoot.RunUntil(() => context.IsValid, 120);
                Assert.NotNull(speaker.GetComponentInChildren<ContextButton>());
                var prompt = speaker.GetComponentInChildren<ContextButtonSwitcher>();
                // A right-stick click counts as pad use and switches the prompt to its gamepad
                // version; a keyboard key then switches it back.
                pad.RightStickButton.SetValue(1f);
                EngineLoop.RunFrames(2);
                pad.RightStickButton.SetValue(0f);
                Assert.True(prompt.GamepadContext.activeSelf && !prompt.KeyboardContext.activeSelf, "the pad's prompt while the pad is used");
                Keyboard.Press(Key.LeftArrow);
                EngineLoop.RunFrames(2);
                Keyboard.Release(Key.LeftArrow);
                Assert.True(prompt.KeyboardContext.activeSelf && !prompt.GamepadContext.activeSelf, "the keyboard's prompt once it is used");
                // Action4 is the interact press here: it opens the dialogue and disables the
                // ContextInteractor while the dialogue runs.
                pad.Action4.SetValue(1f);
                EngineLoop.RunFrames(2);
                pad.Action4.SetValue(0f);
                Assert.True(DialogueManager.Instance.DialogueShown);
                Assert.Equal("Bye now.", DialogueManager.Instance.DialogueText.text);
                Assert.False(context.enabled);

                EngineLoop.RunFrames(30);
                // Return closes the one-line dialogue.
                Scene.Press();
                Assert.False(DialogueManager.Instance.DialogueShown);
            }
            finally
            {
                InputManager.DetachDevice(pad);
            }
        }
    
        [Fact]
        public void AMandatorySpeakerStartsTalkingByItselfWhenThePlayerComesNearButOnlyOnce()
        {
            NpcSpeaker speaker = null;
            LoadLevel(() =>
            {
                var npc = Add("Guard");
                npc.transform.position = new Vector3(12f, 0f, 0f);
                speaker = npc.AddComponent<NpcSpeaker>();
                speaker.Type = NpcSpeaker.DialogueType.LegacyMandatory;
                speaker.DialogueStack = new DialogueStackV2(new[] { "pop_2" });
                npc.SetActive(true);
            });
            GameBoot.RunUntil(() => !PlayerController.Instance.HasInputLock, 300);
            Assert.False(DialogueManager.Instance.DialogueShown);

            // Coming within 2 units starts the dialogue by itself within two frames, with no
            // press.
            speaker.transform.position = new Vector3(2f, 0f, 0f);
            EngineLoop.RunFrames(2);
            Assert.True(DialogueManager.Instance.DialogueShown);
            Assert.Equal("Bye now.", DialogueManager.Instance.DialogueText.text);
            EngineLoop.RunFrames(30);
            Scene.Press();
            Assert.False(DialogueManager.Instance.DialogueShown);
            // Another 100 frames pass with the player still near, and the dialogue does not start
            // again.
            EngineLoop.RunFrames(100);
            Assert.False(DialogueManager.Instance.DialogueShown);
        }

        [Fact]
        public void ATallyTimelineCountsTheCoinsOfTheLevelUpOverItsTimedClip()
        {
            LoadLevel(() => { });
            // The player has picked up coins in this run.
            var coins = SuperLuckyRecordManager.Instance.LevelStats.TotalCoins;
            float before = coins.GetValue();
            _restore = () => coins.SetValue(before);
            // Adds the difference so that the total becomes 120 whatever it was before: with 30
            // coins, 90 are added.
            TrinketRewardManager.CollectPendingCoins(120 - (int)before);
            var label = Add("CoinCount");
            var text = label.AddComponent<TextMeshPro>();
            label.SetActive(true);
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var track = timeline.CreateTrack<PlayableTrack>("coins");
            // Three clips in a row on one track, 0.5 s PreCount, 1 s TimedCount and 0.5 s
            // PostCount, each naming the counter state it shows.
            foreach (var (state, length) in new[] { ("PreCount", 0.5), ("TimedCount", 1.0), ("PostCount", 0.5) })
            {
                TimelineClip clip = track.CreateClip<CoinCounterStateClip>();
                clip.duration = length;
                Scene.Set(clip.asset, "_showState", state);
                // Each clip finds the label through the exposed name coinText, which
                // SetReferenceValue below binds to the TextMeshPro.
                Scene.Set(clip.asset, "_coinText", new ExposedReference<TMP_Text> { exposedName = "coinText" });
            }
            var directorObject = Add("Tally");
            var director = directorObject.AddComponent<PlayableDirector>();
            // playOnAwake is off so that the binding is in place before Play starts the timeline.
            director.playOnAwake = false;
            director.playableAsset = timeline;
            director.SetReferenceValue("coinText", text);
            directorObject.SetActive(true);
            director.Play();

            // The checks read a frame as a fiftieth of a second. 12 frames (0.24 s) fall inside
            // PreCount, so the count is 0. 50 frames (1 s) are halfway through TimedCount, so
            // about 60 of 120. 90 frames (1.8 s) are past TimedCount, so the full 120.
            EngineLoop.RunFrames(12);
            Assert.Equal("0/300", text.text);
            EngineLoop.RunFrames(38);
            Assert.InRange(int.Parse(text.text.Split('/')[0]), 55, 65);
            EngineLoop.RunFrames(40);
            Assert.Equal("120/300", text.text);
        }
    }
}
