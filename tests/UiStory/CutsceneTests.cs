using System.Collections.Generic;
using I2.Loc;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Timeline;
using Playful.Unity.Events;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace Tests.UiStory
{
    public class CutsceneTests
    {
        public CutsceneTests()
        {
            EngineLoop.Reset();
        }

        // A director playing a timeline whose track is bound to a label's Localize.
        static PlayableDirector Director<TTrack>(out TTrack track, Object binding) where TTrack : TrackAsset
        {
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
            Scene.Languages(new[] { "English/en", "French/fr" }, new[] { "intro_line", "Once upon a time", "Il était une fois" });
            LocalizationManager.CurrentLanguage = "French";
            var label = Scene.Object("Subtitle");
            var text = label.AddComponent<TextMeshProUGUI>();
            var localize = label.AddComponent<Localize>();
            label.SetActive(true);

            var director = Director(out SetLocalizedTextTrack track, localize);
            TimelineClip clip = track.CreateClip<SetLocalizedTextClip>();
            clip.start = 0.5;
            clip.duration = 1.0;
            Scene.Set(clip.asset, "_term", "intro_line");
            director.Play();

            EngineLoop.RunFrames(10);
            Assert.Equal(string.Empty, text.text);
            EngineLoop.RunFrames(30);
            Assert.Equal("Il était une fois", text.text);
            Assert.Equal("intro_line", localize.Term);

            EngineLoop.RunFrames(40);
            Assert.Equal(1.5, director.time, 3);
            Assert.Equal(string.Empty, text.text);
        }
    
        // An action trigger as the inspector holds it: an animator trigger, a response name, waits and a logged event.
        static AnimationAction.ActionTrigger Trigger(List<string> log, string name, string animatorTrigger, string response = null, float waitBefore = 0f, float waitAfter = 0f)
        {
            var trigger = new AnimationAction.ActionTrigger();
            var action = new UnityEvent();
            action.AddListener(() => log.Add(name));
            Scene.Set(trigger, "_action", action);
            Scene.Set(trigger, "_animationTrigger", animatorTrigger);
            Scene.Set(trigger, "_responseTrigger", response);
            Scene.Set(trigger, "_waitBefore", waitBefore);
            Scene.Set(trigger, "_waitAfter", waitAfter);
            return trigger;
        }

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
            Scene.Set(controller, "_actions", new[]
            {
                Action("idle", Trigger(log, "idle", "Idle", waitAfter: 0.2f)),
                Action("wave", Trigger(log, "wave", "Wave", waitBefore: 0.1f, waitAfter: -1f), Trigger(log, "bow", "Bow", response: "wave_done")),
            });
            Scene.Set(controller, "_triggers", new[] { Trigger(log, "cheer", "Cheer", response: "crowd") });
            var proxy = go.AddComponent<AnimationActionControllerProxy>();
            Scene.Set(proxy, "_controller", controller);
            var sequence = new AnimationActionSequence();
            Scene.Set(sequence, "_sequenceItems", new[] { Item("idle"), Item("wave", 0.1f) });
            var sequencer = go.AddComponent<AnimationActionSequenceController>();
            Scene.Set(sequencer, "_sequences", new[] { sequence });
            go.SetActive(true);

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
            new AnimationActionControllerHandleTriggerOnStateChange { TriggerOnStateEnter = "wave_done" }.OnStateEnter(animator, default, 0);
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "idle", "wave", "cheer", "bow" }, log);
            Assert.True(animator.GetBool("Bow"));

            // The wave holds the sequence until told to stop waiting, then the sequence ends.
            EngineLoop.RunFrames(20);
            sequencer.StopWaiting();
            EngineLoop.RunFrames(20);
            Assert.Equal(4, log.Count);
        }
    }
}
