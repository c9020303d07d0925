// Stand-in for UnityEngine.Collision: what OnCollisionEnter/Stay/Exit are told about a contact.
namespace UnityEngine
{
    public class Collision
    {
        readonly Collider _collider;
        readonly ContactPoint[] _contacts;
        readonly Vector3 _relativeVelocity;

        internal Collision(Collider collider, ContactPoint[] contacts, Vector3 relativeVelocity)
        {
            _collider = collider;
            _contacts = contacts ?? new ContactPoint[0];
            _relativeVelocity = relativeVelocity;
        }

        public Collider collider { get { return _collider; } }

        /// <summary>
        /// Always the collider's object; Unity prefers the attached rigidbody's object.
        /// </summary>
        public GameObject gameObject { get { return _collider != null ? _collider.gameObject : null; } }

        public Transform transform { get { return _collider != null ? _collider.transform : null; } }

        public Rigidbody rigidbody { get { return _collider != null ? _collider.attachedRigidbody : null; } }

        public ContactPoint[] contacts { get { return _contacts; } }

        public int contactCount { get { return _contacts.Length; } }

        public ContactPoint GetContact(int index) { return _contacts[index]; }

        public Vector3 relativeVelocity { get { return _relativeVelocity; } }

        /// <summary>
        /// Always zero; Unity gives the contact's total impulse.
        /// </summary>
        public Vector3 impulse { get { return Vector3.zero; } }
    }
}
