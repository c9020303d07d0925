/*
 * Links nearby nodes with arc objects at startup. Each enabled node registers in a static list. In
 * Start, each node makes up to _arcCount attempts to find a node that is in range, faces a similar
 * way, and is not yet linked with it in either direction, then spawns the arc prefab anchored
 * between the two. Because both nodes' target lists are checked, a pair gets at most one arc,
 * created by whichever node runs Start first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Obstacles
{
    /// <summary>
    /// Component that will check for any <see cref="AutoArcOnStart"/> components within range, and create
    /// an arc between these objects.
    /// </summary>
    public class AutoArcOnStart : MonoBehaviour
    {
        [SerializeField] private GameObject _arcPrefab;

        [SerializeField] private int _arcCount = 1;
        [SerializeField] private float _arcRadius = 1.0f;
        [SerializeField] private float _arcDot = 0.25f;

        /// <summary>
        /// Transforms of the nodes this one has already created arcs to.
        /// </summary>
        List<Transform> _arcTargets = new List<Transform>();
        
        // Static list of active game objects to find other nodes to connect to
        private static List<AutoArcOnStart> _arcObjects = new List<AutoArcOnStart>();

        private void OnAwake()
        {
            if (enabled)
                _arcObjects.Add(this);
        }

        private void CreateArc()
        {
            // The prefab must carry ArcBetweenAnchors, otherwise no arc is made.
            if (_arcPrefab == null || _arcPrefab.GetComponent<ArcBetweenAnchors>() == null)
            {
                return;
            }

            AutoArcOnStart foundTarget = null;
            float foundDot = 0.0f;

            for (int i = 0; i < _arcObjects.Count; i++)
            {
                AutoArcOnStart target = _arcObjects[i];
                if (target == this || _arcTargets.Contains(target.transform) ||
                    target._arcTargets.Contains(transform) || !target.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // Make sure it is within range
                if ((target.transform.position - transform.position).sqrMagnitude > _arcRadius * _arcRadius)
                {
                    continue;
                }

                // Check direction
                float dot = Vector3.Dot(transform.forward, target.transform.forward);
                if (dot < _arcDot)
                {
                    continue;
                }

                // Choose the target with the best dot product.
                if (foundTarget == null || dot > foundDot)
                {
                    foundDot = dot;
                    foundTarget = target;
                }
            }

            if (foundTarget != null)
            {
                _arcTargets.Add(foundTarget.transform);

                // The initial pose is approximate, since ArcBetweenAnchors re-positions and scales
                // the arc every Update.
                GameObject arcObject = Instantiate(_arcPrefab,
                    (transform.position + foundTarget.transform.position) * 0.5f,
                    Quaternion.LookRotation(foundTarget.transform.position - transform.position));
                var arcComponent = arcObject.GetComponent<ArcBetweenAnchors>();
                arcComponent.SetAnchors(transform, foundTarget.transform);
            }
        }

        #region Lifetime Callbacks

        void Start()
        {
            // Each attempt excludes nodes already linked, so the node makes at most _arcCount
            // arcs, each to a different node.
            for (int i = 0; i < _arcCount; i++)
            {
                CreateArc();
            }
        }

        private void OnEnable()
        {
            if (!_arcObjects.Contains(this))
            {
                _arcObjects.Add(this);
            }
        }

        private void OnDisable()
        {
            _arcObjects.Remove(this);
        }

        #endregion
    }
}
