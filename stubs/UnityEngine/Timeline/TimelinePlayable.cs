// Stand-in for UnityEngine.Timeline.TimelinePlayable: the root of a timeline's graph. Each frame it plays the clips
// that span the current time (a clip ending where the timeline ends stays on at the end) and pauses the others.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelinePlayable : PlayableBehaviour
    {
        class RuntimeClip
        {
            public TimelineClip Clip;
            public Playable Playable;
        }

        readonly List<RuntimeClip> m_Clips = new List<RuntimeClip>();
        double m_Duration;

        public static ScriptPlayable<TimelinePlayable> Create(PlayableGraph graph, IEnumerable<TrackAsset> tracks, GameObject go, double duration)
        {
            var trackList = new List<TrackAsset>(tracks);
            var root = ScriptPlayable<TimelinePlayable>.Create(graph, trackList.Count);
            TimelinePlayable timeline = root.GetBehaviour();
            timeline.m_Duration = duration;
            for (int i = 0; i < trackList.Count; i++)
            {
                TrackAsset track = trackList[i];
                var clips = new List<TimelineClip>(track.muted ? (IEnumerable<TimelineClip>)new TimelineClip[0] : track.GetClips());
                Playable mixer = track.CreateTrackMixer(graph, go, clips.Count);
                graph.Connect(mixer, 0, root, i);
                for (int j = 0; j < clips.Count; j++)
                {
                    var asset = clips[j].asset as PlayableAsset;
                    if (asset == null) continue;
                    Playable playable = asset.CreatePlayable(graph, go);
                    if (!playable.IsValid()) continue;
                    playable.SetDuration(clips[j].duration);
                    playable.GetHandle().Node.State = PlayState.Paused;
                    graph.Connect(playable, 0, mixer, j);
                    timeline.m_Clips.Add(new RuntimeClip { Clip = clips[j], Playable = playable });
                }
            }
            return root;
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            double t = playable.GetTime();
            foreach (RuntimeClip rc in m_Clips)
            {
                TimelineClip clip = rc.Clip;
                // There is no clip extrapolation or blending: outside its span a clip is paused,
                // whereas Unity can hold or loop it according to the clip's extrapolation
                // settings.
                bool active = t >= clip.start && (t < clip.end || (t <= clip.end && clip.end >= m_Duration));
                PlayableNode node = rc.Playable.GetHandle().Node;
                if (active)
                {
                    // Mixer input weights are not set here, whereas Unity sets each active clip's
                    // weight on its track mixer.
                    rc.Playable.SetTime(t - clip.start);
                    if (node.State != PlayState.Playing)
                    {
                        node.State = PlayState.Playing;
                        node.Behaviour?.OnBehaviourPlay(rc.Playable, info);
                    }
                }
                else if (node.State == PlayState.Playing)
                {
                    rc.Playable.SetTime(System.Math.Min(System.Math.Max(t - clip.start, 0.0), clip.duration));
                    node.State = PlayState.Paused;
                    node.Behaviour?.OnBehaviourPause(rc.Playable, info);
                }
            }
        }

        // Pausing the timeline pauses the clips it plays; the next frame plays again those that span its time.
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            foreach (RuntimeClip rc in m_Clips)
            {
                PlayableNode node = rc.Playable.GetHandle().Node;
                if (node.State != PlayState.Playing) continue;
                node.State = PlayState.Paused;
                node.Behaviour?.OnBehaviourPause(rc.Playable, info);
            }
        }
    }
}
