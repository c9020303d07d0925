/*
 * Links two map nodes with a spline and works out whether the path between them is unlocked. On
 * Start it checks that both nodes and the spline are assigned, waits for the player profile to
 * load, then starts an unlock refresh and marks itself initialized. The refresh is a separate
 * coroutine that waits for this path and both nodes to finish initializing, and sets IsUnlocked
 * only when both nodes are unlocked. Start and end positions come from the first and last spline
 * nodes.
 */
using Playful.Unity.Debug;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Records;
namespace Playful.SuperLucky.Ui.MapScreen
{
    public class MapPath : MonoBehaviour
    {
        [SerializeField]
        private MapNode _nodeA;

        [SerializeField]
        private MapNode _nodeB;

        [SerializeField]
        private Spline _spline;

        public bool IsInitialized { get; protected set; }
        public bool IsUnlocked { get; protected set; }

        public MapNode NodeA { get { return _nodeA; } }
        public MapNode NodeB { get { return _nodeB; } }
        public Spline Spline { get { return _spline; } }

        // Start is called before the first frame update
        void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Cleared first so that a failed check below leaves the path reported as not
            // initialized.
            IsInitialized = false;

            if (_nodeA == null)
            {
                DebugPlayful.LogError("MapPath::Initialize() failed because _nodeA is null!");
                return;
            }

            if (_nodeB == null)
            {
                DebugPlayful.LogError("MapPath::Initialize() failed because _nodeB is null!");
                return;
            }

            if (_spline == null)
            {
                DebugPlayful.LogError("MapPath::Initialize() failed because _spline is null!");
                return;
            }

            // Each missing reference above returns before this point, so the profile wait and the
            // unlock check run only when all three are assigned.
            StartCoroutine(InitializeCoroutine());
        }

        private IEnumerator InitializeCoroutine()
        {
            while (!SuperLuckyRecordManager.IsProfileLoaded)
            {
                yield return null;
            }

            // The refresh started here yields at once because IsInitialized is still false. The
            // flag is set on the next line, so the refresh carries on in a later frame.
            UpdateUnlockStatus();
            IsInitialized = true;
        }

        public Vector3 GetStartPosition()
        {
            // Falls back to Vector3.zero when there is no spline or it has no nodes. Otherwise
            // this is the world position of node 0.
            if (_spline != null && _spline.SplineNodes.Length > 0)
            {
                return _spline.SplineNodes[0].transform.position;
            }
            return Vector3.zero;
        }

        public Vector3 GetEndPosition()
        {
            if (_spline != null && _spline.SplineNodes.Length > 0)
            {
                return _spline.SplineNodes[_spline.SplineNodes.Length - 1].transform.position;
            }
            return Vector3.zero;
        }

        public void UpdateUnlockStatus()
        {
            // Cleared at once, and the real value is set later by the coroutine, so readers see
            // false until it finishes. On an inactive object no coroutine is started, so the value
            // stays false.
            IsUnlocked = false;

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            StartCoroutine(RefreshUnlockStatusInternal());
        }

        private IEnumerator RefreshUnlockStatusInternal()
        {
            while (!IsInitialized)
            {
                yield return null;
            }

            // If either node is missing or either is locked, the path ends up locked.
            if (_nodeA != null && _nodeB != null)
            {
                while (!_nodeA.IsInitialized || !_nodeB.IsInitialized)
                {
                    yield return null;
                }

                if (_nodeA.IsUnlocked && _nodeB.IsUnlocked)
                {
                    IsUnlocked = true;
                    yield break;
                }
            }

            IsUnlocked = false;
        }
    }
}
