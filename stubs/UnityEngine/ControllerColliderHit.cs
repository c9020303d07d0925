// Stand-in for UnityEngine.ControllerColliderHit: what OnControllerColliderHit is told when a CharacterController's Move touches a collider.
namespace UnityEngine
{
    public class ControllerColliderHit
    {
        readonly CharacterController _controller;
        readonly Collider _collider;
        readonly Vector3 _point;
        readonly Vector3 _normal;
        readonly Vector3 _moveDirection;
        readonly float _moveLength;

        internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 normal, Vector3 moveDirection, float moveLength)
        {
            _controller = controller;
            _collider = collider;
            _point = point;
            _normal = normal;
            _moveDirection = moveDirection;
            _moveLength = moveLength;
        }

        public CharacterController controller { get { return _controller; } }

        public Collider collider { get { return _collider; } }

        public GameObject gameObject { get { return _collider.gameObject; } }

        public Transform transform { get { return _collider.transform; } }

        public Rigidbody rigidbody { get { return _collider.attachedRigidbody; } }

        public Vector3 point { get { return _point; } }

        public Vector3 normal { get { return _normal; } }

        public Vector3 moveDirection { get { return _moveDirection; } }

        public float moveLength { get { return _moveLength; } }
    }
}
