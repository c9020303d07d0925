// Stand-in for UnityEngine.CharacterController: a capsule the game moves. Move keeps its box out of the solid colliders' boxes
// (it stops at the face it meets and slides the rest along it), then reports touches as Unity does: collisionFlags and
// OnControllerColliderHit for the solids it touched, OnTriggerEnter/Stay/Exit (to both sides) for the triggers its box overlaps.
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
            var hits = new List<ControllerColliderHit>();
            _flags = CollisionFlags.None;
            if (enabled) Solve(motion, hits);
            else transform.position += motion;
            _velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
            if (enabled && detectCollisions) ReportTouches(hits);
            return _flags;
        }

        // Boxes closer than this touch; a box that far into another is not yet overlapping it.
        const float Contact = 0.001f;

        // A box that overlaps a solid is first pushed out of it the shortest way, and touches it. Then the motion goes axis by
        // axis (up or down first): the box goes on until the nearest face ahead of a solid that it spans across, the rest along
        // that axis is dropped, so the motion slides along the face, and the solids at that face are touched.
        void Solve(Vector3 motion, List<ControllerColliderHit> hits)
        {
            var solids = new List<Collider>();
            foreach (var other in Others()) if (!other.isTrigger) solids.Add(other);
            foreach (var other in solids)
            {
                Vector3 push = PushOut(other.bounds);
                if (push != Vector3.zero) Touch(other, push.normalized, motion, hits);
            }
            foreach (int k in new[] { 1, 0, 2 })
            {
                if (motion[k] == 0f) continue;
                Bounds mine = bounds;
                float sign = Mathf.Sign(motion[k]), step = Mathf.Abs(motion[k]);
                var ahead = new List<KeyValuePair<Collider, float>>();
                foreach (var other in solids)
                {
                    Bounds theirs = other.bounds;
                    float gap = sign > 0f ? theirs.min[k] - mine.max[k] : mine.min[k] - theirs.max[k];
                    if (gap < -Contact || gap > step + Contact || !Across(mine, theirs, k)) continue;
                    ahead.Add(new KeyValuePair<Collider, float>(other, gap));
                    step = Mathf.Min(step, Mathf.Max(gap, 0f));
                }
                Vector3 move = Vector3.zero, normal = Vector3.zero;
                move[k] = sign * step;
                normal[k] = -sign;
                transform.position += move;
                foreach (var touched in ahead) if (touched.Value <= step + Contact) Touch(touched.Key, normal, motion, hits);
            }
        }

        // The touched point is the nearest point of the other's box to this box's centre; the normal is the face's.
        void Touch(Collider other, Vector3 normal, Vector3 motion, List<ControllerColliderHit> hits)
        {
            _flags |= normal.y > 0.5f ? CollisionFlags.Below : normal.y < -0.5f ? CollisionFlags.Above : CollisionFlags.Sides;
            hits.Add(new ControllerColliderHit(this, other, other.ClosestPointOnBounds(bounds.center), normal, motion.normalized, motion.magnitude));
        }

        // Whether the boxes overlap on the two axes other than k.
        static bool Across(Bounds mine, Bounds theirs, int k)
        {
            for (int j = 0; j < 3; j++)
                if (j != k && (mine.min[j] >= theirs.max[j] - Contact || mine.max[j] <= theirs.min[j] + Contact)) return false;
            return true;
        }

        Vector3 PushOut(Bounds theirs)
        {
            Bounds mine = bounds;
            Vector3 push = Vector3.zero;
            float depth = float.MaxValue;
            for (int k = 0; k < 3; k++)
            {
                float up = theirs.max[k] - mine.min[k], down = mine.max[k] - theirs.min[k];
                if (up <= Contact || down <= Contact) return Vector3.zero;
                if (up < depth) { depth = up; push = Vector3.zero; push[k] = up; }
                if (down < depth) { depth = down; push = Vector3.zero; push[k] = -down; }
            }
            transform.position += push;
            return push;
        }

        // The enabled colliders of other objects that this one's layer collides with, less those paired with it to ignore.
        IEnumerable<Collider> Others()
        {
            foreach (Object o in EngineLoop.FindObjects(typeof(Collider), false))
            {
                var other = (Collider)o;
                if (other == this || !other.enabled || other.transform.IsChildOf(transform.root)) continue;
                if (!Physics.GetIgnoreLayerCollision(gameObject.layer, other.gameObject.layer) && !Physics.GetIgnoreCollision(this, other)) yield return other;
            }
        }

        void ReportTouches(List<ControllerColliderHit> hits)
        {
            Bounds mine = bounds;
            var triggers = new HashSet<Collider>();
            foreach (var other in Others()) if (other.isTrigger && mine.Intersects(other.bounds)) triggers.Add(other);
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
