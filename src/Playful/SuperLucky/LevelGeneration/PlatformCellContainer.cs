using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// A grid of cells over a platform's top, in local space: CellsX by CellsZ cells of CellSize
    /// starting at Origin (the centre of the first cell). Generation claims cells as it puts things on them.
    /// </summary>
    public class PlatformCellContainer : MonoBehaviour
    {
        public class Cell
        {
            public bool IsEdge;
            public Vector3 WorldPosition;
            public bool IsClaimed { get; private set; }

            public void Claim()
            {
                IsClaimed = true;
            }
        }

        /// <summary>
        /// A border cell and the way out of the platform from it.
        /// </summary>
        public class EdgeInfo
        {
            public Cell Cell;
            public Vector3 WorldPosition;
            public Vector3 WorldDirection;
            public float Reach;

            /// <summary>
            /// Casts back from just outside the edge to find where the platform's geometry ends.
            /// </summary>
            public bool FindGeometryEdge(out RaycastHit hit)
            {
                return Physics.Raycast(new Ray(WorldPosition + WorldDirection * Reach, -WorldDirection), out hit, Reach);
            }
        }

        /// <summary>
        /// A free block of cells big enough for something to spawn in.
        /// </summary>
        public class SpawnRegion
        {
            public List<Cell> Cells = new List<Cell>();
            public Vector3 WorldCenter;
            public Quaternion PlatformRotation;
            public Vector3 Lengthwise;

            public void Claim()
            {
                foreach (var cell in Cells)
                {
                    cell.Claim();
                }
            }
        }

        public int CellsX = 4;
        public int CellsZ = 4;
        public float CellSize = 1f;
        public Vector3 Origin;

        private Cell[,] _cells;
        private List<EdgeInfo> _edges;

        public List<EdgeInfo> Edges
        {
            get
            {
                Build();
                return _edges;
            }
        }

        public IEnumerable<Cell> Cells
        {
            get
            {
                Build();
                foreach (var cell in _cells)
                {
                    yield return cell;
                }
            }
        }

        /// <summary>
        /// Lays out the cells at the platform's current place; the platform is expected to stay
        /// where generation put it.
        /// </summary>
        private void Build()
        {
            if (_cells != null)
            {
                return;
            }
            int width = Mathf.Max(0, CellsX);
            int depth = Mathf.Max(0, CellsZ);
            _cells = new Cell[width, depth];
            _edges = new List<EdgeInfo>();
            for (int x = 0; x < width; ++x)
            {
                for (int z = 0; z < depth; ++z)
                {
                    var cell = new Cell
                    {
                        IsEdge = x == 0 || z == 0 || x == width - 1 || z == depth - 1,
                        WorldPosition = transform.TransformPoint(Origin + new Vector3(x, 0f, z) * CellSize)
                    };
                    _cells[x, z] = cell;
                    AddEdge(cell, x == 0, Vector3.left);
                    AddEdge(cell, x == width - 1, Vector3.right);
                    AddEdge(cell, z == 0, Vector3.back);
                    AddEdge(cell, z == depth - 1, Vector3.forward);
                }
            }
        }

        private void AddEdge(Cell cell, bool onBorder, Vector3 localDirection)
        {
            if (!onBorder)
            {
                return;
            }
            var direction = transform.TransformDirection(localDirection);
            _edges.Add(new EdgeInfo
            {
                Cell = cell,
                WorldDirection = direction,
                WorldPosition = cell.WorldPosition + direction * CellSize * 0.5f,
                Reach = CellSize
            });
        }

        /// <summary>
        /// Every block of unclaimed cells at least sizeX by sizeZ (in world units along the
        /// platform's axes) whose cells all pass the filter.
        /// </summary>
        public List<SpawnRegion> GenerateSpawnList(float sizeX, float sizeZ, Func<Cell, bool> filter)
        {
            Build();
            var regions = new List<SpawnRegion>();
            int cellsX = Mathf.Max(1, Mathf.CeilToInt(sizeX / CellSize));
            int cellsZ = Mathf.Max(1, Mathf.CeilToInt(sizeZ / CellSize));
            for (int x = 0; x + cellsX <= _cells.GetLength(0); ++x)
            {
                for (int z = 0; z + cellsZ <= _cells.GetLength(1); ++z)
                {
                    var region = new SpawnRegion
                    {
                        PlatformRotation = transform.rotation,
                        Lengthwise = transform.TransformDirection(cellsX > cellsZ ? Vector3.right : Vector3.forward)
                    };
                    var sum = Vector3.zero;
                    for (int dx = 0; dx < cellsX && region != null; ++dx)
                    {
                        for (int dz = 0; dz < cellsZ; ++dz)
                        {
                            var cell = _cells[x + dx, z + dz];
                            if (cell.IsClaimed || (filter != null && !filter(cell)))
                            {
                                region = null;
                                break;
                            }
                            region.Cells.Add(cell);
                            sum += cell.WorldPosition;
                        }
                    }
                    if (region != null)
                    {
                        region.WorldCenter = sum / region.Cells.Count;
                        regions.Add(region);
                    }
                }
            }
            return regions;
        }

        /// <summary>
        /// Claims the cells that other pieces' boxes cover, so nothing spawns inside them.
        /// </summary>
        public void ClaimOverlappedRegions()
        {
            foreach (var box in FindObjectsOfType<PlatformBox>())
            {
                if (box.transform.root != transform.root)
                {
                    CellClaimer.ClaimCovered(this, box.GetWorldBounds(0f));
                }
            }
        }
    }
}
