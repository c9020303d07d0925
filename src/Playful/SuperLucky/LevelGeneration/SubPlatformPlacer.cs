using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// Places further pieces from a set at anchors of a platform once the platform is snapped.
    /// </summary>
    public class SubPlatformPlacer : MonoBehaviour
    {
        public ObjectSet Set;
        public List<Transform> Anchors = new List<Transform>();

        /// <summary>
        /// The placer, when given, tracks each piece in its current region.
        /// </summary>
        public void TryPlacement(PlatformSnapPlacer placer, SnapEdge entrance, SnapEdge exit)
        {
            if (Set == null)
            {
                return;
            }
            foreach (var anchor in Anchors)
            {
                var prefab = anchor != null ? Set.GetPrefab() : null;
                if (prefab == null)
                {
                    continue;
                }
                var piece = Instantiate(prefab, anchor.position, anchor.rotation, transform);
                if (placer != null)
                {
                    placer.AddPlatformToCurrentRegion(piece);
                }
            }
        }
    }
}
