// Stand-in for UnityEngine.Playables.Playable: the plain handle of a playable in a graph.
namespace UnityEngine.Playables
{
    public struct Playable : IPlayable, System.IEquatable<Playable>
    {
        readonly PlayableHandle m_Handle;

        internal Playable(PlayableHandle handle) { m_Handle = handle; }

        public static Playable Null { get { return default(Playable); } }

        public static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            return graph.AddNode(null, inputCount).AsPlayable();
        }

        public PlayableHandle GetHandle() { return m_Handle; }

        public System.Type GetPlayableType()
        {
            return m_Handle.Node != null && m_Handle.Node.Behaviour != null ? m_Handle.Node.Behaviour.GetType() : null;
        }

        public bool Equals(Playable other) { return m_Handle.Equals(other.m_Handle); }

        public override bool Equals(object obj) { return obj is Playable other && Equals(other); }

        public override int GetHashCode() { return m_Handle.GetHashCode(); }
    }
}
