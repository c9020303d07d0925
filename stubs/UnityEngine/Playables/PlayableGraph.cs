// Stand-in for UnityEngine.Playables.PlayableGraph: a set of playables and outputs; evaluating it prepares every
// playing playable from the roots down, then has each output process the playables under it with its bound object.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        readonly PlayableGraphData m_Data;

        internal PlayableGraph(PlayableGraphData data) { m_Data = data; }

        public static PlayableGraph Create(string name = null)
        {
            return new PlayableGraph(new PlayableGraphData { Name = name });
        }

        public bool IsValid() { return m_Data != null && !m_Data.Destroyed; }

        public bool IsPlaying() { return IsValid() && m_Data.Playing; }

        public IExposedPropertyTable GetResolver() { return m_Data != null ? m_Data.Resolver : null; }

        public void SetResolver(IExposedPropertyTable resolver) { if (m_Data != null) m_Data.Resolver = resolver; }

        public int GetRootPlayableCount() { return Roots().Count; }

        public Playable GetRootPlayable(int index)
        {
            List<PlayableNode> roots = Roots();
            return index >= 0 && index < roots.Count ? roots[index].AsPlayable() : Playable.Null;
        }

        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            PlayableNode from = source.GetHandle().Node, to = destination.GetHandle().Node;
            if (from == null || to == null) return false;
            while (to.Inputs.Count <= destinationInputPort) to.Inputs.Add(null);
            to.Inputs[destinationInputPort] = from;
            return true;
        }

        public void Play()
        {
            if (!IsValid() || m_Data.Playing) return;
            m_Data.Playing = true;
            foreach (PlayableNode node in m_Data.Nodes.ToArray())
                if (node.Behaviour != null) node.Behaviour.OnGraphStart(node.AsPlayable());
            SetRootsPlaying(true);
        }

        public void Stop()
        {
            if (!IsValid() || !m_Data.Playing) return;
            m_Data.Playing = false;
            SetRootsPlaying(false);
            foreach (PlayableNode node in m_Data.Nodes.ToArray())
                if (node.Behaviour != null && node.State == PlayState.Playing && !Roots().Contains(node)) node.Behaviour.OnBehaviourPause(node.AsPlayable(), new FrameData());
            foreach (PlayableNode node in m_Data.Nodes.ToArray())
                if (node.Behaviour != null) node.Behaviour.OnGraphStop(node.AsPlayable());
        }

        // Pausing (or resuming) the roots tells their behaviours, which pause (or resume) what they play.
        internal void SetRootsPlaying(bool playing)
        {
            if (!IsValid()) return;
            foreach (PlayableNode node in Roots())
            {
                if (node.Behaviour == null) continue;
                if (playing) node.Behaviour.OnBehaviourPlay(node.AsPlayable(), new FrameData());
                else node.Behaviour.OnBehaviourPause(node.AsPlayable(), new FrameData());
            }
        }

        public void Destroy()
        {
            if (!IsValid()) return;
            Stop();
            m_Data.Destroyed = true;
            foreach (PlayableNode node in m_Data.Nodes.ToArray())
            {
                if (node.Behaviour != null) node.Behaviour.OnPlayableDestroy(node.AsPlayable());
                node.Destroyed = true;
            }
        }

        internal PlayableNode AddNode(IPlayableBehaviour behaviour, int inputCount)
        {
            var node = new PlayableNode { Graph = m_Data, Behaviour = behaviour };
            for (int i = 0; i < inputCount; i++) node.Inputs.Add(null);
            m_Data.Nodes.Add(node);
            return node;
        }

        internal void AddOutput(Playable source, int port, object userData)
        {
            m_Data.Outputs.Add(new PlayableGraphData.Output { Source = source.GetHandle().Node, Port = port, UserData = userData });
        }

        internal void Evaluate(float deltaTime)
        {
            if (!IsValid()) return;
            // Every playable gets weight, effective weight and effective speed of 1 and the same
            // delta, and no playable's own time is moved forward. In Unity, effective weight and
            // speed combine the input weights and speeds along the path, and evaluating advances
            // the time of playing playables.
            var info = new FrameData { deltaTime = deltaTime, weight = 1f, effectiveWeight = 1f, effectiveSpeed = 1f, evaluationType = FrameData.EvaluationType.Playback };
            var prepared = new HashSet<PlayableNode>();
            foreach (PlayableNode root in Roots()) Prepare(root, info, prepared);
            foreach (PlayableGraphData.Output output in m_Data.Outputs.ToArray())
            {
                if (output.Source == null) continue;
                PlayableNode start = output.Port >= 0 && output.Port < output.Source.Inputs.Count ? output.Source.Inputs[output.Port] : output.Source;
                if (start != null) Process(start, info, output.UserData, new HashSet<PlayableNode>());
            }
        }

        static void Prepare(PlayableNode node, FrameData info, HashSet<PlayableNode> done)
        {
            if (node == null || node.Destroyed || node.State != PlayState.Playing || !done.Add(node)) return;
            if (node.Behaviour != null) node.Behaviour.PrepareFrame(node.AsPlayable(), info);
            foreach (PlayableNode input in node.Inputs.ToArray()) Prepare(input, info, done);
        }

        static void Process(PlayableNode node, FrameData info, object playerData, HashSet<PlayableNode> done)
        {
            if (node == null || node.Destroyed || node.State != PlayState.Playing || !done.Add(node)) return;
            if (node.Behaviour != null) node.Behaviour.ProcessFrame(node.AsPlayable(), info, playerData);
            foreach (PlayableNode input in node.Inputs.ToArray()) Process(input, info, playerData, done);
        }

        List<PlayableNode> Roots()
        {
            var roots = new List<PlayableNode>();
            if (m_Data == null) return roots;
            var inputs = new HashSet<PlayableNode>();
            foreach (PlayableNode node in m_Data.Nodes) foreach (PlayableNode input in node.Inputs) if (input != null) inputs.Add(input);
            foreach (PlayableNode node in m_Data.Nodes) if (!inputs.Contains(node) && !node.Destroyed) roots.Add(node);
            return roots;
        }
    }
}
