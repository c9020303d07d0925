// Stand-in for UnityEngine.Timeline.TimelineAsset: tracks of clips; lasts until its last clip ends.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        [SerializeField] List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public int outputTrackCount { get { return m_Tracks.Count; } }

        public T CreateTrack<T>(string name) where T : TrackAsset
        {
            var track = ScriptableObject.CreateInstance<T>();
            track.name = name ?? typeof(T).Name;
            track.timelineAsset = this;
            m_Tracks.Add(track);
            return track;
        }

        public IEnumerable<TrackAsset> GetOutputTracks() { return m_Tracks.ToArray(); }

        public TrackAsset GetOutputTrack(int index) { return index >= 0 && index < m_Tracks.Count ? m_Tracks[index] : null; }

        public override double duration
        {
            get
            {
                // The duration is always the end of the last clip. Unity can also use a fixed
                // length, depending on the asset's duration mode.
                double e = 0.0;
                foreach (TrackAsset track in m_Tracks) e = System.Math.Max(e, track.end);
                return e;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                foreach (TrackAsset track in m_Tracks)
                    foreach (PlayableBinding binding in track.outputs) yield return binding;
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return TimelinePlayable.Create(graph, m_Tracks, owner, duration);
        }
    }
}
