// Stand-in for UnityEngine.ContactPoint: one point where two colliders touch.
namespace UnityEngine
{
    public struct ContactPoint
    {
        internal Vector3 _point;
        internal Vector3 _normal;
        internal Collider _thisCollider;
        internal Collider _otherCollider;
        internal float _separation;

        public Vector3 point { get { return _point; } }

        public Vector3 normal { get { return _normal; } }

        public Collider thisCollider { get { return _thisCollider; } }

        public Collider otherCollider { get { return _otherCollider; } }

        public float separation { get { return _separation; } }
    }
}
