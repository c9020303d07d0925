/*
 * Drives the game's dialogue box through speakers and a timeline sequence, pressing Return frame
 * by frame and checking the box's text, visible letters, name, portrait, animator flags, input
 * locks and the triggers sent. The constructor gives each test a player, level settings and a
 * language source whose third column holds each line's emotion, and it records the name of every
 * shared trigger sent into _sent. Each test may store one undo step in _restore for a shared
 * registry or culture it changed. Dispose runs that step and destroys whatever the static builders
 * listed in Made. Timings are frame counts, and at 0.02 s a frame most of them are checked as
 * small ranges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using I2.Loc;
using InControl;
using Playful.SuperLucky.DialogueSystem;
using Playful.SuperLucky.DialogueSystemV2;
using Playful.SuperLucky.Gameplay.Npc;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Events;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Timeline;
using Playful.SuperLucky.Timeline.DialogueSystemV2;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace Tests.UiStory
{
    // Speakers of a level talking through the game's dialogue box (the setup prefab's DialogueManager).
    [Collection("Game UiStory")]
    public class DialogueTests : IDisposable
    {
        /// <summary>
        /// Static because the static builders Speaker and Step add to it; Dispose destroys and
        /// clears it, so each test starts with it empty.
        /// </summary>
        static readonly List<GameObject> Made = new List<GameObject>();
        readonly GameObject _player, _levelSettings;
        readonly LanguageSource _languages;
        readonly List<string> _sent = new List<string>();
        /// <summary>
        /// Kept so that Dispose can remove the same delegate instance that was registered.
        /// </summary>
        readonly Action<string, GameObject, float> _onSent;
        /// <summary>
        /// Holds one undo step; a test that changes shared state sets it once, and Dispose runs it
        /// only if it was set.
        /// </summary>
        Action _restore;

        public DialogueTests()
        {
            GameBoot.Ensure();
            _player = Scene.Player(out _levelSettings);
            // Each row is a term, then its English, French and emotion columns, matching the three
            // language entries; npc_waves has an empty French text because only the English one is
            // read.
            _languages = Scene.Languages(new[] { "English/en", "French/fr", "Emotion/emo" },
                new[] { "npc_greet", "Hello there!<page>Nice day.", "Bonjour !<page>Belle journée.", "Happy" },
                new[] { "npc_bye", "Bye.", "Salut.", "Sad" },
                new[] { "npc_secret", "A secret.", "Un secret.", "" },
                new[] { "npc_slow", "<speed=0.5>Slow down.</speed>", "<speed=0.5>Lentement.</speed>", "" },
                new[] { "intro_sub", "Long ago...", "Il y a longtemps...", "" },
                new[] { "name_fox", "Fox", "Renard", "" },
                new[] { "npc_wave", "<animation=wave>Hi</animation> you", "<animation=wave>Oh</animation> toi", "" },
                new[] { "npc_waves", "<speed=2><animation=wave>Oh</animation> so <animation=wave>hi</animation></speed> <animation=wave>you</animation>", "", "" });
            // Reset here as well as in Dispose, because a test switches to French.
            LocalizationManager.CurrentLanguage = "English";
            // Every trigger name sent while the test runs is appended in order, so tests can
            // compare the whole sequence.
            SharedTrigger.RegisterOnMessageSentCb(_onSent = (name, context, signal) => _sent.Add(name));
            EngineLoop.RunFrames(2);
        }

        public void Dispose()
        {
            // Unhooked before anything is destroyed, so only this test's triggers ever reach this
            // list.
            SharedTrigger.RemoveOnMessageSentCb(_onSent);
            // Null-conditional because only some tests set an undo step.
            _restore?.Invoke();
            foreach (GameObject go in Made) UnityEngine.Object.Destroy(go);
            Made.Clear();
            UnityEngine.Object.Destroy(_player);
            UnityEngine.Object.Destroy(_levelSettings);
            UnityEngine.Object.Destroy(_languages.gameObject);
            LocalizationManager.CurrentLanguage = "English";
            // Destroy takes effect at the end of a frame, so frames are run here before the next
            // test of the collection starts.
            EngineLoop.RunFrames(60);
        }

        // A speaker as a level holds it, far from the player; its animator knows the talking triggers.
        static NpcSpeaker Speaker(NpcSpeaker.PlayMode mode, params ConditionalDialogueLine[] lines)
        {
            // Built inactive, so every field below is set before the speaker's Awake and OnEnable
            // run, the way a loaded scene would do it.
            var npc = Scene.Object("Npc");
            Made.Add(npc);
            // Twenty units along X from the player, which stands at the origin.
            npc.transform.position = new Vector3(20f, 0f, 0f);
            var animator = Scene.Object("Model", npc.transform).AddComponent<Animator>();
            animator.gameObject.SetActive(true);
            animator.ResetTrigger("Talking Happy");
            animator.ResetTrigger("Talking Neutral");
            var speaker = npc.AddComponent<NpcSpeaker>();
            speaker.DialoguePlayMode = mode;
            // Lines keep their order; the play mode decides whether the first valid one or all
            // valid ones are said.
            speaker.DialogueStack = new DialogueStackV2 { Lines = lines };
            // The tests expect this trigger once for every talk, when it ends or when nothing in
            // the stack is valid.
            Scene.Set(speaker, "_sendOnAllComplete", "npc_done");
            npc.SetActive(true);
            return speaker;
        }

        static ConditionalDialogueLine Line(string term, bool locked = false)
        {
            var line = new ConditionalDialogueLine { Line = term };
            // A line that needs a blackboard string no test sets can never be valid, so the
            // speaker skips it.
            if (locked)
                line.Requirements.Add(new GameProgressRequirement { RequirementType = GameProgressRequirement.GameProgressRequirementType.Blackboard, RequiredBlackboardString = "story_test_never_set" });
            return line;
        }

        /// <summary>
        /// Read by reflection; a speaker holds a lock on the player's input for as long as its talk
        /// is shown.
        /// </summary>
        static ExistenceLock InputLocks => (ExistenceLock)Scene.Get(PlayerController.Instance, "_inputLockManager");

        [Fact]
        public void ASpeakerRollsOutItsValidLinesPageByPageAndEndsTheTalkOnTheLastPress()
        {
            // The locked first line is skipped, so the talk opens on npc_greet, which is Happy,
            // and then says npc_bye.
            NpcSpeaker speaker = Speaker(NpcSpeaker.PlayMode.AllValid, Line("npc_secret", locked: true), Line("npc_greet"), Line("npc_bye"));
            Animator animator = speaker.GetComponentInChildren<Animator>();
            DialogueManager dialogue = DialogueManager.Instance;
            TMP_Text text = dialogue.DialogueText;
            var portrait = (UnityEngine.UI.Image)Scene.Get(dialogue, "_leftPortrait");
            Sprite happy = Resources.Load<Sprite>("Portraits/FoxHappy"), neutral = Resources.Load<Sprite>("Portraits/FoxNeutral");
            // The speaker is the registry's actor: its name and a portrait per emotion.
            var actors = (List<DialogueActorRegistry.DialogueActor>)Scene.Get(dialogue.ActorRegistry, "_actors");
            actors.Add(new DialogueActorRegistry.DialogueActor
            {
                NameTerm = "name_fox",
                Portraits = new List<DialogueActorRegistry.EmotionPortrait>
                {
                    new DialogueActorRegistry.EmotionPortrait { Emotion = VoiceProfile.Emotion.Neutral, Portrait = neutral },
                    new DialogueActorRegistry.EmotionPortrait { Emotion = VoiceProfile.Emotion.Happy, Portrait = happy },
                },
            });
            // Points the speaker at the actor appended just above, which is the last entry of the
            // list.
            speaker.ActorIdentifier = actors.Count - 1;

            // Removes that same last entry afterwards, so the shared registry is back to its
            // earlier size.
            _restore = () => actors.RemoveAt(actors.Count - 1);

            var box = (GameObject)Scene.Get(dialogue, "_dialogueBox");
            Assert.False(box.activeSelf);
            speaker.DoDialogueStack();
            Assert.True(dialogue.DialogueShown);
            Assert.True(box.activeSelf);
            Assert.Equal("Hello there!", text.text);
            // The page starts with no letters visible and types in over the following frames.
            Assert.Equal(0, text.maxVisibleCharacters);
            Assert.True(animator.GetBool("Talking Happy"));
            Assert.Equal("Fox", ((TMP_Text)Scene.Get(dialogue, "_nameText")).text);
            Assert.Same(happy, portrait.sprite);
            Assert.True(InputLocks.HasLock(speaker));

            // Thirty letters a second; a press in the first quarter second does nothing.
            EngineLoop.RunFrames(10);
            // Ten frames is 0.2 s, and 0.2 s at thirty letters a second gives 6 letters; the range
            // allows one frame either way.
            Assert.InRange(text.maxVisibleCharacters, 5, 7);
            Scene.Press();
            Assert.Equal("Hello there!", text.text);
            // Passes whether the field holds no GameObject at all or holds one that is inactive.
            Assert.False(Scene.Get(dialogue, "_continueButton") is GameObject b && b.activeSelf);

            // Past it, the first press shows the whole page, the next one turns it.
            EngineLoop.RunFrames(4);
            // Four more frames plus the two from the press make 0.32 s, so the quarter second has
            // passed and the button shows.
            Assert.True(((GameObject)Scene.Get(dialogue, "_continueButton")).activeSelf);
            Scene.Press();
            // All twelve characters of "Hello there!" are shown without the page changing.
            Assert.Equal(12, text.maxVisibleCharacters);
            Scene.Press();
            // The <page> tag splits the line, so the second page is the text after it.
            Assert.Equal("Nice day.", text.text);
            EngineLoop.RunFrames(30);
            // Thirty frames is 0.6 s, or 18 letters, which is more than the nine in "Nice day.",
            // so the page is already full.
            Assert.Equal(9, text.maxVisibleCharacters);
            Scene.Press();

            // The next valid line follows with its own emotion (no "Talking Sad": the neutral one).
            Assert.Equal("Bye.", text.text);
            // npc_bye's emotion is Sad, yet the neutral trigger and the neutral portrait are what
            // the box uses for it.
            Assert.True(animator.GetBool("Talking Neutral"));
            Assert.Same(neutral, portrait.sprite);
            EngineLoop.RunFrames(30);
            // The trigger waits for the talk to end, not for the last line to appear.
            Assert.DoesNotContain("npc_done", _sent);
            Scene.Press();
            Assert.False(dialogue.DialogueShown);
            Assert.False(box.activeSelf);
            Assert.False(InputLocks.HasLock(speaker));
            Assert.Contains("npc_done", _sent);
        }
    
        [Fact]
        public void OnlyTheTopValidLineIsSaidALockedStackOnlyReportsTheEndAndASpeedTagSlowsTheText()
        {
            DialogueManager dialogue = DialogueManager.Instance;
            TMP_Text text = dialogue.DialogueText;
            // The second line has an empty term, so no line in the stack is valid.
            NpcSpeaker locked = Speaker(NpcSpeaker.PlayMode.AllValid, Line("npc_secret", locked: true), Line(""));
            locked.DoDialogueStack();
            Assert.False(dialogue.DialogueShown);
            Assert.False(InputLocks.HasLock(locked));
            // Nothing is shown and no lock is taken, but the end trigger is still sent, exactly
            // once.
            Assert.Equal(new[] { "npc_done" }, _sent);

            // The line is translated when it is said: in the current language. The speed reads
            // the same on a device that writes decimals with a comma.
            LocalizationManager.CurrentLanguage = "French";
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma; the speed tag's 0.5 must still be read
            // as one half.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            _restore = () => CultureInfo.CurrentCulture = culture;
            // TopValid says only the first valid line, so npc_bye is never shown.
            NpcSpeaker speaker = Speaker(NpcSpeaker.PlayMode.TopValid, Line("npc_slow"), Line("npc_bye"));
            speaker.DoDialogueStack();
            // The French text appears with its speed tag removed.
            Assert.Equal("Lentement.", text.text);
            EngineLoop.RunFrames(20);
            // Twenty frames is 0.4 s, and 0.4 s at half of thirty letters a second gives 6
            // letters.
            Assert.InRange(text.maxVisibleCharacters, 5, 7);
            Scene.Press();
            // "Lentement." has ten characters, and the press reveals all of them.
            Assert.Equal(10, text.maxVisibleCharacters);
            Scene.Press();
            Assert.False(dialogue.DialogueShown);
            // The text is left in the closed box as it was; it is not cleared.
            Assert.Equal("Lentement.", text.text);
            Assert.Equal(new[] { "npc_done", "npc_done" }, _sent);
        }
    
        [Fact]
        public void ATextAnimationOfTheSpeakerRegistryMovesOnlyTheLettersOfItsTag()
        {
            var wave = ScriptableObject.CreateInstance<TextAnimation>();
            // A flat curve holds a Y shift of 0.5 for 1000 s, so every tagged letter is raised by
            // the same amount for the whole test.
            wave.AnimationComponents = new[] { new TextAnimation.TextAnimationComponent { Axis = TextAnimation.AnimationAxis.Y, DisplacementOverTime = AnimationCurve.Linear(0f, 0.5f, 1000f, 0.5f) } };
            var registry = (List<NpcSpeakerRegistry.AnimationTagAssociation>)Scene.Get(DialogueManager.Instance.SpeakerRegistry, "_textAnimationAssociations");
            registry.Add(new NpcSpeakerRegistry.AnimationTagAssociation { Name = "wave", Animation = wave });
            // Removes the association again afterwards so the shared registry is back to its
            // earlier state.
            _restore = () => registry.RemoveAt(registry.Count - 1);
            TMP_Text text = DialogueManager.Instance.DialogueText;

            Speaker(NpcSpeaker.PlayMode.TopValid, Line("npc_wave")).DoDialogueStack();
            EngineLoop.RunFrames(30);
            Assert.Equal("Hi you", text.text);
            Vector3[] vertices = text.mesh.vertices;
            // Reads the second vertex of a letter's quad, which is its top-left corner in TextMesh
            // Pro's vertex order.
            float Top(int character) => vertices[text.textInfo.characterInfo[character].vertexIndex + 1].y;
            Assert.Equal(0.5f, Top(0), 3);
            Assert.Equal(0.5f, Top(1), 3);
            // Index 3 of "Hi you" is the y, which is outside the tag and stays at 0.
            Assert.Equal(0f, Top(3), 3);
            Scene.Press();
            Assert.False(DialogueManager.Instance.DialogueShown);

            // Tags nested at once, nested after some words, and following another tag.
            Speaker(NpcSpeaker.PlayMode.TopValid, Line("npc_waves")).DoDialogueStack();
            EngineLoop.RunFrames(30);
            Assert.Equal("Oh so hi you", text.text);
            vertices = text.mesh.vertices;
            // In "Oh so hi you", indices 0–1 are "Oh", 6–7 are "hi" and 9–11 are "you"; all sit
            // inside wave tags, while 3–4 ("so") do not.
            foreach (int character in new[] { 0, 1, 6, 7, 9, 11 })
                Assert.Equal(0.5f, Top(character), 3);
            Assert.Equal(0f, Top(3), 3);
            Assert.Equal(0f, Top(4), 3);
            Scene.Press();
            Assert.False(DialogueManager.Instance.DialogueShown);
        }

        // A cutscene step: a helper started by hand, with its director (and timeline) below it.
        static TimelineHelper Step(string name, TimelineAsset timeline, string endTrigger, out PlayableDirector director)
        {
            var root = Scene.Object(name);
            Made.Add(root);
            var helper = root.AddComponent<TimelineHelper>();
            // In manual mode the helper waits for the sequence to start it instead of playing when
            // the scene becomes active.
            Scene.Set(helper, "_startOnSceneActivationMode", "Manual");
            Scene.Set(helper, "_disableHUDOnStart", false);
            Scene.Set(helper, "_animEventsToPlayOnEnd", new List<TimelineHelper.TimelineAnimEvents>());
            // The trigger the helper sends when its timeline has ended; the sequence test expects
            // it between its start and completion triggers.
            Scene.Set(helper, "_triggerOnEndAfterFade", endTrigger);
            var directorObject = Scene.Object("Director", root.transform);
            director = directorObject.AddComponent<PlayableDirector>();
            // With this off, the director does not play by itself; only the helper starts it.
            director.playOnAwake = false;
            director.playableAsset = timeline;
            directorObject.SetActive(true);
            root.SetActive(true);
            return helper;
        }

        [Fact]
        public void ATimelineSequenceHoldsItsTimelineOnADialogueClipUntilTheLinesAreReadAndSkipsLockedSteps()
        {
            var speakerObject = Scene.Object("Narrator");
            Made.Add(speakerObject);
            var speaker = speakerObject.AddComponent<NpcSpeaker>();
            // A timeline speaker with an empty stack, whose lines come from the dialogue clip
            // bound to it.
            speaker.Type = NpcSpeaker.DialogueType.Timeline;
            speaker.DialogueStack = new DialogueStackV2();
            speakerObject.SetActive(true);
            var subtitleObject = Scene.Object("Subtitle");
            Made.Add(subtitleObject);
            var subtitle = subtitleObject.AddComponent<TextMeshProUGUI>();
            var localize = subtitleObject.AddComponent<Localize>();
            subtitleObject.SetActive(true);

            var intro = ScriptableObject.CreateInstance<TimelineAsset>();
            var talk = intro.CreateTrack<DialogueTrackV2>("talk");
            TimelineClip talkClip = talk.CreateClip<DialogueClipV2>();
            // The talk clip runs from 0 to 0.5 s, and the subtitle clip from 0.5 s to 1.5 s, which
            // makes the timeline 1.5 s long.
            talkClip.duration = 0.5;
            ((DialogueClipV2)talkClip.asset).Lines = new List<string> { "npc_greet" };
            var subtitles = intro.CreateTrack<SetLocalizedTextTrack>("subtitles");
            TimelineClip subtitleClip = subtitles.CreateClip<SetLocalizedTextClip>();
            subtitleClip.start = 0.5;
            subtitleClip.duration = 1.0;
            Scene.Set(subtitleClip.asset, "_term", "intro_sub");
            TimelineHelper first = Step("Intro", intro, "intro_end", out PlayableDirector director);
            director.SetGenericBinding(talk, speaker);
            director.SetGenericBinding(subtitles, localize);
            // An empty timeline for a second step that is never reached.
            TimelineHelper second = Step("Secret", ScriptableObject.CreateInstance<TimelineAsset>(), "secret_end", out _);

            var sequenceObject = Scene.Object("Sequence");
            Made.Add(sequenceObject);
            var sequence = sequenceObject.AddComponent<TimelineSequence>();
            Scene.Set(sequence, "_startSequenceTrigger", "story_start");
            Scene.Set(sequence, "_sequenceCompleteTrigger", "story_done");
            Scene.Set(sequence, "_steps", new List<TimelineSequence.Step>
            {
                new TimelineSequence.Step { TimelineHelper = first, Requirements = new List<GameProgressRequirement>() },
                new TimelineSequence.Step { TimelineHelper = second, Requirements = new List<GameProgressRequirement> { Line("x", locked: true).Requirements[0] } },
            });
            sequenceObject.SetActive(true);
            // Lets the sequence start listening before its start trigger is sent.
            EngineLoop.RunFrames(2);

            SharedTrigger.Send("story_start", null);
            EngineLoop.RunFrames(5);
            Assert.True(CutsceneSequence.HasActiveCutscene);
            Assert.Equal("Hello there!", DialogueManager.Instance.DialogueText.text);

            // The talk clip ends at half a second; the timeline waits there for the reader.
            EngineLoop.RunFrames(60);
            // Sixty-five frames is 1.3 s, yet the director stays at the end of the talk clip while
            // the lines are still being read.
            Assert.InRange(director.time, 0.5, 0.55);
            // The subtitle clip starts at 0.5 s, so its localized text is already set while the
            // timeline waits.
            Assert.Equal("Long ago...", subtitle.text);
            Scene.Press();
            EngineLoop.RunFrames(30);
            Assert.Equal("Nice day.", DialogueManager.Instance.DialogueText.text);
            Assert.InRange(director.time, 0.5, 0.55);
            Scene.Press();
            Assert.False(DialogueManager.Instance.DialogueShown);

            EngineLoop.RunFrames(60);
            // Once the last page closes, the timeline plays on to its 1.5 s end.
            Assert.Equal(1.5, director.time, 3);
            Assert.False(first.gameObject.activeSelf);
            // secret_end never appears because the locked step did not run.
            Assert.Equal(new[] { "story_start", "intro_end", "story_done" }, _sent);
            Assert.False(CutsceneSequence.HasActiveCutscene);
        }
    }
}
