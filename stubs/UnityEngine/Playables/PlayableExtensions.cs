// Stand-in for UnityEngine.Playables.PlayableExtensions: what is read from and set on any playable.
namespace UnityEngine.Playables
{
    public static class PlayableExtensions
    {
        static PlayableNode Node<U>(U playable) where U : struct, IPlayable { return playable.GetHandle().Node; }

        public static bool IsValid<U>(this U playable) where U : struct, IPlayable { return playable.GetHandle().IsValid(); }

        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode node = Node(playable);
            return node != null ? new PlayableGraph(node.Graph) : default(PlayableGraph);
        }

        public static double GetTime<U>(this U playable) where U : struct, IPlayable { PlayableNode n = Node(playable); return n != null ? n.Time : 0.0; }

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable { PlayableNode n = Node(playable); if (n != null) n.Time = value; }

        public static double GetDuration<U>(this U playable) where U : struct, IPlayable { PlayableNode n = Node(playable); return n != null ? n.Duration : 0.0; }

        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable { PlayableNode n = Node(playable); if (n != null) n.Duration = value; }

        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable { PlayableNode n = Node(playable); return n != null ? n.Speed : 0.0; }

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable { PlayableNode n = Node(playable); if (n != null) n.Speed = value; }

        public static PlayState GetPlayState<U>(this U playable) where U : struct, IPlayable { PlayableNode n = Node(playable); return n != null ? n.State : PlayState.Paused; }

        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable { PlayableNode n = Node(playable); return n != null ? n.Inputs.Count : 0; }

        public static Playable GetInput<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            return n != null && inputIndex >= 0 && inputIndex < n.Inputs.Count && n.Inputs[inputIndex] != null ? n.Inputs[inputIndex].AsPlayable() : Playable.Null;
        }
    }
}
