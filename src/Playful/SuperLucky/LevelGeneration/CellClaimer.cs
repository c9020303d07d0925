using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// Marks the cells of a platform that a placed object stands on.
    /// </summary>
    public static class CellClaimer
    {
        /// <summary>
        /// Claims the cells under the object's boxes, or the cell under the object itself when it
        /// has no box.
        /// </summary>
        public static void ClaimObject(GameObject placed, PlatformCellContainer container)
        {
            if (placed == null || container == null)
            {
                return;
            }
            var boxes = placed.GetComponentsInChildren<PlatformBox>();
            foreach (var box in boxes)
            {
                ClaimCovered(container, box.GetWorldBounds(0f));
            }
            if (boxes.Length == 0)
            {
                ClaimCovered(container, new Bounds(placed.transform.position, Vector3.one * container.CellSize));
            }
        }

        /// <summary>
        /// Claims the cells whose centres lie within the bounds, seen from above.
        /// </summary>
        public static void ClaimCovered(PlatformCellContainer container, Bounds bounds)
        {
            foreach (var cell in container.Cells)
            {
                var p = cell.WorldPosition;
                if (p.x >= bounds.min.x && p.x <= bounds.max.x && p.z >= bounds.min.z && p.z <= bounds.max.z)
                {
                    cell.Claim();
                }
            }
        }
    }
}
