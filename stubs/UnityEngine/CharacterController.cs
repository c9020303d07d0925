// Stand-in for UnityEngine.CharacterController: a capsule the game moves. Move shifts the transform by exactly the motion
// asked (no collision solver), then reports what its box now overlaps, as Unity reports touches: OnControllerColliderHit for
// solid colliders, OnTriggerEnter/Stay/Exit (to both sides) for triggers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] float m_SkinWidth = 0.08f;
        [SerializeField] float m_SlopeLimit = 45f;
        [SerializeField] float m_StepOffset = 0.3f;
        Vector3 _velocity;
        CollisionFlags _flags;
        readonly HashSet<Collider> _triggers = new HashSet<Collider>();

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        public float height { get { return m_Height; } set { m_Height = value; } }

        public float skinWidth { get { return m_SkinWidth; } set { m_SkinWidth = value; } }

        public float slopeLimit { get { return m_SlopeLimit; } set { m_SlopeLimit = value; } }

        public float stepOffset { get { return m_StepOffset; } set { m_StepOffset = value; } }

        public bool detectCollisions { get; set; } = true;

        // The speed of the last Move.
        public Vector3 velocity { get { return _velocity; } }

        public CollisionFlags collisionFlags { get { return _flags; } }

        public bool isGrounded { get { return (_flags & CollisionFlags.Below) != 0; } }

        public override Bounds bounds
        {
            get { return WorldBounds(m_Center, new Vector3(m_Radius * 2f, Mathf.Max(m_Height, m_Radius * 2f), m_Radius * 2f)); }
        }

        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            _velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
            _flags = CollisionFlags.None;
            if (enabled && detectCollisions) ReportTouches(motion);
            return _flags;
        }

        // The touched point is the nearest point of the other's box to this capsule's centre; the normal points from it to the centre.
        void ReportTouches(Vector3 motion)
        {
            Bounds mine = bounds;
            var hits = new List<ControllerColliderHit>();
            var triggers = new HashSet<Collider>();
            foreach (Object o in EngineLoop.FindObjects(typeof(Collider), false))
            {
                var other = (Collider)o;
                if (other == this || !other.enabled || other.transform.IsChildOf(transform.root)) continue;
                if (Physics.GetIgnoreLayerCollision(gameObject.layer, other.gameObject.layer)) continue;
                Bounds theirs = other.bounds;
                if (!mine.Intersects(theirs)) continue;
                if (other.isTrigger) { triggers.Add(other); continue; }
                Vector3 point = other.ClosestPointOnBounds(mine.center);
                Vector3 normal = mine.center - point;
                normal = normal.sqrMagnitude > 0f ? normal.normalized : (motion.sqrMagnitude > 0f ? -motion.normalized : Vector3.up);
                _flags |= normal.y > 0.5f ? CollisionFlags.Below : normal.y < -0.5f ? CollisionFlags.Above : CollisionFlags.Sides;
                hits.Add(new ControllerColliderHit(this, other, point, normal, motion.normalized, motion.magnitude));
            }
            foreach (var hit in hits) gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
            foreach (var trigger in triggers)
            {
                string message = _triggers.Remove(trigger) ? "OnTriggerStay" : "OnTriggerEnter";
                SendTrigger(trigger, message);
            }
            foreach (var left in _triggers) if (left != null) SendTrigger(left, "OnTriggerExit");
            _triggers.Clear();
            _triggers.UnionWith(triggers);
        }

        void SendTrigger(Collider trigger, string message)
        {
            gameObject.SendMessage(message, trigger, SendMessageOptions.DontRequireReceiver);
            if (trigger) trigger.gameObject.SendMessage(message, this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
