// Stand-in for UnityEngine.Physics: gravity and the layer/collider ignore tables are kept (no solver); casts and overlap
// queries test the world-space bounds of the enabled colliders in the world.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = -5;
        public const int IgnoreRaycastLayer = 4;

        static readonly bool[,] _ignoredLayers = new bool[32, 32];
        static readonly HashSet<(Collider, Collider)> _ignoredPairs = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // ---- casts: by the colliders' world-space bounds, nearest hit first ----

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>
        /// Hits come back sorted nearest first, whereas Unity gives RaycastAll results in no set
        /// order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        static bool First(RaycastHit[] hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        // The ray, or the sphere swept along it, against each collider's bounds (grown by the radius): it enters where
        // the last of the three slabs is entered. A collider the cast starts inside is not hit, as in Unity.
        static RaycastHit[] Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return hits.ToArray();
            foreach (Collider c in Overlapping(b => true, layerMask, triggers))
                if (Hit(c, origin, radius, dir, maxDistance, out RaycastHit hit)) hits.Add(hit);
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }

        // One collider's bounds against the cast of unit direction dir (Collider.Raycast tests its own this way).
        internal static bool Hit(Collider c, Vector3 origin, float radius, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Bounds b = c.bounds;
            b.extents += Vector3.one * radius;
            float enter = Mathf.NegativeInfinity, exit = maxDistance;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (dir[i] == 0f)
                {
                    if (origin[i] < b.min[i] || origin[i] > b.max[i]) exit = -1f;
                    continue;
                }
                float near = ((dir[i] > 0f ? b.min[i] : b.max[i]) - origin[i]) / dir[i];
                float far = ((dir[i] > 0f ? b.max[i] : b.min[i]) - origin[i]) / dir[i];
                if (near > enter) { enter = near; axis = i; }
                exit = Mathf.Min(exit, far);
            }
            if (enter < 0f || enter > exit) return false;
            Vector3 normal = Vector3.zero;
            // The normal is that of the face of the grown bounds entered last, so it always points
            // along one world axis, unlike Unity, which gives the normal of the collider's own
            // surface.
            normal[axis] = dir[axis] > 0f ? -1f : 1f;
            hit = new RaycastHit { point = origin + dir * enter - normal * radius, normal = normal, distance = enter, collider = c };
            return true;
        }

        /// <summary>
        /// This stub always reports no overlap, with a zero direction and distance, whereas Unity
        /// computes how deep two overlapping colliders at the given poses intersect and in which
        /// direction they separate.
        /// </summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            return false;
        }

        // ---- overlaps: by the colliders' world-space bounds ----

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlapping(b => SqrDistance(b, position) <= radius * radius, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        }

        // A capsule is the points within radius of the segment point0-point1.
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlapping(b =>
            {
                // Only nine points along the segment are tested, each as a sphere of the radius,
                // whereas Unity tests the whole capsule. With point0 and point1 8 apart and radius
                // 0.5, the samples are 1 apart, so a small box 0.45 off the axis halfway between
                // two samples lies about 0.67 from both and is missed.
                for (int i = 0; i <= 8; i++)
                    if (SqrDistance(b, Vector3.Lerp(point0, point1, i / 8f)) <= radius * radius) return true;
                return false;
            }, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapCapsule(point0, point1, radius, layerMask, queryTriggerInteraction), results);
        }

        // The box's axis-aligned hull is tested.
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(center + orientation * new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x, (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z));
            return Fill(Overlapping(b => b.Intersects(box), layerMask, queryTriggerInteraction).ToArray(), results);
        }

        static float SqrDistance(Bounds b, Vector3 point)
        {
            return (Vector3.Max(b.min, Vector3.Min(b.max, point)) - point).sqrMagnitude;
        }

        static bool? _queriesHitTriggers;

        // Whether a query left at UseGlobal sees trigger colliders: as the project's physics settings (Data/Physics.txt,
        // "name value" a line) set it, else Unity's default, true.
        public static bool queriesHitTriggers
        {
            get
            {
                if (_queriesHitTriggers == null)
                {
                    bool hit = true;
                    foreach (var parts in Application.SettingLines("Physics.txt"))
                        if (parts[0] == "queriesHitTriggers" && bool.TryParse(parts[1], out bool value)) hit = value;
                    _queriesHitTriggers = hit;
                }
                return _queriesHitTriggers.Value;
            }
            set { _queriesHitTriggers = value; }
        }

        static List<Collider> Overlapping(System.Func<Bounds, bool> test, int layerMask, QueryTriggerInteraction triggers)
        {
            var found = new List<Collider>();
            foreach (Object o in EngineLoop.FindObjects(typeof(Collider), false))
            {
                var c = (Collider)o;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && (triggers == QueryTriggerInteraction.Ignore || triggers == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers)) continue;
                if (test(c.bounds)) found.Add(c);
            }
            return found;
        }

        static int Fill<T>(T[] found, T[] results)
        {
            int n = Mathf.Min(found.Length, results.Length);
            System.Array.Copy(found, results, n);
            return n;
        }

        // ---- what collides with what ----

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return;
            _ignoredLayers[layer1, layer2] = ignore;
            _ignoredLayers[layer2, layer1] = ignore;
        }

        // A layer number outside 0..31 (an unknown layer name) collides with everything.
        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return false;
            return _ignoredLayers[layer1, layer2];
        }

        // The pair no longer collides, either way round; false takes it back.
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { _ignoredPairs.Add((collider1, collider2)); _ignoredPairs.Add((collider2, collider1)); }
            else { _ignoredPairs.Remove((collider1, collider2)); _ignoredPairs.Remove((collider2, collider1)); }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return _ignoredPairs.Contains((collider1, collider2));
        }

        /// <summary>
        /// This does nothing here, whereas Unity applies pending Transform changes to the physics
        /// scene.
        /// </summary>
        public static void SyncTransforms() { }
    }
}
