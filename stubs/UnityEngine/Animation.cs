// Stand-in for UnityEngine.Animation: the legacy animation component; keeps its clips' states. Clips hold
// no curves, so sampling moves nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> _states = new List<AnimationState>();

        public AnimationClip clip { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                foreach (var s in _states) if (s.name == name) return s;
                return null;
            }
        }

        public int GetClipCount() { return _states.Count; }

        public void AddClip(AnimationClip clip, string newName)
        {
            var old = this[newName];
            if (old != null) _states.Remove(old);
            _states.Add(new AnimationState(clip, newName));
            if (this.clip == null) this.clip = clip;
        }

        public void Sample() { }

        public IEnumerator GetEnumerator() { return _states.GetEnumerator(); }
    }
}
