/*
 * Hides and shows static scene content by distance from the camera, using a grid of cubic cells
 * nested across five depths where each depth halves the cell edge. BuildCells sorts every eligible
 * renderer into a cell whose depth follows from the renderer's size or its LodSettings, and
 * creates parent cells up to depth 0 as it goes. Each LateUpdate walks a budgeted slice of the
 * top-level cells, descends only into cells within range, and queues fade or activation work for
 * cells whose state flips. Queued work drains in small batches per frame, or in large instant
 * batches while a screen fade covers a detected camera jump.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Playful.Core;
using Playful.Core.Pool;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Playful.SuperLucky.Utilities
{
    /// <summary>
    /// Awake overwrites Instance, so only one instance is expected; renderer work units use
    /// Instance as their fade owner.
    /// </summary>
    public class GlobalLod : MonoBehaviour
    {
        #region Constants

        // the suffix that engine appends to objects that are duplicated during runtime.
        private const string CloneName = "(Clone)";

        /// <summary>
        /// BuildCells logs an error when the initial build takes longer than this many
        /// milliseconds.
        /// </summary>
        public const int BuildTimeErrorMs = 2000;

        /// <summary>
        /// Edge length of a depth-0 cell; each deeper level shifts it right by one bit, giving 64,
        /// 32, 16, 8 and 4 units for depths 0 to 4.
        /// </summary>
        public const int TopLevelCellSize = 64;

        /// <summary>
        /// A camera move longer than this between two evaluations counts as a cut and triggers the
        /// covering screen fade.
        /// </summary>
        public const float CameraSingleFrameDistanceForTeleport = 20;
        public const float HasCutsceneDistanceMultiplier = 2;

        /// <summary>
        /// Squared once so the per-frame check can compare against sqrMagnitude without a square
        /// root: 20 × 20 = 400.
        /// </summary>
        private const float _distanceForTeleportSqr =
            CameraSingleFrameDistanceForTeleport * CameraSingleFrameDistanceForTeleport;

        #endregion

        #region Public Variables

        /// <summary>
        /// Activation radius per cell depth, from the coarsest cells at index 0 to the finest;
        /// ShouldCellBeActive clamps deeper depths to the last entry.
        /// </summary>
        public static readonly float[] DefaultDistances = new[] {550, 350, 200, 100, 60f};

        /// <summary>
        /// Used instead of the normal table while any cutscene is active; every entry is twice its
        /// counterpart.
        /// </summary>
        public static readonly float[] DefaultDistancesCutscene = new[] {1100, 700, 400, 200, 120f};

        /// <summary>
        /// Size thresholds that pick a renderer's depth: a renderer lands at the highest index
        /// whose threshold still exceeds the largest extent of its bounds.
        /// </summary>
        public static readonly float[] Sizes = new[] {24, 12, 6, 3, 1f};

        /// <summary>
        /// InitializeNewScene replaces this for each scene; its length also turns depthFromEnd into
        /// a depth in AddRenderers and AddSmallObject.
        /// </summary>
        public float[] ActiveDistances = DefaultDistances;

        public float[] ActiveDistancesCutscene = DefaultDistancesCutscene;

        #endregion

        #region Config

        /// <summary>
        /// Skinned renderers without LodSettings are never placed deeper than this, so they use the
        /// depth-3 distance (100 by default) rather than the finest one.
        /// </summary>
        private static readonly int MaxDepthForSkinnedMeshRenderers = 3;

        #endregion

        #region Work

        /// <summary>
        /// Pooled record of one pending state change: State true means show, false means hide, and
        /// Instant skips the fade.
        /// </summary>
        private abstract class WorkUnit
        {
            public bool State;

            public bool Instant;

            public abstract UnityEngine.Object GetObject();

            public abstract void SetObject(UnityEngine.Object obj);

            /// <summary>
            /// Given to the pool as its reset callback, so released units drop their object
            /// reference.
            /// </summary>
            public static void Reset(WorkUnit workUnit)
            {
                workUnit.ResetInternal();
            }

            public abstract void Process(bool instantOverride = false);

            protected abstract void ResetInternal();

            public abstract bool IsValid();
        }

        private class WorkUnitRenderer : WorkUnit
        {
            public Renderer Renderer;

            public override UnityEngine.Object GetObject()
            {
                return Renderer;
            }

            public override void SetObject(UnityEngine.Object obj)
            {
                Renderer = obj as Renderer;
            }

            public static WorkUnitRenderer Create()
            {
                return new WorkUnitRenderer();
            }

            /// <summary>
            /// Showing releases this system's fade-out request on the renderer, and hiding requests
            /// one. The fade owner is the singleton Instance, so Awake must have run. Only Instant
            /// is read here; instantOverride is not.
            /// </summary>
            public override void Process(bool instantOverride)
            {
                if (State)
                {
                    MaterialFadeUtility.ReleaseFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject,
                        Instance, Renderer, Instant);
                }
                else
                {
                    MaterialFadeUtility.RequestFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject, Instance,
                        Renderer, 0, Instant);
                }
            }

            protected override void ResetInternal()
            {
                Renderer = null;
            }

            public override bool IsValid()
            {
                return Renderer != null;
            }
        }

        private class WorkUnitGameObject : WorkUnit
        {
            public GameObject GameObject;

            public override UnityEngine.Object GetObject()
            {
                return GameObject;
            }

            public override void SetObject(UnityEngine.Object obj)
            {
                GameObject = obj as GameObject;
            }

            public static WorkUnit Create()
            {
                return new WorkUnitGameObject();
            }

            /// <summary>
            /// Objects that carry DisableOutsideOfLongRange are toggled through it, and there
            /// instantOverride can force an immediate change; other objects go straight through
            /// SetActive.
            /// </summary>
            public override void Process(bool instantOverride)
            {
                if (GameObject == null)
                {
                    return;
                }

                var disable = GameObject.GetComponent<DisableOutsideOfLongRange>();

                if (disable != null)
                {
                    disable.SetActive(State, instantOverride ? true : Instant);
                }
                else
                {
                    GameObject.SetActive(State);
                }
            }

            protected override void ResetInternal()
            {
                GameObject = null;
            }

            public override bool IsValid()
            {
                return GameObject != null;
            }
        }

        /// <summary>
        /// Per-frame work limits; the Jumbo counts apply while the screen is faded after a camera
        /// cut.
        /// </summary>
        private const int numRenderersToProcessPerFrame = 30;
        private const int numRenderersToProcessPerFrameJumbo = 100;

        private const int numGameObjectsToProcessPerFrame = 2;
        private const int numGameObjectsToProcessPerFrameJumbo = 50;

        /// <summary>
        /// Pooled FIFO queue of work units for one kind of object, holding at most one pending unit
        /// per object.
        /// </summary>
        private class WorkPoolContainer
        {
            private int _numToProcessPerFrame;
            private int _numToProcessPerFrameJumbo;

            private ObjectPool<WorkUnit> _pool;

            private List<WorkUnit> _workQueue;

            public WorkPoolContainer(Func<WorkUnit> create,
                Action<WorkUnit> reset,
                int numToProcessPerFrame,
                int numToProcessPerFrameJumbo)
            {
                // The pool and the queue are presized to the renderer jumbo count (100) in both
                // containers.
                _pool = new ObjectPool<WorkUnit>(create, reset, numRenderersToProcessPerFrameJumbo);
                _workQueue = new List<WorkUnit>(numRenderersToProcessPerFrameJumbo);
                _numToProcessPerFrame = numToProcessPerFrame;
                _numToProcessPerFrameJumbo = numToProcessPerFrameJumbo;
            }

            public int NumRemainingWork => _workQueue?.Count ?? 0;

            /// <summary>
            /// Dequeues up to the normal or jumbo limit, runs each valid unit and returns every
            /// dequeued unit to the pool. numProcessed counts dequeues, not successful runs.
            /// </summary>
            public void ProcessWork(out int numProcessed, out int numRemaining, bool doJumboProcess = false,
                bool instantOverride = false)
            {
                int maxToProcess = doJumboProcess ? _numToProcessPerFrameJumbo : _numToProcessPerFrame;

                numProcessed = 0;

                for (int i = 0; i < maxToProcess; ++i)
                {
                    if (_workQueue.Count <= 0)
                    {
                        break;
                    }

                    var work = DequeueWorkUnit();

                    if (work != null && work.IsValid())
                    {
                        work.Process(instantOverride);
                    }

                    _pool.ReleaseObject(work);
                    numProcessed++;
                }

                numRemaining = _workQueue.Count;
            }

            /// <summary>
            /// Returns the unit now queued for obj, or null when obj is null or an identical
            /// request is already pending.
            /// </summary>
            public WorkUnit EnqueueWork(UnityEngine.Object obj, bool state, bool instant)
            {
                if (obj == null)
                {
                    return null;
                }

                WorkUnit workUnit;

                int foundWorkUnitIndex = -1;

                // start from the back of the queue as ultimately we only need to produce output for the last work
                // unit added to the queue. if we find a match, it will still be the last one.
                for (int i = _workQueue.Count - 1; i >= 0; i--)
                {
                    if (_workQueue[i].GetObject() == obj)
                    {
                        foundWorkUnitIndex = i;
                        break;
                    }
                }

                if (foundWorkUnitIndex >= 0)
                {
                    // if an existing work unit is in the queue, no need to add a new one
                    workUnit = _workQueue[foundWorkUnitIndex];

                    // A pending unit with a different state or instant flag is updated and moved
                    // to the back. Example: a hide followed by a show before processing leaves a
                    // single show unit, applied after everything queued earlier.
                    if (workUnit.State == state && workUnit.Instant == instant)
                    {
                        return null;
                    }
                    else
                    {
                        _workQueue.RemoveAt(foundWorkUnitIndex);
                    }
                }
                else
                {
                    workUnit = _pool.GetObject();
                    workUnit.SetObject(obj);
                }

                workUnit.State = state;
                workUnit.Instant = instant;

                _workQueue.Add(workUnit);

                return workUnit;
            }

            /// <summary>
            /// Pops from the front and skips units whose object has been destroyed; if every
            /// remaining unit is stale, the last stale one is returned and ProcessWork skips its
            /// Process call.
            /// </summary>
            private WorkUnit DequeueWorkUnit()
            {
                if (_workQueue.Count <= 0)
                {
                    return null;
                }

                var workUnit = default(WorkUnit);

                while (_workQueue.Count > 0)
                {
                    workUnit = _workQueue[0];
                    _workQueue.RemoveAt(0);

                    if (workUnit.IsValid())
                    {
                        break;
                    }
                }

                return workUnit;
            }
        }

        /// <summary>
        /// Counts every cell EvaluateCell visits, children included, so the per-frame budget covers
        /// whole subtrees.
        /// </summary>
        private int _numCellsEvaluatedThisFrame;
        /// <summary>
        /// Per-frame cell budgets; the larger one applies while the camera-cut fade hides the
        /// screen.
        /// </summary>
        private const int _maxNumCellsToEvaluatePerFrame = 20;
        private const int _maxNumCellsToEvaluatePerFrameWhileScreenFaded = 200;

        private WorkPoolContainer _workRenderers;
        private WorkPoolContainer _workGameObjects;

        /// <summary>
        /// Called from Awake; both containers must exist before any scheduling or any ProcessWork
        /// call.
        /// </summary>
        private void RegisterWorkTypes()
        {
            _workRenderers = new WorkPoolContainer(WorkUnitRenderer.Create, WorkUnit.Reset,
                numRenderersToProcessPerFrame, numRenderersToProcessPerFrameJumbo);
            _workGameObjects = new WorkPoolContainer(WorkUnitGameObject.Create, WorkUnit.Reset,
                numGameObjectsToProcessPerFrame, numGameObjectsToProcessPerFrameJumbo);
        }

        #endregion

        #region DataContainers

        /// <summary>
        /// Dictionary key for a cell. The same snapped position at two depths gives two different
        /// cells, so depth takes part in both equality and the hash.
        /// </summary>
        private struct CellId
        {
            public Vector3Int Position;
            public int Depth;

            public override int GetHashCode()
            {
                return Position.GetHashCode() ^ Depth;
            }

            public override string ToString()
            {
                return base.ToString();
            }

            public override bool Equals(object other)
            {
                if (other is CellId cellId)
                {
                    return Depth == cellId.Depth && Position == cellId.Position;
                }

                return false;
            }
        }

        /// <summary>
        /// Node of the cell tree: InternalCells hold the next-depth cells whose positions snap into
        /// this one, and IsActive records the last state scheduled for its contents.
        /// </summary>
        public class Cell
        {
            public Vector3Int Position;
            public bool IsActive;

            public List<Cell> InternalCells = new List<Cell>();

            public List<Renderer> Renderers = new List<Renderer>();
            public List<GameObject> Objects = new List<GameObject>();
        }

        #endregion

        #region Util

        /// <summary>
        /// Shared scratch list for GetComponentsInChildren, cleared before each fill.
        /// </summary>
        private static List<Renderer> _rendererGrabber = new List<Renderer>();

        #endregion

        #region Properties

        /// <summary>
        /// True when both queues are empty; a container that Awake has not yet created counts as
        /// empty.
        /// </summary>
        public bool IsProcessingFinished =>
            (_workRenderers != null ? _workRenderers.NumRemainingWork <= 0 : true) &&
            (_workGameObjects != null ? _workGameObjects.NumRemainingWork <= 0 : true);

        #endregion

        #region Helper

        /// <summary>
        /// Ease-in curve: 0.5 maps to 0.25.
        /// </summary>
        private static float SmoothStart(float ratio)
        {
            return ratio * ratio;
        }

        /// <summary>
        /// Ease-out curve, 1 − (1 − t)²: 0.5 maps to 0.75.
        /// </summary>
        private static float SmoothStop(float ratio)
        {
            ratio = 1 - ratio;
            ratio = ratio * ratio;
            ratio = 1 - ratio;
            return ratio;
        }

        #endregion

        #region Cell Utility

        /// <summary>
        /// Snaps one coordinate to the nearest multiple of the cell edge at this depth. Example at
        /// depth 1: the edge is 64 &gt;&gt; 1 = 32, and 100 / 32 = 3.125 rounds to 3, giving 96.
        /// </summary>
        private static int ConvertToCellPosition(float position, int depth)
        {
            var size = TopLevelCellSize >> depth;

            return Mathf.RoundToInt(position / size) * size;
        }

        public static Vector3Int ConvertToCellPosition(Vector3 position, int depth)
        {
            return new Vector3Int(ConvertToCellPosition(position.x, depth), ConvertToCellPosition(position.y, depth),
                ConvertToCellPosition(position.z, depth));
        }

        #endregion

        #region LodOperations

        /// <summary>
        /// Same branching as WorkUnitGameObject.Process, but applied at once instead of being
        /// queued.
        /// </summary>
        private static void SetActive(GameObject currentObject, bool state, bool instant)
        {
            if (currentObject == null)
            {
                return;
            }

			var disable = currentObject.GetComponent<DisableOutsideOfLongRange>();

			if (disable != null)
			{
				disable.SetActive(state, instant);
			}
			else
			{
				currentObject.SetActive(state);
			}
        }

        /// <summary>
        /// Excludes renderers this grid must not fade: disabled ones, anything under a runtime
        /// clone, and anything under a DisableOutsideOfLongRange, Carryable, NPCElement, UI
        /// RectTransform, Player-tagged Rigidbody or AnimationActionController.
        /// </summary>
        private bool ShouldIgnoreRenderer(Renderer renderer)
        {
            if (!renderer.enabled)
            {
                return true;
            }

            // Times only the ancestor name walk, which climbs every parent up to the scene root.
            _nameSearchTimer.Start();

            for (var t = renderer.transform; t != null; t = t.parent)
            {
                if (t.name.EndsWith(CloneName))
                {
                    return true;
                }
            }

            _nameSearchTimer.Stop();

            var disableOutside = renderer.GetComponentInParent<DisableOutsideOfLongRange>();

            if (disableOutside != null)
            {
                return true;
            }

            var item = renderer.GetComponentInParent<Carryable>();

            if (item != null)
            {
                return true;
            }

            var elem = renderer.GetComponentInParent<NPCElement>();

            if (elem != null)
            {
                return true;
            }

            var parent = renderer.GetComponentInParent<RectTransform>();

            if (parent != null)
            {
                return true;
            }

            var play = renderer.GetComponentInParent<Rigidbody>();

            if (play != null && play.CompareTag("Player"))
            {
                return true;
            }

            var anim = renderer.GetComponentInParent<AnimationActionController>();

            if (anim != null)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Unity Methods

        public static GlobalLod Instance { get; private set; }

        /// <summary>
        /// Registers the singleton and creates both work queues, which the rest of the class
        /// expects to exist.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            RegisterWorkTypes();
        }

        /// <summary>
        /// Does nothing until the scene reports ready. Passing the top-level count as howMany keeps
        /// the per-frame cell budget in force instead of evaluating everything.
        /// </summary>
        private void LateUpdate()
        {
            if (GameConfiguration.Instance == null || !GameConfiguration.Instance.IsSceneActiveAndReady)
            {
                return;
            }

            EvaluateCells(false, _topLevelCells.Count);
            ProcessWork();
        }

        /// <summary>
        /// Shows every tracked object instantly, so disabling this component does not leave content
        /// hidden.
        /// </summary>
        private void OnDisable()
        {
            ForceInstantStateOnAllCells(true);
        }

        #endregion

        /// <summary>
        /// Schedules every cell of every tree, instantly and with the given state, then drains both
        /// queues within the same call.
        /// </summary>
        private void ForceInstantStateOnAllCells(bool state)
        {
            for (int i = 0; i < _topLevelCells.Count; ++i)
            {
                var cell = _topLevelCells[i];
                RecursiveForceInstantStateOnAllChildrenCells(cell, state);
            }

            ForceProcessAllWork();
        }

        private void RecursiveForceInstantStateOnAllChildrenCells(Cell cell, bool state)
        {
            if (cell == null)
            {
                return;
            }

            ScheduleCellForProcessing(cell, state, true);

            for (int i = 0; i < cell.InternalCells.Count; ++i)
            {
                RecursiveForceInstantStateOnAllChildrenCells(cell.InternalCells[i], state);
            }
        }

        /// <summary>
        /// Lookup order is the active level settings override, then the world map's cached metadata
        /// for the persistent level, then the built-in defaults; the first non-null override wins.
        /// </summary>
        private float[] GetDistances(bool cutscene)
        {
            if (GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null)
            {
                var levelOverride = cutscene ?
                    GameConfiguration.Instance.ActiveLevelSettings.GlobalLodSceneOverrideCutscene :
                    GameConfiguration.Instance.ActiveLevelSettings.GlobalLodSceneOverride;

                if (levelOverride != null)
                {
                    return levelOverride.GetDistances();
                }
            }

            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();

            if (worldMapManager != null)
            {
                var meta = worldMapManager.GetCachedMetaData(GameScenesInterface.PersistentLevelName);

                if (meta != null)
                {
                    var sceneOverride = cutscene ? meta.GlobalLodOverrideCutscene : meta.GlobalLodOverride;

                    if (sceneOverride != null)
                    {
                        return sceneOverride.GetDistances();
                    }
                }
            }

            return cutscene ? DefaultDistancesCutscene : DefaultDistances;
        }

        public void InitializeNewScene()
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }

            // The distance tables are refreshed before building, so AddRenderers and
            // AddSmallObject use this scene's table length.
            ActiveDistances = GetDistances(false);
            ActiveDistancesCutscene = GetDistances(true);

            // reset observer position for the first screen fade of the level
            _previousObserverPosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

            // Cells from an earlier scene stay in _cellsById until CleanUp clears them, and
            // GetOrCreateCell reuses any matching id.
            BuildCells();

            _buildTimer.Reset();
            _buildTimer.Start();

            // howMany defaults to −1, so every top-level cell is evaluated in one pass with
            // instant changes, and ForceProcessAllWork applies them all before returning.
            EvaluateCells(true);
            ForceProcessAllWork();

            _buildTimer.Stop();
        }

        /// <summary>
        /// Creates missing ancestors recursively: the id moves up one depth and its position is
        /// re-snapped to the coarser grid until depth 0, where the cell joins _topLevelCells. A new
        /// cell copies its parent's IsActive, so content added under a hidden region starts hidden.
        /// </summary>
        private Cell GetOrCreateCell(CellId cellId)
        {
            if (_cellsById.TryGetValue(cellId, out var cell))
            {
                return cell;
            }

            cell = new Cell {IsActive = true, Position = cellId.Position,};
            _cellsById[cellId] = cell;

            if (cellId.Depth > 0)
            {
                cellId.Depth--;
                cellId.Position = ConvertToCellPosition(cellId.Position, cellId.Depth);

                var parentCell = GetOrCreateCell(cellId);
                parentCell.InternalCells.Add(cell);
                cell.IsActive = parentCell.IsActive;
            }
            else
            {
                _topLevelCells.Add(cell);
            }

            TotalCells++;

            return cell;
        }

        /// <summary>
        /// Snaps the object's own position; if the cell is inactive, the object is hidden at once
        /// rather than queued.
        /// </summary>
        private Cell AssignCell(GameObject go, int depth)
        {
            var id = new CellId {Position = ConvertToCellPosition(go.transform.position, depth), Depth = depth,};

            var cell = GetOrCreateCell(id);

            cell.Objects.Add(go);

            if (!cell.IsActive)
            {
			    SetActive(go, false, true);
            }

            return cell;
        }

        /// <summary>
        /// The caller supplies the center. EnsureController gives the renderer a material
        /// controller, and a renderer that joins an inactive cell is faded out instantly with this
        /// component as owner.
        /// </summary>
        private Cell AssignCell(Renderer currentRenderer, Vector3 center, int depth)
        {
            var id = new CellId {Position = ConvertToCellPosition(center, depth), Depth = depth,};

            TotalRenderers++;

            var cell = GetOrCreateCell(id);

            cell.Renderers.Add(currentRenderer);

            var matInst = MaterialInstanceController.EnsureController(currentRenderer);

            if (!cell.IsActive)
            {
                matInst.RequestFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject, this, 0, true);
            }

            return cell;
        }

        /// <summary>
        /// Every child renderer is placed using the root object's position, so they all share one
        /// cell. Depth counts back from the finest: with five distances, depthFromEnd 0 gives depth
        /// 4 and 1 gives depth 3.
        /// </summary>
        public void AddRenderers(GameObject go, int depthFromEnd)
        {
            _rendererGrabber.Clear();
            go.GetComponentsInChildren<Renderer>(_rendererGrabber);

            var center = go.transform.position;
            var depth = ActiveDistances.Length - (1 + depthFromEnd);

            for (int i = 0; i < _rendererGrabber.Count; i++)
            {
                var renderer = _rendererGrabber[i];
                var cell = AssignCell(renderer, center, depth);
            }
        }

        private void BuildCells()
        {
            // hurray for unsatisfying profiling support in this engine!
            _buildTimer.Reset();
            _buildTimer.Start();

            _nameSearchTimer.Reset();

            // Takes renderers on active objects at build time; objects spawned later only enter
            // the grid through AddRenderers or AddSmallObject.
            var renderers = FindObjectsOfType<Renderer>();

            var camera = UnityEngine.Camera.main;
            var overrideCameraCutDistances = camera != null ? camera.layerCullDistances : null;

            foreach (var currentRenderer in renderers)
            {
                var lodSettings = currentRenderer.GetComponentInParent<LodSettings>();

                if (lodSettings != null && lodSettings.SizeOverride == LodSettings.SizeCategory.IgnoreMe)
                {
                    continue;
                }

                if (ShouldIgnoreRenderer(currentRenderer))
                {
                    continue;
                }

                // If the main camera culls this renderer's layer at a positive distance, the
                // renderer moves to layer 0 so that cull distance stops applying and this grid
                // decides its visibility.
                if (overrideCameraCutDistances != null)
                {
                    var gameObjectLayer = currentRenderer.gameObject.layer;
                    
                    if (overrideCameraCutDistances[gameObjectLayer] > 0)
                    {
                        currentRenderer.gameObject.layer = 0;
                    }
                }

                var bounds = currentRenderer.bounds;
                var maxSize = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);

                var center = bounds.center;

                // −1 marks a renderer too large for any size bucket; it is skipped below and is
                // never managed by this grid.
                var depth = -1;

                if (lodSettings != null)
                {
                    // An explicit size category maps to depth Sizes.Length − category + 1, and the
                    // renderer's bounds are not consulted.
                    depth = Sizes.Length - (int) lodSettings.SizeOverride;
                    depth++;

                    if (lodSettings.OverridePosition)
                    {
                        center = lodSettings.transform.position + lodSettings.WorldPositionOffset;
                    }
                }
                else
                {
                    // Keeps the last matching index, which is the smallest bucket still larger
                    // than the renderer. Example: maxSize 5 passes 24, 12 and 6 but fails 3 and 1,
                    // so depth is 2; maxSize 30 passes none and stays −1.
                    for (int i = 0; i < Sizes.Length; ++i)
                    {
                        if (maxSize < Sizes[i])
                        {
                            depth = i;
                        }
                    }

                    // The minimum of −1 and 3 stays −1, so oversized skinned renderers are still
                    // skipped.
                    if (lodSettings == null && currentRenderer is SkinnedMeshRenderer)
                    {
                        depth = Mathf.Min(depth, MaxDepthForSkinnedMeshRenderers);
                    }
                }

                if (depth < 0)
                {
                    continue;
                }

                AssignCell(currentRenderer, center, depth);
            }

            _buildTimer.Stop();

            var message = string.Format("GlobalLod::BuildCells: Initial build for level {0} took {1} ms",
                GameScenesInterface.PersistentLevelName, _buildTimer.ElapsedMilliseconds);

            // Only slow builds are reported; the timer covers everything from the scene scan to
            // the last AssignCell.
            if (_buildTimer.ElapsedMilliseconds > BuildTimeErrorMs)
            {
                Playful.Unity.Debug.DebugPlayful.LogErrorFormat("++++++++{0}++++++++", message);
            }
            else
            {
            }
        }

        /// <summary>
        /// Registers a whole object for activation toggling rather than fading; depthFromEnd 0 puts
        /// it in the finest cells, which use the shortest distance.
        /// </summary>
        public Cell AddSmallObject(GameObject go, int depthFromEnd = 0)
        {
            return AssignCell(go, ActiveDistances.Length - (1 + depthFromEnd));
        }

        /// <summary>
        /// Distance is measured from the camera. Outside cutscenes, a cell behind the camera
        /// (negative dot with its forward) is measured from the player instead, so content around
        /// the player stays active when the camera looks away. Both sides are squared: at depth 4
        /// with the default distances the limit is 60² = 3600.
        /// </summary>
        private bool ShouldCellBeActive(Vector3 cameraPosition, Vector3 cameraForward, Vector3 playerPosition, Cell cell, int depth)
        {
            var diff = cell.Position - cameraPosition;

            float[] distances;

            if (CutsceneSequence.HasActiveCutscene)
            {
                distances = ActiveDistancesCutscene;
            }
            else
            {
                var dot = Vector3.Dot(cameraForward, diff);

                if (dot < 0)
                {
                    diff = cell.Position - playerPosition;
                }

                distances = ActiveDistances;
            }

            // Depths beyond a shorter override table reuse its last entry.
            var distance = distances[Mathf.Min(depth, distances.Length - 1)];
            distance = distance*distance;

            return diff.sqrMagnitude <= distance;
        }

        /// <summary>
        /// Marks the cell and queues its renderers and objects. The cell's state changes at once,
        /// even though the work runs over later frames. Null entries left by destroyed objects are
        /// skipped.
        /// </summary>
        private void ScheduleCellForProcessing(Cell cell, bool state, bool instant)
        {
            cell.IsActive = state;

            for (int i = 0; i < cell.Renderers.Count; ++i)
            {
                if (cell.Renderers[i] != null)
                {
                    var workUnit = _workRenderers.EnqueueWork(cell.Renderers[i], state, instant);
                }
            }

            for (int i = 0; i < cell.Objects.Count; ++i)
            {
                if (cell.Objects[i] != null)
                {
                    _workGameObjects.EnqueueWork(cell.Objects[i], state, instant);
                }
            }
        }

        /// <summary>
        /// Runs batches until both queues are empty; each ProcessWork call dequeues at least one
        /// unit from any non-empty queue, so the loop ends.
        /// </summary>
        public void ForceProcessAllWork()
        {
            while (_workRenderers.NumRemainingWork != 0 || _workGameObjects.NumRemainingWork != 0)
            {
                ProcessWork();
            }
        }

        /// <summary>
        /// While a camera-cut fade is up, both queues run jumbo batches and force instant changes,
        /// because the screen is hidden.
        /// </summary>
        private void ProcessWork()
        {
            if (_isScreenFadededBecauseOfCameraCut)
            {
            }

            _workRenderers.ProcessWork(out var numProcessedRenderers, out var numRemainingRenderers, _isScreenFadededBecauseOfCameraCut, _isScreenFadededBecauseOfCameraCut);
            _workGameObjects.ProcessWork(out var numProcessedObjects, out var numRemainingObjects, _isScreenFadededBecauseOfCameraCut, _isScreenFadededBecauseOfCameraCut);

            if (_isScreenFadededBecauseOfCameraCut)
            {
                // when there is no more activity, or we waited too much.
                bool shouldReleaseFade = false;

                // The fade lifts once a pass processes no renderers and no game-object work
                // remains, or, as a failsafe, after 2 seconds of unscaled time.
                if (numProcessedRenderers <= 0 && numRemainingObjects <= 0)
                {
                    shouldReleaseFade = true;
                }
                else if(Time.unscaledTime - _screenFadeStartTimeFailsafe > _screenFadeMaxDurationFailsafe)
                {
                    shouldReleaseFade = true;
                }

                if (shouldReleaseFade)
                {
                    _isScreenFadededBecauseOfCameraCut = false;
                    GlobalFadeController.ReleaseFadeOutFireAndForget(this);
                }
            }
        }

        /// <summary>
        /// Children are visited only while their parent is in range, at depth + 1 so they use the
        /// next, shorter distance. An active cell that falls out of range hides its whole subtree.
        /// </summary>
        private void EvaluateCell(Vector3 cameraPosition, Vector3 cameraForward, Vector3 playerPosition, Cell cell, int depth, bool instant)
        {
            _numCellsEvaluatedThisFrame++;
            if (ShouldCellBeActive(cameraPosition, cameraForward, playerPosition, cell, depth))
            {
                if (!cell.IsActive)
                {
                    ScheduleCellForProcessing(cell, true, instant);
                }
                depth++;

                for (int i = 0; i < cell.InternalCells.Count; ++i)
                {
                    EvaluateCell(cameraPosition, cameraForward, playerPosition, cell.InternalCells[i], depth, instant);
                }
            }
            else if (cell.IsActive)
            {
                DeactivateAllChildrenCells(cell, instant);
            }
        }

        /// <summary>
        /// Queues outside objects on the shared game-object queue without adding them to any cell.
        /// </summary>
        public void EnqueueGameObjectsForProcessing(List<GameObject> gameObjects, bool state, bool instant)
        {
            for (int i = 0; i < gameObjects.Count; i++)
            {
                if (gameObjects[i] != null)
                {
                    var workItem = _workGameObjects.EnqueueWork(gameObjects[i], state, instant);
                }
            }
        }

        /// <summary>
        /// Descends only through active cells. This relies on the rule that descendants of an
        /// inactive cell are inactive too: cells are only activated beneath an active parent, and
        /// new cells copy their parent's state.
        /// </summary>
        private void DeactivateAllChildrenCells(Cell cell, bool instant)
        {
            if (cell.IsActive)
            {
                ScheduleCellForProcessing(cell, false, instant);

                for (int i = 0; i < cell.InternalCells.Count; ++i)
                {
                    if (cell.InternalCells[i] != null)
                    {
                        DeactivateAllChildrenCells(cell.InternalCells[i], instant);
                    }
                }
            }
        }

        /// <summary>
        /// Compared case-insensitively against the active scene's name.
        /// </summary>
        private readonly string[] _levelsToIgnoreCameraCutFade = new[]
        {
            "Chapter04_Hub_MostlyGhostly",
            "GI_SunburnMaze_01",
            "SP_Boss_01"
        };

        /// <summary>
        /// Hierarchy paths of cutscenes during which camera jumps in the listed scenes do not
        /// trigger the fade.
        /// </summary>
        private readonly string[] _timelineGameObjectsToIgnoreCameraCutFade = new[]
        {
            "Progression_Unlocks_Doors(DONTTOUCH)/UnlockingTheWorld/HubUnlockProgression(blackboard) MAKE SURE I'M ENABLED BEFORE PUSHING/HubIntro04Root",
            "_Scene/Cutscenes/IntroCutscene_SunburnMaze/CutsceneSequence",
            "_Scene/Gameplay/DefeatCutscene/TimelineJinxBossFightOutro01",
            "_Scene/Gameplay/DefeatCutscene/TimelineJinxBossFightOutro02"
        };

        /// <summary>
        /// True only during a cutscene, in one of the listed scenes, while any listed timeline path
        /// is active; paths are not paired with particular scenes.
        /// </summary>
        private bool LevelIgnoresCameraCutFadesDuringCutscenes()
        {
            if (!CutsceneSequence.HasActiveCutscene)
            {
                return false;
            }

            for (int i = 0; i < _levelsToIgnoreCameraCutFade.Length; i++)
            {
                if (string.Compare(SceneManager.GetActiveScene().name, _levelsToIgnoreCameraCutFade[i],
                    StringComparison.OrdinalIgnoreCase) == 0)
                {
                    for (int timelinePath = 0; timelinePath < _timelineGameObjectsToIgnoreCameraCutFade.Length; timelinePath++)
                    {
                        if (CutsceneSequence.HasActiveCutsceneWithPath(_timelineGameObjectsToIgnoreCameraCutFade[timelinePath]))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Starts true, so the first frames use jumbo, instant processing and the larger cell
        /// budget until ProcessWork sees the queues drain and clears it.
        /// </summary>
        private bool _isScreenFadededBecauseOfCameraCut = true;
        /// <summary>
        /// Unscaled time of the last fade request. With the start value 0, the 2-second failsafe is
        /// measured from startup until a cut is detected.
        /// </summary>
        private float _screenFadeStartTimeFailsafe = 0;
        private const float _screenFadeMaxDurationFailsafe = 2;

        private const int _releaseScreenFadeOnWorkUnitsThreshold = 0;

        /// <summary>
        /// howMany below 0 evaluates every top-level cell, starting from index 1. Any other value
        /// applies the per-frame budget and continues round-robin from where the previous frame
        /// stopped.
        /// </summary>
        private void EvaluateCells(bool instant, int howMany = -1)
        {
            Vector3 cameraPosition, cameraForward;

            // Cells behind the camera are measured from this point; without a player, the origin
            // is used.
            Vector3 playerPosition = PlayerController.Instance != null
                ? PlayerController.Instance.Position
                : Vector3.zero;

            var camera = UnityEngine.Camera.main;

            if (camera != null)
            {
                cameraPosition = camera.transform.position;
                cameraForward = camera.transform.forward;
            }
            else if (PlayerController.Instance != null)
            {
                var camTransform = PlayerController.Instance.transform;
                cameraPosition = camTransform.position;
                cameraForward = camTransform.forward;
            }
            else
            {
                return;
            }

            bool noticedCameraCut = false;

            // After InitializeNewScene sets the previous position to float.MaxValue, the squared
            // distance overflows to infinity. The first evaluation of a level therefore always
            // counts as a cut, unless the cutscene exemption applies.
            if ((cameraPosition - _previousObserverPosition).sqrMagnitude > _distanceForTeleportSqr && !LevelIgnoresCameraCutFadesDuringCutscenes())
            {
                // The warp notice goes out on every detected jump, but the fade is only requested
                // when none is already active.
                DisableOutsideOfLongRange.NotifyCameraWarp();
                if(!_isScreenFadededBecauseOfCameraCut)
                {
                    noticedCameraCut = true;   
                    _isScreenFadededBecauseOfCameraCut = true;
                    _screenFadeStartTimeFailsafe = Time.unscaledTime;
                    GlobalFadeController.RequestFadeOutFireAndForget(this);
                }
                
            }

            _previousObserverPosition = cameraPosition;

            int evaluateHowMany = 0;
            if (howMany < 0)
            {
                _previousEvaluateIndex = 0;
                evaluateHowMany = -1;
            }
            else
            {
                // The budget counts cells, children included, and is checked only after a whole
                // top-level subtree, so a frame can exceed it.
                evaluateHowMany = _isScreenFadededBecauseOfCameraCut ? _maxNumCellsToEvaluatePerFrameWhileScreenFaded : _maxNumCellsToEvaluatePerFrame;
            }
            _numCellsEvaluatedThisFrame = 0;

            for (int i = 0; i < _topLevelCells.Count; ++i)
            {
                // Incremented before use, so the next frame resumes after the last cell evaluated.
                // Example: with 3 top-level cells and the index at 0, a full pass evaluates 1, 2,
                // then 0.
                _previousEvaluateIndex++;
                _previousEvaluateIndex %= _topLevelCells.Count;

                EvaluateCell(cameraPosition, cameraForward, playerPosition, _topLevelCells[_previousEvaluateIndex], 0, instant);

                if (evaluateHowMany >= 0 && _numCellsEvaluatedThisFrame >= evaluateHowMany)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Adds every descendant of cell to count, but not the cell itself.
        /// </summary>
        private void DebugCountChildCells(Cell cell, ref int count)
        {
            for (int i = 0; i < cell.InternalCells.Count; ++i)
            {
                count++;
                DebugCountChildCells(cell.InternalCells[i], ref count);
            }
        }

        /// <summary>
        /// First restores all content to visible; an exception there is logged, so the cell tables
        /// are still cleared and the counters zeroed.
        /// </summary>
        public void CleanUp()
        {
            try
            {
                ForceInstantStateOnAllCells(true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            _topLevelCells.Clear();
            TotalCells = TotalRenderers = 0;
            _cellsById.Clear();
        }

        /// <summary>
        /// Roots of every cell tree, in creation order; the round-robin evaluation indexes into
        /// this list.
        /// </summary>
        private List<Cell> _topLevelCells = new List<Cell>();
        
        private Stopwatch _buildTimer = new Stopwatch();
        private Stopwatch _nameSearchTimer = new Stopwatch();

        /// <summary>
        /// Holds cells of every depth, so GetOrCreateCell can find existing parents.
        /// </summary>
        private Dictionary<CellId, Cell> _cellsById = new Dictionary<CellId, Cell>();

        private int _previousEvaluateIndex;
        /// <summary>
        /// Camera position at the previous evaluation, used to detect camera cuts.
        /// </summary>
        private Vector3 _previousObserverPosition;

        /// <summary>
        /// Diagnostic counters for every created cell and every renderer passed to AssignCell,
        /// duplicates included.
        /// </summary>
        public int TotalCells, TotalRenderers;
    }
}
