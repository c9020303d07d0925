// Stand-in for UnityEngine.RaycastHit: what a physics query hit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        Vector3 _point;
        Vector3 _normal;
        float _distance;
        Collider _collider;

        public Vector3 point { get { return _point; } set { _point = value; } }

        public Vector3 normal { get { return _normal; } set { _normal = value; } }

        public float distance { get { return _distance; } set { _distance = value; } }

        public Collider collider { get { return _collider; } internal set { _collider = value; } }

        /// <summary>
        /// Here this is always the collider's transform, even under a rigidbody; Unity returns the
        /// rigidbody's transform in that case.
        /// </summary>
        public Transform transform { get { return _collider != null ? _collider.transform : null; } }

        public Rigidbody rigidbody { get { return _collider != null ? _collider.attachedRigidbody : null; } }
    }
}
