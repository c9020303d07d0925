// Stand-in for UnityEngine.Video.VideoPlayer: decodes nothing; it prepares at once (errors without a clip), plays
// by advancing its time each frame, raises its frame events while asked to, and reaches the loop point at the end.
using System;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event EventHandler started;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        [SerializeField] VideoClip m_Clip;
        public VideoSource source { get; set; }
        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool sendFrameReadyEvents { get; set; }
        public Camera targetCamera { get; set; }
        public double time { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public long frame { get { return m_Clip != null ? (long)(time * m_Clip.frameRate) : 0; } }

        Action m_Tick;

        public VideoClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; isPrepared = false; }
        }

        void OnEnable()
        {
            if (playOnAwake) Play();
        }

        void OnDisable()
        {
            Stop();
        }

        /// <summary>
        /// Preparation finishes inside this call, so isPrepared is set and prepareCompleted is
        /// raised before it returns; in Unity, Prepare only starts preparing and the event comes
        /// later.
        /// </summary>
        public void Prepare()
        {
            if (isPrepared) return;
            if (source == VideoSource.VideoClip ? m_Clip == null : string.IsNullOrEmpty(url))
            {
                if (errorReceived != null) errorReceived(this, "No video to prepare");
                return;
            }
            isPrepared = true;
            if (prepareCompleted != null) prepareCompleted(this);
        }

        public void Play()
        {
            Prepare();
            if (!isPrepared || isPlaying) return;
            isPlaying = true;
            if (m_Tick == null) EngineLoop.AddFrameAction(m_Tick = Tick);
            if (started != null) started(this);
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            time = 0.0;
            if (m_Tick != null) { EngineLoop.RemoveFrameAction(m_Tick); m_Tick = null; }
        }

        void Tick()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (sendFrameReadyEvents && frameReady != null) frameReady(this, frame);
            double length = m_Clip != null ? m_Clip.length : 0.0;
            if (time < length) return;
            if (isLooping) time = length > 0 ? time % length : 0.0;
            else { time = length; isPlaying = false; }
            if (loopPointReached != null) loopPointReached(this);
        }
    }
}
