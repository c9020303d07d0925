// Stand-in for UnityEngine.Playables.ScriptPlayable: a playable that runs a PlayableBehaviour; a template behaviour
// is copied field by field as Unity's serializer copies it.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct ScriptPlayable<T> : IPlayable, System.IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
    {
        readonly PlayableHandle m_Handle;

        ScriptPlayable(PlayableHandle handle) { m_Handle = handle; }

        public static ScriptPlayable<T> Null { get { return default(ScriptPlayable<T>); } }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return Create(graph, null, inputCount);
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var behaviour = new T();
            if (template != null)
                ObjectCloner.CopyFields(template, behaviour, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            PlayableNode node = graph.AddNode(behaviour, inputCount);
            behaviour.OnPlayableCreate(node.AsPlayable());
            return new ScriptPlayable<T>(new PlayableHandle(node));
        }

        public PlayableHandle GetHandle() { return m_Handle; }

        public T GetBehaviour() { return m_Handle.Node != null ? m_Handle.Node.Behaviour as T : null; }

        public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable(playable.m_Handle); }

        /// <summary>
        /// The cast checks nothing here, so a playable that runs another behaviour type converts
        /// and GetBehaviour then returns null; Unity throws InvalidCastException at the cast
        /// instead.
        /// </summary>
        public static explicit operator ScriptPlayable<T>(Playable playable) { return new ScriptPlayable<T>(playable.GetHandle()); }

        public bool Equals(ScriptPlayable<T> other) { return m_Handle.Equals(other.m_Handle); }

        public override bool Equals(object obj) { return obj is ScriptPlayable<T> other && Equals(other); }

        public override int GetHashCode() { return m_Handle.GetHashCode(); }
    }
}
