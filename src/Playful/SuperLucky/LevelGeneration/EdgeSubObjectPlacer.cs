/*
 * Places an object on an unclaimed platform edge cell whose direction meets _desiredEdge by at
 * least _minimumEdgeDot. It falls back to the base placer when the platform has no cell container,
 * no edges or no such cell. The object faces against the edge direction, and success also requires
 * PlatformBox.IsSafe.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    public class EdgeSubObjectPlacer : SubObjectPlacer
    {
        [SerializeField] private float _minEdgeOffset;
        [SerializeField] private float _maxEdgeOffset;
        [SerializeField] private Transform _centerAnchor;
        [SerializeField] private Vector3 _desiredEdge = Vector3.forward;
        [SerializeField] private float _minimumEdgeDot = 0.1f;

        public override bool TryPlacement(GameObject platform)
        {
            var cellContainer = platform.GetComponent<PlatformCellContainer>();
            if (cellContainer == null || cellContainer.Edges.Count == 0)
            {
                return TryFallbackPlacer(platform);
            }
            
            var edgeCandidates = new List<PlatformCellContainer.EdgeInfo>();
            for (int edgeIx = 0; edgeIx < cellContainer.Edges.Count; ++edgeIx)
            {
                var edgeInfo = cellContainer.Edges[edgeIx];
                if (edgeInfo.Cell == null || edgeInfo.Cell.IsClaimed)
                {
                    continue;
                }

                if (Vector3.Dot(edgeInfo.WorldDirection, _desiredEdge) < _minimumEdgeDot)
                {
                    continue;
                }

                edgeCandidates.Add(edgeInfo);
            }

            if (edgeCandidates.Count == 0)
            {
                return TryFallbackPlacer(platform);
            }

            var edge = edgeCandidates.RandomSample();

            var position = edge.WorldPosition;
            if (edge.FindGeometryEdge(out var hit))
            {
                // When the geometry edge is found, the object sits a random offset between
                // _minEdgeOffset and _maxEdgeOffset beyond the hit point; otherwise the cell's
                // edge position is used.
                position = hit.point + edge.WorldDirection * Random.Range(_minEdgeOffset, _maxEdgeOffset);
            }

            var rotation = Quaternion.LookRotation(-edge.WorldDirection);

            if (_centerAnchor != null)
            {
                // With _centerAnchor set, Snap lines up the anchor, rather than the object's
                // pivot, with the chosen position and rotation.
                SnapEdge.Snap(transform, position,rotation, _centerAnchor.position, _centerAnchor.rotation);
            }
            else
            {
                transform.position = position;
                transform.rotation = rotation;
            }

            edge.Cell.Claim();
            return PlatformBox.IsSafe(gameObject, platform);
        }
    }
}
