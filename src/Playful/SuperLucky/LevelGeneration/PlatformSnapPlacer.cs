using Playful.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Playables;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// Generation class that uses an attachment algorithm to place platforms in a line while building a level continuously.
    /// </summary>
    public class PlatformSnapPlacer : Element
    {
        [Serializable]
        public class ClutterSet
        {
            public ObjectSet PrefabSet;
            public int Count;
        }

        [Serializable]
        public class PlacementRegion
        {
            public ObjectSet PlatformSet;
            public ObjectSet ThreatSet;
            public ObjectSet JumpSet;
            public List<ClutterSet> Clutter = new List<ClutterSet>();
            public int PlatformCount = 20;
            public int ThreatsToSpawn = 3;
            public float JumpChance = 0.25f;
            public List<GameObject> SpawnedPlatforms = new List<GameObject>();
        }
        
        public List<PlacementRegion> PlacementRegions = new List<PlacementRegion>();
        [Tooltip("Set of objects to use for end caps of branched segments.")]
        public ObjectSet EndCapSet;
        [Tooltip("Set of objects to use as the end of the level.")]
        public ObjectSet EndLevelSet;

        [Tooltip("CURRENTLY UNUSED. Prefab for the checkpoint. This should spawn at the mid point of the level.")]
        public GameObject CheckpointPrefab;
        [Tooltip("Bias direction for building our platforms. For better variance, this value should change as we go through the level, and/or have a slightly randomized forward direction.")]
        public Vector3 ForwardDirection = Vector3.forward;
        [Tooltip("Minimum dot product of the forward vector of a snap point and the ForwardDirection to consider it a good exit.")]
        public float MinimumForwardDot = -0.1f;
        [Tooltip("When snapping arc connectors, this is how much rotation relative to the forward direction that's allowed.")]
        public float RotationArcConstraint = 45.0f;
        [Tooltip("")]
        public bool DoPlacementOnStart = false;
        [Tooltip("How far to inset the box volume size when determining if a platform will overlap others (Prevents boxes flush against each other counting as overlapped).")]
        public float BoxSizeInset = 0.1f;

        [Tooltip("Maximum number of attempts to place objects at a given attach point in a branch before giving up and consuming an iteration.")]
        public int MaxPlacementAttemptsBeforeSkipping = 10;

        [Tooltip("Threshold for rejecting a platform exit (if it's exit position - start position offset dot relative to the our desired direction is below this threshold, the platform will be rejected).")]
        public float HardDotConstraint;
        [Tooltip("Chance when a given branch point is available to create a branch. This should probably be split to a process that happens after the main path is generated so that we can get a good distribution on long levels (if this becomes a problem).")]
        public float ChanceToBranch = 0.25f;
        [Tooltip("Minimum platforms for a branch.")]
        public int MinimumBranchLength = 10;
        [Tooltip("Maximum platforms for a branch.")]
        public int MaximumBranchLength = 20;
        [Tooltip("Maximum number of branches before preventing any more branching.")]
        public int MaximumTotalBranches = 5;
        [Tooltip("The first edge to create a platform from.")]
        public SnapEdge StartingEdge;
        [Tooltip("Seed for the level. If this is 0, a random one will be generated.")]
        public int Seed = 0;
        private int _totalBranches = 0;
        [SerializeField, Tooltip("When all else fails, this object will be placed to get the generator out of a failure case (should be a teleporter with no constraints).")]
        private ObjectSet FailureRecoverySet;
        private List<PlacementBranch> _branches = new List<PlacementBranch>();
        private PlacementRegion _currentRegion;
        private PlacementBranch _currentBranch;
        class PlacementBranch
        {
            public SnapEdge LastEdge;
            /// <summary>
            /// When  this number hits 0, this branch will be removed.
            /// </summary>
            public int LengthRemaining;
            public Vector3 Forward;
            public bool CanBranch;
            public bool IsPrimaryPath;
            public bool WasLastPlatformAJump;
            public List<int> EncounterSpacing = new List<int>();
            public int CurrentEncounterIndex;
            public int CurrentRegionIndex;

            public void CalculateEncounterSpacing(int encounterCount)
            {
                for (int i = 0; i < encounterCount; ++i)
                {
                    // This splits the branch length into encounterCount bands, counted down from
                    // the start. For example, with 3 encounters and LengthRemaining 20, the first
                    // band is 13 to 19 and Range returns 13 to 18. The next band is 7 to 13, and
                    // so on.
                    float min = 1.0f - ((float)(i + 1) / (float)encounterCount);
                    float max = 1.0f - (float)i / (float)encounterCount;
                    int iMin = Mathf.RoundToInt(min * LengthRemaining);
                    int iMax = Mathf.RoundToInt(max * LengthRemaining);
                    // The top is capped at LengthRemaining - 1, so no encounter lands on the very
                    // first platform of the branch.
                    iMax = Mathf.Min(iMax, LengthRemaining - 1);

                    EncounterSpacing.Add(UnityEngine.Random.Range(iMin, iMax));
                }
            }
        }
        
        /// <summary>
        /// Checks all children colliders to see if any overlap with other objects in scene. Returns true if successful, false if any overlap.
        /// </summary>
        bool IsBoxSafe(PlatformBox box, float sizeInset = 0.1f)
        {
            return box.IsSafe(sizeInset, null);
        }
        
        /// <summary>
        /// Snaps a platform in place with another, based on the selected connectors.
        /// </summary>
        /// <param name="go">Platform to place.</param>
        /// <param name="myEdge">Which connector to use for this platform.</param>
        /// <param name="otherEdge">The connector to snap to.</param>
        /// <param name="radiusInset">How much we can inset the box radius when calculating if this object is clipping other levels (helps prevent spruious overlaps).</param>
        bool SnapPlatform(GameObject go, SnapEdge myEdge, SnapEdge otherEdge, float radiusInset = 1.0f)
        {
            if (go == null || myEdge == null || otherEdge == null)
                return false;

            Quaternion newRot;
            // Every random draw here comes from UnityEngine.Random, which Initialize seeds, so
            // adding, removing or reordering any Random call changes the level produced for a
            // given Seed.
            Quaternion otherRot = otherEdge.GetRotation(UnityEngine.Random.value, ForwardDirection, RotationArcConstraint);
            // Do rotation portion of snapping
            if (myEdge.CanBeRotated)
            {
                Quaternion edgeRot = myEdge.GetRotation(UnityEngine.Random.value, ForwardDirection, RotationArcConstraint);
                // Capture the offset of the rotation portion from our platform so we can apply rotation relative to our snap point.
                newRot = Quaternion.Inverse(edgeRot) * go.transform.rotation;

                // Force a 180 for correct orientation when creating our level tile.
                go.transform.rotation = otherRot * Quaternion.AngleAxis(180, Vector3.up) * newRot;
            }
            else
            {
                // We can't fully rotate our platform, but maybe snap our arc.
                if (otherEdge.SnapType == SnapEdge.Type.Arc && !myEdge.IsOtherArcWithinOurArc(-otherEdge.transform.forward, otherEdge.ArcDegrees))
                    return false;
            }


            Vector3 otherSphereCenter;
            Quaternion otherArcForward, otherArcBackward;
            float otherArcSize;
            // First offset uses other edge.
            otherEdge.CalculateArc(out otherSphereCenter, out otherArcForward, out otherArcBackward, out otherArcSize);

            Vector3 edgeSphereCenter;
            Quaternion edgeArcForward, edgeArcBackward;
            float edgeArcSize;
            // Second uses our edge.
            myEdge.CalculateArc(out edgeSphereCenter, out edgeArcForward, out edgeArcBackward, out edgeArcSize);


            // Determine the offset between our current rotation and where the other edge is.
            
            Vector3 rotatedEdgeOffset = otherRot * Vector3.back;

            // If our edge cannot be directly rotated, we have to mimic its constrained direction (this takes into effect it's local behavior).
            if (myEdge.CanBeRotated == false)
                rotatedEdgeOffset = myEdge.ConstrainDirection(otherRot * Vector3.back);

            // Calculate where the sphere center is for the other edge.
            edgeSphereCenter += rotatedEdgeOffset * edgeArcSize;
            // The two arc centres are pushed apart along the same offset by their arc sizes, so
            // after moving the platform by the difference the two spheres meet at the joint.
            otherSphereCenter -= rotatedEdgeOffset * otherArcSize;

            // Final offset to apply.
            Vector3 offset = otherSphereCenter - edgeSphereCenter;

            // No need to slerp since it should already be aligned or constrained.
            go.transform.position += offset;

            // Check any collider volumes from this platform if they are overlapped by something else.
            PlatformBox[] boxes = go.GetComponentsInChildren<PlatformBox>();
            Vector3 myCubeRadius = myEdge.CubeRadius + otherEdge.CubeRadius;
            // Inset so we dont' have issues with boxes being flush against each other counting.
            if (myCubeRadius.x > 0.0f)
                myCubeRadius.x -= radiusInset;
            if (myCubeRadius.y > 0.0f)
                myCubeRadius.y -= radiusInset;
            if (myCubeRadius.z > 0.0f)
                myCubeRadius.z -= radiusInset;
            // Any single overlapping box rejects the whole platform; the caller then invalidates
            // and destroys the instance.
            for (int i = 0; i < boxes.Length; ++i)
            {
                PlatformBox b = boxes[i];
                if (IsBoxSafe(b, 0.1f) == false)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Tries to pick two random edge snap points from a given platform.
        /// </summary>
        /// <returns>True if successful in picking valid snap points from a random platform (no guarantee of success and may require multiple iterations).</returns>
        bool PickEdges(GameObject go, PlacementBranch branch, out SnapEdge desiredAttachment, out SnapEdge endDirection)
        {
            // Using last platform, try to find an edge on our new platform that we can use.
            SnapEdge prevPlatformEdge = branch.LastEdge;
            Vector3 forward = branch.Forward;

            // Edges are gathered from all children, so a platform needs at least two SnapEdge
            // components: one entrance and one exit.
            SnapEdge[] edges = go.GetComponentsInChildren<SnapEdge>();
            // We are expecting two edges at least.
            if (edges.Length < 2)
            {
                desiredAttachment = null;
                endDirection = null;
                return false;
            }
            // Build a list of valid snap points for our incoming platform.
            List<SnapEdge> entrances = new List<SnapEdge>();
            for (int i = 0; i < edges.Length; ++i)
            {
                SnapEdge e = edges[i];
                // Determine if this snap point is valid for connecting to the last platform.
                if (!e.CanSnapTo(prevPlatformEdge))
                    continue;
                if (!e.CanBeEntrance)
                    continue;

                entrances.Add(e);
            }

            // We require at least edge for an entrance or this platform is no good (later additions will probably have more complicated connection offsets we'll construct with).
            if (entrances.Count > 0)
                desiredAttachment = entrances.RandomSample();
            else
            {
                desiredAttachment = null;
                endDirection = null;
                return false;
            }

            // Calculate the desired exit rotation relative to what we are connecting to. Used to try and bias the natural forward direction of our platform running in the biased forward direction.
            Quaternion desiredExitRot = Quaternion.Inverse(desiredAttachment.transform.rotation) * prevPlatformEdge.transform.rotation * Quaternion.AngleAxis(180.0f, Vector3.up);

            List<SnapEdge> exits = new List<SnapEdge>();
            endDirection = null;
            // Build a list of all valid snap points for our exit point (player movement towards forward).
            for (int i = 0; i < edges.Length; ++i)
            {
                SnapEdge e = edges[i];
                if (e == desiredAttachment)
                    continue;
                if (!e.CanBeExit)
                    continue;

                // An exit is kept only when its constrained direction has a dot product with the
                // branch forward above MinimumForwardDot. With the default of -0.1, exits pointing
                // slightly backward still pass.
                if (Vector3.Dot(e.ConstrainDirection(forward, desiredExitRot), forward) > MinimumForwardDot)
                    exits.Add(e);
            }
            // No branching outs means we end the path here (last edge of the platform set is an end cap).
            if (exits.Count == 0)
            {
                // When no exit points forward enough, the last exit-capable edge in child order is
                // used, whatever its direction.
                for (int i = 0; i < edges.Length; ++i)
                {
                    SnapEdge e = edges[i];
                    if (e == desiredAttachment)
                        continue;
                    if (!e.CanBeExit)
                        continue;
                    endDirection = e;
                }
                if (endDirection == null)
                    return false;
            }
            else
            {
                endDirection = exits.RandomSample();
                // Only branches with CanBranch may split, and every new branch is created with
                // CanBranch false, so side paths never branch again. The global count also stops
                // at MaximumTotalBranches.
                if (branch.CanBranch && exits.Count > 1 && _totalBranches < MaximumTotalBranches && UnityEngine.Random.value < ChanceToBranch)
                {
                    exits.Remove(endDirection);
                    _totalBranches++;
                    SnapEdge alternateEndDirection = exits.RandomSample();

                    PlacementBranch newBranch = new PlacementBranch
                    {
                        CanBranch = false,
                        LengthRemaining = UnityEngine.Random.Range(MinimumBranchLength, MaximumBranchLength),
                        LastEdge = alternateEndDirection,
                        Forward = alternateEndDirection.transform.forward
                    };
                    _branches.Add(newBranch);
                }
            }

            return true;
        }

        private bool DoCellPlacement(PlatformCellContainer cellContainer, GameObject prefab, PlacementRegion region)
        {
            // These defaults are never used to place anything, because a prefab without
            // SpawnConstraints always returns false.
            float minCellSizeX = 3.0f;
            float minCellSizeZ = 3.0f;

            SpawnConstraints threatConstraint = prefab.GetComponent<SpawnConstraints>();
            if (threatConstraint != null)
            {
                minCellSizeX = threatConstraint.MinimumSpawnSize.x;
                minCellSizeZ = threatConstraint.MinimumSpawnSize.z;
                List<PlatformCellContainer.SpawnRegion> regions = cellContainer.GenerateSpawnList(minCellSizeX, minCellSizeZ, threatConstraint.FilterCell);
                if (regions.Count == 0)
                    return false;

                GameObject threat = Instantiate(prefab);
                SpawnedObjectMeta meta = threat.EnsureComponent<SpawnedObjectMeta>();
                meta.SetRegion(region);
                SpawnConstraints sc = threat.GetComponent<SpawnConstraints>();

                PlatformCellContainer.SpawnRegion rs = regions.RandomSample();
                sc.PlaceInRegion(rs);
                // The region is claimed so that later threats and clutter on the same container do
                // not reuse it.
                rs.Claim();
                CellClaimer.ClaimObject(threat, cellContainer);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Forces the level generation to place platforms. Should be paired with setting DoPlacementOnStart to false if done at runtime.
        /// </summary>
        public void DoPlacement()
        {
            Initialize();
            DoPlatformPlacement();
        }

        public void AddPlatformToCurrentRegion(GameObject platform)
        {
            if (platform != null && _currentRegion != null)
                _currentRegion.SpawnedPlatforms.Add(platform);
        }
        /// <summary>
        /// Consumes a platform message so that derived classes can use this message to let us know a distinct piece of platform was placed outside of the platform call (i.e. directional objects pointing incorrectly).
        /// </summary>
        public void ConsumeSinglePlacement()
        {
            if (_currentBranch != null && _currentBranch.LengthRemaining > 0)
                _currentBranch.LengthRemaining--;
        }

        /// <summary>
        /// Main logic to build our level (from platform placement).
        /// </summary>
        private void DoPlatformPlacement()
        {
            if (StartingEdge == null)
                return;

            // PlacementRegions must contain at least one region before placement starts.
            PlacementRegion startRegion = PlacementRegions[0];
            PlacementBranch startBranch = new PlacementBranch
            {
                LastEdge = StartingEdge,
                LengthRemaining = startRegion.PlatformCount,
                Forward = ForwardDirection,
                CanBranch = true,
                IsPrimaryPath = true
            };
            startBranch.CalculateEncounterSpacing(startRegion.ThreatsToSpawn);
            // The root of the starting edge counts as the first platform of region 0, so it can
            // take threats and clutter like any generated platform.
            startRegion.SpawnedPlatforms.Add(StartingEdge.transform.root.gameObject);
            _branches.Add(startBranch);

            while(_branches.Count > 0)
            {
                // The loop iterates backward so that RemoveAt(i) does not shift branches not yet
                // visited. Branches appended by PickEdges during this pass are handled on the next
                // pass of the while loop.
                for (int i = _branches.Count - 1; i >= 0; --i)
                {
                    _currentBranch = _branches[i];
                    // The index is clamped, so a branch whose region index is past the end keeps
                    // using the last region.
                    _currentRegion = PlacementRegions[Mathf.Clamp(_currentBranch.CurrentRegionIndex, 0, PlacementRegions.Count - 1)];
                    ObjectSet set = _currentRegion.PlatformSet;

                    // Jumps never follow another jump. They are also kept off the first platform
                    // of a region and off the platform before the end.
                    if (_currentBranch.WasLastPlatformAJump)
                        _currentBranch.WasLastPlatformAJump = false;
                    else if(_currentRegion.JumpSet != null 
                        && _currentBranch.LengthRemaining < _currentRegion.PlatformCount
                        && _currentBranch.LengthRemaining > 1
                        && UnityEngine.Random.value <= _currentRegion.JumpChance)
                    {
                        _currentBranch.WasLastPlatformAJump = true;
                        set = _currentRegion.JumpSet;
                    }

                    if (_currentBranch.CurrentEncounterIndex < _currentBranch.EncounterSpacing.Count
                        && _currentBranch.CurrentEncounterIndex < _currentRegion.ThreatsToSpawn
                        && _currentRegion.ThreatSet != null)
                    {
                        int distance = _currentBranch.EncounterSpacing[_currentBranch.CurrentEncounterIndex];
                        // LengthRemaining counts down, so an encounter fires once the remaining
                        // length reaches its spacing value. If placement fails, the index is not
                        // advanced and the encounter is retried on the next platform.
                        if (_currentBranch.LengthRemaining <= distance)
                        {
                            // The threat goes on the platform that owns LastEdge, which is the
                            // most recently placed one.
                            PlatformCellContainer container = _currentBranch.LastEdge.FindComponentUpwards<PlatformCellContainer>();
                            if (container != null)
                            {
                                GameObject platformPrefab = _currentRegion.ThreatSet.GetPrefab();
                                if (platformPrefab != null)
                                {
                                    bool success = DoCellPlacement(container, platformPrefab, _currentRegion);
                                    if (success)
                                        _currentBranch.CurrentEncounterIndex++;
                                }
                            }
                        }
                    }

                    if (set != null)
                        DoSinglePlacement(_currentBranch, set);


                    // DoSinglePlacement already decremented the length, so a branch reaches this
                    // point right after its last regular platform.
                    if (_currentBranch.LengthRemaining <= 0)
                    {
                        bool removeThis = true;

                        if (_currentBranch.IsPrimaryPath)
                        {
                            // Only the primary path moves on to the next region. It continues from
                            // the same LastEdge with the new region's length and encounters.
                            if (_currentBranch.CurrentRegionIndex < PlacementRegions.Count - 1)
                            {
                                _currentBranch.CurrentRegionIndex++;
                                PlacementRegion nextRegion = PlacementRegions[_currentBranch.CurrentRegionIndex];
                                _currentBranch.LengthRemaining = nextRegion.PlatformCount;
                                _currentBranch.CurrentEncounterIndex = 0;
                                _currentBranch.EncounterSpacing.Clear();
                                _currentBranch.CalculateEncounterSpacing(nextRegion.ThreatsToSpawn);
                                removeThis = false;
                            }
                            else
                                DoSinglePlacement(_currentBranch, EndLevelSet);
                        }
                        else
                            DoSinglePlacement(_currentBranch, EndCapSet);

                        if (removeThis)
                             _branches.RemoveAt(i);
                    }
                }
            }

            // Overlapped cells are claimed only after every platform exists, because later
            // platforms can overlap earlier ones.
            for(int i = 0; i < PlacementRegions.Count; ++i)
            {
                PlacementRegion region = PlacementRegions[i];
                for(int j = 0; j < region.SpawnedPlatforms.Count; ++j)
                {
                    GameObject platform = region.SpawnedPlatforms[j];
                    if (platform == null)
                        continue;
                    PlatformCellContainer cellContainer = platform.GetComponent<PlatformCellContainer>();
                    if(cellContainer != null)
                    {
                        cellContainer.ClaimOverlappedRegions();
                    }
                }
            }
        }

        public void DoClutterPlacement()
        {
            for(int j = 0; j < PlacementRegions.Count; ++j)
            {
                PlacementRegion region = PlacementRegions[j];
                if (region.SpawnedPlatforms.Count == 0)
                    continue;

                for (int i = 0; i < region.Clutter.Count; ++i)
                {
                    ClutterSet setToSpawn = region.Clutter[i];

                    if (setToSpawn.Count == 0)
                        continue;

                    int spawns = 0;
                    // Clutter is spread over equal slots of platforms. For example, 10 platforms
                    // and 4 items give an interval of 2.5, so item n lands at the floor of a
                    // random point in [2.5n, 2.5(n+1)).
                    float interval = (float)region.SpawnedPlatforms.Count / (float)setToSpawn.Count;
                    int next = Mathf.FloorToInt(UnityEngine.Random.Range(0.0f, interval));
                    for (int k = 0; k < region.SpawnedPlatforms.Count; ++k)
                    {
                        GameObject platform = region.SpawnedPlatforms[k];
                        if (platform == null)
                            continue;
                        PlatformCellContainer cellContainer = platform.GetComponent<PlatformCellContainer>();
                        if (cellContainer == null)
                            continue;
                        if (setToSpawn.PrefabSet == null)
                            continue;
                        // We're at or passed our spawn point for this platform.
                        while (k >= next && spawns < setToSpawn.Count)
                        {
                            DoCellPlacement(cellContainer, setToSpawn.PrefabSet.GetPrefab(), region);
                            spawns++;
                            next = Mathf.FloorToInt(UnityEngine.Random.Range(interval * spawns, interval * (spawns + 1)));
                        }

                        if (spawns >= setToSpawn.Count)
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Executes attaching a given set of platform set objects to the current level being generated from the main entry point edges. This behaves the same for a main level platform (could be guaranteed part of game),
        /// as it would for a potential melee room.
        /// </summary>
        bool DoSinglePlacement(PlacementBranch branch, ObjectSet set, bool ignoreHardDirectionConstraint = false)
        {
            if (set == null)
                return false;
            // Keep track that we have spawned an attempted object.
            branch.LengthRemaining--;
            // A given attachment point might fail placement for a number of reasons, so we have a maximum amount we'll try.
            for (int i = 0; i < MaxPlacementAttemptsBeforeSkipping; ++i)
            {
                GameObject platformPrefab = set.GetPrefab();
                if (platformPrefab == null)
                    continue;
                GameObject newPlatform = Instantiate(platformPrefab);
                SpawnedObjectMeta newPlatformMeta = newPlatform.EnsureComponent<SpawnedObjectMeta>();

                PlacementRegion region = null;
                // The check runs after the decrement, so a region's final platform has no region
                // here. It is tracked in the last region instead.
                if (branch.LengthRemaining > 0 && branch.CurrentRegionIndex >= 0 && branch.CurrentRegionIndex < PlacementRegions.Count)
                {
                    region = PlacementRegions[branch.CurrentRegionIndex];
                    newPlatformMeta.SetRegion(region);
                }
                SnapEdge desiredAttachment, endDirection;

                Wonkifier w = newPlatform.GetComponent<Wonkifier>();
                // The pre-placement pass runs before the edges are read and snapped.
                if(w != null)
                    w.Wonkify(Wonkifier.WonkPhase.PrePlacement);
                if (PickEdges(newPlatform, branch, out desiredAttachment, out endDirection) && SnapPlatform(newPlatform, desiredAttachment, branch.LastEdge))
                {
                    if(!ignoreHardDirectionConstraint)
                    {
                        // Check if the exit point is roughly the a correct position in the direction we are going.
                        if(Vector3.Dot((endDirection.transform.position - desiredAttachment.transform.position).normalized, ForwardDirection) < HardDotConstraint)
                        {
                            newPlatformMeta.Invalidate();
                            Destroy(newPlatform);
                            continue;
                        }
                    }

                    branch.LastEdge = endDirection;
                    SpawnedObjectMeta meta = newPlatform.EnsureComponent<SpawnedObjectMeta>();
                    // Snapping was successful, lets finalize the information about our final transform on the platform.
                    meta.StartConnector = desiredAttachment.transform;
                    meta.EndConnector = endDirection.transform;
                    // Check if this platform has any sub-placement object sets that should be placed as part of its self-contained set (rare, might be removed in the future).
                    try
                    {
                        SubPlatformPlacer pp = newPlatform.GetComponent<SubPlatformPlacer>();
                        if (pp != null)
                            pp.TryPlacement(this, desiredAttachment, endDirection);
                    }
                    catch(Exception e)
                    {
                        Playful.Unity.Debug.DebugPlayful.LogException(e);
                    }

                    if (w != null)
                        w.Wonkify(Wonkifier.WonkPhase.PostPlacement);
                    // Track the platform for future tracking/use when placing cravings.
                    if (region != null)
                    { 
                        region.SpawnedPlatforms.Add(newPlatform);
                    } else
                    {
                        // Track it for the last region.
                        PlacementRegion r = PlacementRegions[PlacementRegions.Count - 1];
                        r.SpawnedPlatforms.Add(newPlatform);
                    }

                    return true;
                }

                newPlatformMeta.Invalidate();
                Destroy(newPlatform);
            }
            // With all attempts at placing this object failed, we need to attempt one final fall back option: A teleporter that has no constraints.
            if(FailureRecoverySet != null && set != FailureRecoverySet)
            {
                return DoSinglePlacement(branch, FailureRecoverySet, ignoreHardDirectionConstraint: true);
            }
            // We failed to place anything, so level generation continues with one less path placement available.
            return false;
        }

        /// <summary>
        /// Validation of inputs.
        /// </summary>
        void Initialize()
        {
            ObjectSet.Prepare(ref FailureRecoverySet);
            foreach(PlacementRegion region in PlacementRegions)
            {
                ObjectSet.Prepare(ref region.PlatformSet);
                ObjectSet.Prepare(ref region.ThreatSet);
                ObjectSet.Prepare(ref region.JumpSet);
                foreach (ClutterSet itemToSpawn in region.Clutter)
                {
                    ObjectSet.Prepare(ref itemToSpawn.PrefabSet);
                }
            }
            ObjectSet.Prepare(ref EndCapSet);
            ObjectSet.Prepare(ref EndLevelSet);

            // Auto pick a random one if we have a zero seed.
            if (Seed == 0)
                Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            UnityEngine.Random.InitState(Seed);
        }

        public static bool IsFirstTime = true;

        void Start()
        {
            // IsFirstTime is static and survives the scene load. The first Start reloads the level
            // scene, and only the reloaded instance runs placement.
            if(IsFirstTime)
            {
                IsFirstTime = false;
                UnityEngine.SceneManagement.SceneManager.LoadScene(Global.GameScenesInterface.LoadedLevelIndex);
            }
            if (DoPlacementOnStart && IsFirstTime == false)
                DoPlacement();
        }
    }
}
