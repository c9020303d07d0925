using I2.Loc;
using Playful.SuperLucky.Timeline;
using TMPro;
using UnityEngine;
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
    }
}
