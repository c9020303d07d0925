/*
 * Describes the room an encounter needs and places it on a chosen spawn region. A spawner can use
 * FilterCell to drop platform cells, then pass the chosen region to PlaceInRegion, which sets the
 * position first and then the rotation by FaceType.
 */
using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// How much room an encounter needs on a platform and how it faces once placed.
    /// </summary>
    public class SpawnConstraints : MonoBehaviour
    {
        [Tooltip("World size the encounter needs along the platform's X and Z.")]
        public Vector3 MinimumSpawnSize = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// Unmodified matches no case in PlaceInRegion, so the encounter keeps whatever rotation it
        /// already had.
        /// </summary>
        public SpawnFaceType FaceType = SpawnFaceType.Unmodified;
        [Tooltip("Keep off the platform's border cells.")]
        public bool AvoidEdges;
        [Tooltip("Height above its spawn point at which a spawner places the encounter.")]
        public float GroundOffset;

        /// <summary>
        /// Returns true to keep a cell; it drops only edge cells, and only while AvoidEdges is set.
        /// </summary>
        public bool FilterCell(PlatformCellContainer.Cell cell)
        {
            return !(AvoidEdges && cell.IsEdge);
        }

        /// <summary>
        /// Moves the encounter to the centre of the region and turns it by FaceType.
        /// </summary>
        public bool PlaceInRegion(PlatformCellContainer.SpawnRegion region)
        {
            // A null region leaves the transform untouched and reports failure.
            if (region == null)
            {
                return false;
            }
            transform.position = region.WorldCenter;
            switch (FaceType)
            {
                case SpawnFaceType.PlatformRotation:
                    transform.rotation = region.PlatformRotation;
                    break;
                case SpawnFaceType.Forward:
                    // LookRotation keeps world up, so only the direction of the platform's forward
                    // is used and any roll of the platform is dropped.
                    transform.rotation = Quaternion.LookRotation(region.PlatformRotation * Vector3.forward);
                    break;
                case SpawnFaceType.Back:
                    transform.rotation = Quaternion.LookRotation(region.PlatformRotation * Vector3.back);
                    break;
                case SpawnFaceType.RegionLengthwise:
                    transform.rotation = Quaternion.LookRotation(region.Lengthwise);
                    break;
                case SpawnFaceType.RegionCrosswise:
                    // Up crossed with the region's length gives a flat sideways direction: a
                    // lengthwise of (0,0,1) gives (1,0,0), so the encounter faces across the
                    // region.
                    transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.up, region.Lengthwise));
                    break;
            }
            return true;
        }
    }
}
