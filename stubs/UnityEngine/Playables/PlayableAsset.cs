// Stand-in for UnityEngine.Playables.PlayableAsset: an asset that creates the playables of a graph.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        public virtual double duration { get { return PlayableBinding.DefaultDuration; } }

        public virtual IEnumerable<PlayableBinding> outputs { get { return PlayableBinding.None; } }
    }
}
