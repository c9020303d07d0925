/*
 * Each frame, stretches this object to span two anchor transforms. It is centred at their
 * midpoint, its local Z axis is aimed from start to end, and its Z scale grows in proportion to
 * the distance. The object destroys itself once either anchor is missing.
 */
using UnityEngine;

namespace Playful.SuperLucky.Obstacles
{
    /// <summary>
    /// Component that will position and scale itself between two anchors
    /// </summary>
    public class ArcBetweenAnchors : MonoBehaviour
    {
        [SerializeField] private Transform _startAnchor;
        public Transform StartAnchor { get { return _startAnchor; } }

        [SerializeField] private Transform _endAnchor;
        public Transform EndAnchor { get { return _endAnchor; } }

        [SerializeField, Tooltip("Whether or not to uniformly scale the X and Y dimensions of this object as it scales to reach the anchors.")] 
        private bool _scaleXY = false;

        private Vector3 _initialScale;

        public void SetAnchors(Transform startAnchor, Transform endAnchor)
        {
            _startAnchor = startAnchor;
            _endAnchor = endAnchor;
        }

        void Start()
        {
            // Scale is treated as per unit of distance, so the prefab's scale must be set before
            // Start captures it.
            _initialScale = transform.localScale;
        }

        void Update()
        {
            // Checked every frame, so destroying either anchor removes the arc on the next Update.
            if (_startAnchor == null || _endAnchor == null)
            {
                // not properly set up?
                Destroy(gameObject);
            }
            else
            {
                Vector3 startPos = _startAnchor.position;
                Vector3 endPos = _endAnchor.position;
                Vector3 deltaPos = endPos - startPos;

                transform.rotation = Quaternion.LookRotation(deltaPos);

                // Example: initial scale (1,1,0.1) with anchors 5 apart gives (1,1,0.5). With
                // _scaleXY on, it gives (5,5,0.5).
                Vector3 scale = _initialScale * deltaPos.magnitude;
                if (!_scaleXY)
                {
                    scale.x = _initialScale.x;
                    scale.y = _initialScale.y;
                }
                transform.localScale = scale;

                transform.position = (startPos + endPos) * 0.5f;
            }
        }
    }
}
