// Stand-in only: what a PlayableGraph holds (its playables, roots and resolver).
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    internal class PlayableGraphData
    {
        internal string Name;
        internal IExposedPropertyTable Resolver;
        internal bool Destroyed;
        internal bool Playing;
        internal readonly List<PlayableNode> Nodes = new List<PlayableNode>();
        internal readonly List<Output> Outputs = new List<Output>();

        // An output hands the playables under one input of its source to the object it is bound to.
        internal class Output
        {
            internal PlayableNode Source;
            internal int Port;
            internal object UserData;
        }
    }
}
