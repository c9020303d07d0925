// Stand-in for UnityEngine.Timeline.TimelineClip: a span of a track played by a playable asset.
using System;

namespace UnityEngine.Timeline
{
    [Serializable]
    public class TimelineClip
    {
        public const double kDefaultClipDurationInSeconds = 5.0;

        [SerializeField] double m_Start;
        [SerializeField] double m_Duration = kDefaultClipDurationInSeconds;
        [SerializeField] Object m_Asset;
        [SerializeField] string m_DisplayName;

        public double start { get { return m_Start; } set { m_Start = Math.Max(0.0, value); } }
        public double duration { get { return m_Duration; } set { m_Duration = Math.Max(0.0, value); } }
        public double end { get { return m_Start + m_Duration; } }
        public Object asset { get { return m_Asset; } set { m_Asset = value; } }
        public string displayName { get { return m_DisplayName; } set { m_DisplayName = value; } }
        public TrackAsset parentTrack { get; internal set; }
    }
}
