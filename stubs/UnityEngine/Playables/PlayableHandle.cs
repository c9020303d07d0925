// Stand-in for UnityEngine.Playables.PlayableHandle: the handle that every kind of playable wraps.
namespace UnityEngine.Playables
{
    public struct PlayableHandle : System.IEquatable<PlayableHandle>
    {
        internal readonly PlayableNode Node;

        internal PlayableHandle(PlayableNode node) { Node = node; }

        public static PlayableHandle Null { get { return default(PlayableHandle); } }

        public bool IsValid() { return Node != null && !Node.Destroyed; }

        public bool Equals(PlayableHandle other) { return ReferenceEquals(Node, other.Node); }

        public override bool Equals(object obj) { return obj is PlayableHandle other && Equals(other); }

        public override int GetHashCode() { return Node != null ? Node.GetHashCode() : 0; }
    }
}
