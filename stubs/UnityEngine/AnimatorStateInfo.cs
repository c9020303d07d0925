// Stand-in for UnityEngine.AnimatorStateInfo: the state an Animator was last told to play.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly int _hash;
        readonly float _normalizedTime;

        internal AnimatorStateInfo(int hash, float normalizedTime) { _hash = hash; _normalizedTime = normalizedTime; }

        public int fullPathHash { get { return _hash; } }
        public int shortNameHash { get { return _hash; } }
        public int nameHash { get { return _hash; } }
        public int tagHash { get { return 0; } }
        public float normalizedTime { get { return _normalizedTime; } }
        public float length { get { return 0f; } }
        public float speed { get { return 1f; } }
        public bool loop { get { return false; } }

        public bool IsName(string name) { return _hash != 0 && _hash == Animator.StringToHash(name); }

        public bool IsTag(string tag) { return false; }
    }
}
