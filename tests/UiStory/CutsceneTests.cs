/*
 * Drives timeline clips, AnimationAction sequences, Transforminator groups and animatic subtitles
 * through engine frames, and checks what each does to scene objects at fixed frame counts. Each
 * test builds its objects and localization terms through the Scene helpers, sets private fields by
 * name, activates the objects and then runs EngineLoop frames. Every assertion is therefore tied
 * to how far playback has advanced. The frame counts are chosen to fall before, inside or after
 * each clip's or entry's seconds.
 */
using System.Collections.Generic;
using I2.Loc;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Timeline;
using Playful.Unity.DesignerTools;
using Playful.Unity.Events;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace Tests.UiStory
{
    // Timeline clips, AnimationAction sequences, Transforminator and animatic subtitles on the objects a scene holds.
    public class CutsceneTests
    {
        public CutsceneTests()
        {
            // Each test starts from a reset engine loop, so frame counts are measured from a clean
            // start.
            EngineLoop.Reset();
        }

        // A director playing a timeline of one track, bound to the given scene object.
        static PlayableDirector Director<TTrack>(out TTrack track, Object binding) where TTrack : TrackAsset
        {
            // The track is created on a new TimelineAsset and handed back so the caller can add
            // clips; playOnAwake is off, so nothing plays until the test calls Play.
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            track = timeline.CreateTrack<TTrack>("track");
            var go = Scene.Object("Timeline");
            var director = go.AddComponent<PlayableDirector>();
            director.playOnAwake = false;
            director.playableAsset = timeline;
            director.SetGenericBinding(track, binding);
            go.SetActive(true);
            return director;
        }

        [Fact]
        public void LocalizedTextClipShowsItsTermWhilePlayingAndClearsAtTheEnd()
        {
            // One term in two languages with French current, so the expected text proves the clip
            // shows the translation for the current language.
            Scene.Languages(new[] { "English/en", "French/fr" }, new[] { "intro_line", "Once upon a time", "Il était une fois" });
            LocalizationManager.CurrentLanguage = "French";
            var label = Scene.Object("Subtitle");
            var text = label.AddComponent<TextMeshProUGUI>();
            var localize = label.AddComponent<Localize>();
            label.SetActive(true);

            // The track is bound to the label's Localize component, and the clip runs from 0.5 s
            // to 1.5 s.
            var director = Director(out SetLocalizedTextTrack track, localize);
            TimelineClip clip = track.CreateClip<SetLocalizedTextClip>();
            clip.start = 0.5;
            clip.duration = 1.0;
            Scene.Set(clip.asset, "_term", "intro_line");
            director.Play();

            // 10 frames fall before the clip's start and leave the text empty. At 40 frames the
            // clip is playing, so the French line shows and the term is set on Localize. After 80
            // frames the director time is 1.5, the clip's end, and the text is cleared.
            EngineLoop.RunFrames(10);
            Assert.Equal(string.Empty, text.text);
            EngineLoop.RunFrames(30);
            Assert.Equal("Il était une fois", text.text);
            Assert.Equal("intro_line", localize.Term);

            EngineLoop.RunFrames(40);
            Assert.Equal(1.5, director.time, 3);
            Assert.Equal(string.Empty, text.text);
        }
    
        [Fact]
        public void ATriggerableClipReactsOnceWhenReachedOnTheSceneObjectItsReferenceNames()
        {
            var door = Scene.Object("Door");
            // The reaction reaches the door only through an exposed reference called door, which
            // the director resolves via SetReferenceValue; the track itself is bound to nothing.
            var state = new SharedTriggerableReaction.EnableState { Enabled = true, ExposedRefToObjectToEnable = new ExposedReference<GameObject> { exposedName = "door" } };
            var reaction = new SharedTriggerableReaction();
            Scene.Set(reaction, "_toggleEnableStates", new List<SharedTriggerableReaction.EnableState> { state });
            var director = Director(out PlayableTrack track, null);
            TimelineClip clip = track.CreateClip<SharedTriggerableClip>();
            clip.start = 0.5;
            clip.duration = 0.5;
            ((SharedTriggerableClip)clip.asset).SetReactions(new List<SharedTriggerableReaction> { reaction });
            director.SetReferenceValue("door", door);
            // Looping makes the 1 s timeline start over, which the second half of the test relies
            // on.
            director.extrapolationMode = DirectorWrapMode.Loop;
            director.Play();

            // 20 frames fall before the clip at 0.5 s and 30 fall inside it, when the door is
            // switched on.
            EngineLoop.RunFrames(20);
            Assert.False(door.activeSelf);
            EngineLoop.RunFrames(10);
            Assert.True(door.activeSelf);

            // Once: neither the rest of the clip nor the next loop turns it on again.
            door.SetActive(false);
            EngineLoop.RunFrames(35);
            // At 65 frames the time is checked to be back below 0.5, so the later check covers the
            // next loop and not just the rest of the first.
            Assert.True(director.time < 0.5);
            EngineLoop.RunFrames(15);
            Assert.False(door.activeSelf);
        }

        // An action trigger as the inspector holds it: an animator trigger, a response name, waits and a logged event.
        static AnimationAction.ActionTrigger Trigger(List<string> log, string name, string animatorTrigger, string response = null, float waitBefore = 0f, float waitAfter = 0f)
        {
            var trigger = new AnimationAction.ActionTrigger();
            var action = new UnityEvent();
            // Each trigger logs its name when its action fires, which is how the tests see the
            // order in which triggers ran.
            action.AddListener(() => log.Add(name));
            Scene.Set(trigger, "_action", action);
            Scene.Set(trigger, "_animationTrigger", animatorTrigger);
            Scene.Set(trigger, "_responseTrigger", response);
            Scene.Set(trigger, "_waitBefore", waitBefore);
            Scene.Set(trigger, "_waitAfter", waitAfter);
            return trigger;
        }

        /// <summary>
        /// An action has one activation trigger and any number of response triggers, each picked by
        /// its response name.
        /// </summary>
        static AnimationAction Action(string id, AnimationAction.ActionTrigger activation, params AnimationAction.ActionTrigger[] responses)
        {
            var action = new AnimationAction();
            Scene.Set(action, "_id", id);
            Scene.Set(action, "_activationAction", activation);
            Scene.Set(action, "_responseActions", responses);
            return action;
        }

        static AnimationActionSequence.SequenceItem Item(string actionId, float waitAfter = 0f)
        {
            var item = new AnimationActionSequence.SequenceItem();
            Scene.Set(item, "_actionId", actionId);
            Scene.Set(item, "_waitAfter", waitAfter);
            return item;
        }

        [Fact]
        public void AnimationActionSequencePlaysActionsInTurnAndWaitsForTheirResponses()
        {
            var log = new List<string>();
            var go = Scene.Object("Performer");
            var animator = go.AddComponent<Animator>();
            var controller = go.AddComponent<AnimationActionController>();
            Scene.Set(controller, "_animator", animator);
            // idle waits 0.2 s after it fires. wave waits 0.1 s before it fires, and its waitAfter
            // of -1 holds the sequence open. Its bow response answers wave_done.
            Scene.Set(controller, "_actions", new[]
            {
                Action("idle", Trigger(log, "idle", "Idle", waitAfter: 0.2f)),
                Action("wave", Trigger(log, "wave", "Wave", waitBefore: 0.1f, waitAfter: -1f), Trigger(log, "bow", "Bow", response: "wave_done")),
            });
            // A controller-wide trigger that answers crowd, kept apart from the actions' own
            // responses.
            Scene.Set(controller, "_triggers", new[] { Trigger(log, "cheer", "Cheer", response: "crowd") });
            var proxy = go.AddComponent<AnimationActionControllerProxy>();
            Scene.Set(proxy, "_controller", controller);
            var sequence = new AnimationActionSequence();
            Scene.Set(sequence, "_sequenceItems", new[] { Item("idle"), Item("wave", 0.1f) });
            var sequencer = go.AddComponent<AnimationActionSequenceController>();
            Scene.Set(sequencer, "_sequences", new[] { sequence });
            go.SetActive(true);

            // After 2 frames the first item has fired idle and set the animator's Idle parameter.
            // At frame 12 idle's 0.2 s wait still holds, and by frame 22 wave has fired, after
            // that wait plus its own 0.1 s waitBefore.
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "idle" }, log);
            Assert.True(animator.GetBool("Idle"));
            EngineLoop.RunFrames(10);
            Assert.Equal(new[] { "idle" }, log);
            EngineLoop.RunFrames(10);
            Assert.Equal(new[] { "idle", "wave" }, log);

            // A response of another action, or none, does nothing; the wave's response and the
            // global trigger answer whatever is active, sent from the animator's state machine.
            controller.RespondTo("nothing");
            SharedTrigger.Send("crowd", go);
            // OnStateEnter is called directly, as the animator would call it when entering a
            // state, with a default state info on layer 0. The log then expects cheer before bow,
            // the order in which the two were sent.
            new AnimationActionControllerHandleTriggerOnStateChange { TriggerOnStateEnter = "wave_done" }.OnStateEnter(animator, default, 0);
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "idle", "wave", "cheer", "bow" }, log);
            Assert.True(animator.GetBool("Bow"));

            // The wave holds the sequence until told to stop waiting, then the sequence ends.
            EngineLoop.RunFrames(20);
            sequencer.StopWaiting();
            EngineLoop.RunFrames(20);
            // The count stays at four: releasing the wave's hold fires nothing more.
            Assert.Equal(4, log.Count);
        }
    
        static TransforminatorInstruction Instruction(TransforminatorInstruction.InstructionType type, float time = 0f, Vector3 distance = default)
        {
            var instruction = new TransforminatorInstruction();
            Scene.Set(instruction, "_instructionType", type);
            Scene.Set(instruction, "_time", time);
            // In the tests below, distance is a position offset for Move, Euler degrees for Rotate
            // and a speed for Velocity.
            Scene.Set(instruction, "_distance", distance);
            return instruction;
        }

        static GameObject Group(Transforminator target, float stopTime, params TransforminatorInstruction[] instructions)
        {
            var go = Scene.Object("Instructions");
            var group = go.AddComponent<TransforminatorInstructionGroup>();
            Scene.Set(group, "_targetTransforminator", target);
            Scene.Set(group, "_instructions", instructions);
            Scene.Set(group, "_stopTime", stopTime);
            return go;
        }

        [Fact]
        public void TransforminatorGroupsMoveAndTurnTheirObjectOverTheirTimeUntilStoppedOrReset()
        {
            var door = Scene.Object("Door");
            door.transform.position = new Vector3(1f, 0f, 0f);
            var mover = door.AddComponent<Transforminator>();
            Scene.Set(mover, "_movementType", "NonPhysics");
            door.SetActive(true);

            // Two units up in a second (eased in and out over a fifth each), a quarter turn in half a second.
            GameObject open = Group(mover, -1f,
                Instruction(TransforminatorInstruction.InstructionType.Move, 1f, new Vector3(0f, 2f, 0f)),
                Instruction(TransforminatorInstruction.InstructionType.Rotate, 0.5f, new Vector3(0f, 90f, 0f)));
            open.SetActive(true);
            // 25 frames are the middle of the one-second move, so with easing that is equal at
            // both ends y is near 1. 75 frames are past both instructions, leaving x at 1, y at 2
            // and a 90 degree turn.
            EngineLoop.RunFrames(25);
            Assert.InRange(door.transform.position.y, 0.9f, 1.1f);
            EngineLoop.RunFrames(50);
            Assert.Equal(1f, door.transform.position.x, 3);
            Assert.Equal(2f, door.transform.position.y, 1);
            Assert.InRange(door.transform.eulerAngles.y, 88f, 92f);

            // An open-ended velocity (reached over a second) runs until its group is disabled, then slows to a stop over the stop time.
            GameObject slide = Group(mover, 0.2f, Instruction(TransforminatorInstruction.InstructionType.Velocity, 0f, new Vector3(1f, 0f, 0f)));
            slide.SetActive(true);
            // From x = 1 the expected 2.5 is 1.5 units travelled: half a unit while the speed
            // ramps up to 1 over the first second, and a full unit in the next, which puts 100
            // frames at two seconds.
            EngineLoop.RunFrames(100);
            float x = door.transform.position.x;
            Assert.InRange(x, 2.45f, 2.55f);
            slide.SetActive(false);
            // Slowing evenly from 1 unit per second to rest over the 0.2 s stop time adds 0.1,
            // inside the allowed 0.05 to 0.3.
            EngineLoop.RunFrames(50);
            Assert.InRange(door.transform.position.x, x + 0.05f, x + 0.3f);

            // A reset puts the object back where the scene placed it.
            Group(mover, -1f, Instruction(TransforminatorInstruction.InstructionType.Reset)).SetActive(true);
            // No frames run before these checks, so the reset takes effect as soon as its group is
            // switched on.
            Assert.Equal(new Vector3(1f, 0f, 0f), door.transform.position);
            Assert.Equal(Quaternion.identity, door.transform.rotation);
        }

        [Fact]
        public void AnimaticSubtitlesShowEachLineForItsTimeOnceTheCinematicStartsAndOnlyWhenEnabled()
        {
            Scene.Languages(new[] { "English/en" }, new[] { "intro_1", "Long ago..." }, new[] { "intro_2", "...a clover fell." });
            var canvas = Scene.Object("SubtitleCanvas").AddComponent<Canvas>();
            var label = Scene.Object("Text", canvas.transform);
            var text = label.AddComponent<TextMeshProUGUI>();
            text.fontSharedMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));
            label.AddComponent<Localize>();
            label.AddComponent<Playful.SuperLucky.Ui.Text.TextShaderSwapper>();
            label.SetActive(true);
            var sequence = canvas.gameObject.AddComponent<AnimaticSubtitleSequence>();
            Scene.Set(sequence, "_subtitleScreenCanvas", canvas);
            Scene.Set(sequence, "_subtitleText", text);
            Scene.Set(sequence, "_subtitleTextLoc", label.GetComponent<Localize>());
            sequence.Subtitles = new List<AnimaticSubtitleSequence.SubtitleEntry>
            {
                new AnimaticSubtitleSequence.SubtitleEntry { StringToDisplay = "intro_1", StartTime = 0.5f, Duration = 1f },
                new AnimaticSubtitleSequence.SubtitleEntry { StringToDisplay = "intro_2", StartTime = 2f, Duration = 1f },
            };
            canvas.gameObject.SetActive(true);
            // Activating the canvas object leaves the canvas disabled; only the cinematic trigger
            // enables it.
            Assert.False(canvas.enabled);

            bool enabled = PersistentSettings.Instance.SubtitlesEnabled;
            // Subtitles are off when the trigger is sent and switched on right after, yet 40
            // frames later nothing shows: the setting counts when the cinematic starts, not while
            // it plays.
            PersistentSettings.Instance.SubtitlesEnabled = false;
            SharedTrigger.Send("HubIntro_CinematicStarted", null);
            PersistentSettings.Instance.SubtitlesEnabled = true;
            EngineLoop.RunFrames(40);
            Assert.False(canvas.enabled);
            Assert.Equal(string.Empty, text.text);

            // With subtitles on, the canvas is enabled at once. 30 frames fall inside the first
            // line's 0.5 to 1.5 s, 80 fall between the lines, 105 fall inside the second line's 2
            // to 3 s, and 165 are past its end, when the canvas is disabled again.
            SharedTrigger.Send("HubIntro_CinematicStarted", null);
            Assert.True(canvas.enabled);
            EngineLoop.RunFrames(30);
            Assert.Equal("Long ago...", text.text);
            EngineLoop.RunFrames(50);
            Assert.Equal(string.Empty, text.text);
            EngineLoop.RunFrames(25);
            Assert.Equal("...a clover fell.", text.text);
            EngineLoop.RunFrames(60);
            Assert.Equal(string.Empty, text.text);
            Assert.False(canvas.enabled);

            // Played again, the cinematic shows its lines again.
            SharedTrigger.Send("HubIntro_CinematicStarted", null);
            // A second trigger restarts the timing from zero, so the first line returns at 30
            // frames and the canvas is disabled again by frame 165.
            EngineLoop.RunFrames(30);
            Assert.Equal("Long ago...", text.text);
            EngineLoop.RunFrames(135);
            Assert.False(canvas.enabled);
            // The shared setting is put back for later tests.
            PersistentSettings.Instance.SubtitlesEnabled = enabled;
        }
    }
}
