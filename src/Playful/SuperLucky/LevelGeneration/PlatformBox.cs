using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// The space a generated piece takes up: a box (Center and Size in local space). Generation
    /// rejects a piece whose boxes overlap the boxes of other pieces.
    /// </summary>
    public class PlatformBox : MonoBehaviour
    {
        public Vector3 Center;
        public Vector3 Size = Vector3.one;

        /// <summary>
        /// The world-space bounds of the box, shrunk by the inset on every side.
        /// </summary>
        public Bounds GetWorldBounds(float inset)
        {
            var bounds = new Bounds(transform.TransformPoint(Center), Vector3.zero);
            for (int corner = 0; corner < 8; ++corner)
            {
                var local = Center + Vector3.Scale(Size * 0.5f, new Vector3((corner & 1) == 0 ? -1 : 1, (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1));
                bounds.Encapsulate(transform.TransformPoint(local));
            }
            bounds.extents = Vector3.Max(Vector3.zero, bounds.extents - Vector3.one * inset);
            return bounds;
        }

        /// <summary>
        /// True when no box of another live piece overlaps this one. Boxes under the same root,
        /// under ignore, or on a piece whose SpawnedObjectMeta was invalidated do not count.
        /// </summary>
        public bool IsSafe(float sizeInset, GameObject ignore = null)
        {
            var bounds = GetWorldBounds(sizeInset);
            foreach (var other in FindObjectsOfType<PlatformBox>())
            {
                if (other == this || other.transform.root == transform.root)
                {
                    continue;
                }
                if (ignore != null && other.transform.IsChildOf(ignore.transform))
                {
                    continue;
                }
                var meta = other.GetComponentInParent<SpawnedObjectMeta>();
                if (meta != null && !meta.IsValid)
                {
                    continue;
                }
                if (bounds.Intersects(other.GetWorldBounds(sizeInset)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when every box of the object is clear of other pieces, the platform it stands on
        /// aside.
        /// </summary>
        public static bool IsSafe(GameObject placed, GameObject platform)
        {
            foreach (var box in placed.GetComponentsInChildren<PlatformBox>())
            {
                if (!box.IsSafe(0.1f, platform))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
