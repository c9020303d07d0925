// Stand-in for UnityEngine.Playables.PlayableDirector: builds the graph of its asset with its bindings, advances
// its time each frame by its update mode (Manual: only when told), evaluates, and holds, loops or stops at the end.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        [SerializeField] PlayableAsset m_PlayableAsset;
        [SerializeField] DirectorUpdateMode m_UpdateMode = DirectorUpdateMode.GameTime;
        [SerializeField] DirectorWrapMode m_WrapMode = DirectorWrapMode.Hold;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] double m_InitialTime;
        [SerializeField] List<Object> m_BindingKeys = new List<Object>();
        [SerializeField] List<Object> m_BindingValues = new List<Object>();
        [SerializeField] List<string> m_ReferenceNames = new List<string>();
        [SerializeField] List<Object> m_ReferenceValues = new List<Object>();
        double m_Time;
        PlayState m_State = PlayState.Paused;
        PlayableGraph m_Graph;
        Action m_Tick;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset
        {
            get { return m_PlayableAsset; }
            set { if (m_Graph.IsValid()) Stop(); m_PlayableAsset = value; }
        }

        public DirectorUpdateMode timeUpdateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }

        public DirectorWrapMode extrapolationMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        public double initialTime { get { return m_InitialTime; } set { m_InitialTime = value; } }

        public double time { get { return m_Time; } set { m_Time = value; } }

        public double duration
        {
            get
            {
                double d = m_PlayableAsset != null ? m_PlayableAsset.duration : 0.0;
                return double.IsInfinity(d) ? 0.0 : d;
            }
        }

        public PlayState state { get { return m_State; } }

        public PlayableGraph playableGraph { get { return m_Graph; } }

        void Awake()
        {
            if (m_PlayOnAwake && m_PlayableAsset != null) Play();
        }

        void OnDisable()
        {
            if (m_Tick != null) { EngineLoop.RemoveFrameAction(m_Tick); m_Tick = null; }
        }

        void OnEnable()
        {
            if (m_State == PlayState.Playing && m_Tick == null) EngineLoop.AddFrameAction(m_Tick = Tick);
        }

        void OnDestroy()
        {
            if (m_Graph.IsValid()) m_Graph.Destroy();
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            Play();
        }

        public void Play()
        {
            if (m_PlayableAsset == null) return;
            if (!m_Graph.IsValid())
            {
                RebuildGraph();
                m_Time = m_InitialTime;
            }
            if (m_State == PlayState.Playing) return;
            m_State = PlayState.Playing;
            if (m_Graph.IsPlaying()) m_Graph.SetRootsPlaying(true);
            else m_Graph.Play();
            if (m_Tick == null && isActiveAndEnabled) EngineLoop.AddFrameAction(m_Tick = Tick);
            if (played != null) played(this);
        }

        public void Pause()
        {
            if (m_State != PlayState.Playing) return;
            m_State = PlayState.Paused;
            m_Graph.SetRootsPlaying(false);
            if (paused != null) paused(this);
        }

        public void Resume()
        {
            if (m_Graph.IsValid()) Play();
        }

        public void Stop()
        {
            bool wasBuilt = m_Graph.IsValid();
            m_State = PlayState.Paused;
            if (m_Tick != null) { EngineLoop.RemoveFrameAction(m_Tick); m_Tick = null; }
            if (wasBuilt) m_Graph.Destroy();
            m_Graph = default(PlayableGraph);
            m_Time = m_InitialTime;
            if (wasBuilt && stopped != null) stopped(this);
        }

        public void RebuildGraph()
        {
            if (m_Graph.IsValid()) m_Graph.Destroy();
            m_Graph = PlayableGraph.Create(name);
            m_Graph.SetResolver(this);
            if (m_PlayableAsset == null) return;
            Playable root = m_PlayableAsset.CreatePlayable(m_Graph, gameObject);
            int port = 0;
            foreach (PlayableBinding output in m_PlayableAsset.outputs)
                m_Graph.AddOutput(root, port++, GetGenericBinding(output.sourceObject));
        }

        // Evaluates the graph at the current time without advancing it; builds the graph when there is none.
        public void Evaluate()
        {
            if (m_PlayableAsset == null) return;
            if (!m_Graph.IsValid()) RebuildGraph();
            EvaluateAt(0f);
        }

        void EvaluateAt(float deltaTime)
        {
            Playable root = m_Graph.GetRootPlayable(0);
            if (root.IsValid()) root.SetTime(m_Time);
            m_Graph.Evaluate(deltaTime);
        }

        void Tick()
        {
            if (m_State != PlayState.Playing || !isActiveAndEnabled || !m_Graph.IsValid()) return;
            float delta;
            switch (m_UpdateMode)
            {
                case DirectorUpdateMode.GameTime: delta = Time.deltaTime; break;
                case DirectorUpdateMode.Manual: return;
                // DSPClock falls here too and advances by unscaled frame time, whereas Unity
                // advances such a director by the audio DSP clock.
                default: delta = Time.unscaledDeltaTime; break;
            }
            Playable root = m_Graph.GetRootPlayable(0);
            double speed = root.IsValid() ? root.GetSpeed() : 1.0;
            m_Time += delta * speed;
            double end = duration;
            if (m_Time < end) { EvaluateAt(delta); return; }
            switch (m_WrapMode)
            {
                case DirectorWrapMode.Hold:
                    m_Time = end;
                    EvaluateAt(delta);
                    break;
                case DirectorWrapMode.Loop:
                    m_Time = end > 0 ? m_Time % end : 0;
                    EvaluateAt(delta);
                    break;
                default:
                    m_Time = end;
                    EvaluateAt(delta);
                    Stop();
                    break;
            }
        }

        public Object GetGenericBinding(Object key)
        {
            int i = key != null ? m_BindingKeys.IndexOf(key) : -1;
            return i >= 0 ? m_BindingValues[i] : null;
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null) return;
            int i = m_BindingKeys.IndexOf(key);
            if (i >= 0) m_BindingValues[i] = value;
            else { m_BindingKeys.Add(key); m_BindingValues.Add(value); }
        }

        public void ClearGenericBinding(Object key)
        {
            int i = key != null ? m_BindingKeys.IndexOf(key) : -1;
            if (i >= 0) { m_BindingKeys.RemoveAt(i); m_BindingValues.RemoveAt(i); }
        }

        public void SetReferenceValue(PropertyName id, Object value)
        {
            int i = m_ReferenceNames.IndexOf(id.ToString());
            if (i >= 0) m_ReferenceValues[i] = value;
            else { m_ReferenceNames.Add(id.ToString()); m_ReferenceValues.Add(value); }
        }

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            int i = m_ReferenceNames.IndexOf(id.ToString());
            idValid = i >= 0;
            return idValid ? m_ReferenceValues[i] : null;
        }

        public void ClearReferenceValue(PropertyName id)
        {
            int i = m_ReferenceNames.IndexOf(id.ToString());
            if (i >= 0) { m_ReferenceNames.RemoveAt(i); m_ReferenceValues.RemoveAt(i); }
        }
    }
}
