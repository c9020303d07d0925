// Stand-in only: the state of one playable in a graph (behaviour, time, duration, speed, play state, inputs).
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    internal class PlayableNode
    {
        internal PlayableGraphData Graph;
        internal IPlayableBehaviour Behaviour;
        internal double Time;
        internal double Duration = double.MaxValue;
        internal double Speed = 1.0;
        internal PlayState State = PlayState.Playing;
        internal bool Destroyed;
        internal readonly List<PlayableNode> Inputs = new List<PlayableNode>();

        internal Playable AsPlayable() { return new Playable(new PlayableHandle(this)); }
    }
}
