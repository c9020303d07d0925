// Stand-in for UnityEngine.Timeline.TrackAsset: a track of clips, with one output bound to a scene object.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] List<TimelineClip> m_Clips = new List<TimelineClip>();
        [SerializeField] bool m_Muted;

        public bool muted { get { return m_Muted; } set { m_Muted = value; } }

        public TimelineAsset timelineAsset { get; internal set; }

        public bool hasClips { get { return m_Clips.Count > 0; } }

        public IEnumerable<TimelineClip> GetClips() { return m_Clips.ToArray(); }

        // A new clip starts where the last one ends and lasts as long as its asset (five seconds when endless).
        public TimelineClip CreateClip<T>() where T : PlayableAsset
        {
            // Any PlayableAsset is accepted; Unity throws for a clip type the track's
            // TrackClipType attributes do not allow.
            var asset = ScriptableObject.CreateInstance<T>();
            double length = asset.duration;
            var clip = new TimelineClip
            {
                asset = asset,
                displayName = typeof(T).Name,
                start = m_Clips.Count > 0 ? m_Clips[m_Clips.Count - 1].end : 0.0,
                duration = double.IsInfinity(length) || length <= 0 ? TimelineClip.kDefaultClipDurationInSeconds : length,
                parentTrack = this
            };
            m_Clips.Add(clip);
            return clip;
        }

        public double end
        {
            get
            {
                double e = 0.0;
                foreach (TimelineClip clip in m_Clips) e = System.Math.Max(e, clip.end);
                return e;
            }
        }

        public override double duration { get { return end; } }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return Playable.Create(graph, inputCount);
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Null; }

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                var bindingType = (TrackBindingTypeAttribute)System.Attribute.GetCustomAttribute(GetType(), typeof(TrackBindingTypeAttribute));
                yield return new PlayableBinding { sourceObject = this, streamName = name, outputTargetType = bindingType != null ? bindingType.type : null };
            }
        }
    }
}
