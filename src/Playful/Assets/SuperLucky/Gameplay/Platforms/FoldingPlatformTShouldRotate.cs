/*
 * Runs a folding platform's Animator in an endless fold cycle. Start sets the Animator's "Speed"
 * float. Each call of AnimTriggerFoldComplete flips _currentStateUp, then fires "Fold" again after
 * UpTime if the platform is now up, or after DownTime if it is now down. When ShouldRotate is set,
 * each completion that lands in the down state also fires "Turn". The gizmo marks the platform's
 * extent along local Z, and also along local X when it rotates.
 */
using System.Collections;
using UnityEngine;

namespace Playful.Assets.SuperLucky.Gameplay.Platforms {
    public class FoldingPlatformTShouldRotate : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Whether the object should turn 90 (deg) or not.")]
        private bool ShouldRotate;
        [SerializeField]
        private float DelayBeforeStart;
    
        private Animator _myAnimator;
        /// <summary>
        /// Starts false, so the first fold completion marks the platform as up.
        /// </summary>
        private bool _currentStateUp;

        [SerializeField]
        private float Speed = 1f;
        [SerializeField]
        private float UpTime    = 2f;
        [SerializeField]
        private float DownTime  = 1f;

        [SerializeField]
        private bool DrawGizmos = true;
        private float _tileWidth = 4.5f;
        private void Start()
        {
            _myAnimator = GetComponent<Animator>();

            if (_myAnimator != null)
            {
                _myAnimator.SetFloat("Speed", Speed);
            }
        }

        private IEnumerator WaitForStart()
        {
            yield return new WaitForSeconds(DelayBeforeStart);
            
            if (_myAnimator != null)
            {
                _myAnimator.SetTrigger("Fold");
            }
        }

        private void AnimTriggerFoldComplete()
        {
            // The state is flipped before FoldDelay starts, because the coroutine reads
            // _currentStateUp at once to choose between UpTime and DownTime.
            _currentStateUp = !_currentStateUp;
            StartCoroutine(FoldDelay());

            // The turn is requested only on completions that leave the platform down, so it
            // happens at most every second fold.
            if (ShouldRotate && _myAnimator != null && _currentStateUp == false)
            {
                _myAnimator.SetTrigger("Turn");
            }
        }
    
        private IEnumerator FoldDelay()
        {
            if (_currentStateUp)
            {
                yield return new WaitForSeconds(UpTime);
            }
            else
            {
                yield return new WaitForSeconds(DownTime);
            }
        
            if (_myAnimator != null)
            {
                _myAnimator.SetTrigger("Fold");
            }

        }

        private void OnDrawGizmos()
        {
            if (DrawGizmos) {
                Vector3 pointA = Vector3.zero;
                Vector3 pointB = Vector3.zero;
                 
                // The line runs two and a half tile widths from the centre on each side. With a z
                // scale of 1 that is 2 × 4.5 + 2.25 = 11.25 each way, before the gizmo matrix is
                // applied.
                pointA.z += 2 * (_tileWidth * transform.localScale.z) + (_tileWidth * transform.localScale.z) / 2;
                pointB.z -= 2 * (_tileWidth * transform.localScale.z) + (_tileWidth * transform.localScale.z) / 2;
                                      
                Gizmos.color = Color.yellow;
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawLine(pointA, pointB);

                if (ShouldRotate) {
                    pointA = Vector3.zero;
                    pointB = Vector3.zero;
                
                    // Same span on local X, drawn in green, for the direction the platform faces
                    // after turning.
                    pointA.x += 2 * (_tileWidth * transform.localScale.x) + (_tileWidth * transform.localScale.x) / 2;
                    pointB.x -= 2 * (_tileWidth * transform.localScale.x) + (_tileWidth * transform.localScale.x) / 2;
                
                    Gizmos.color = Color.green;
                    Gizmos.matrix = transform.localToWorldMatrix;
                    Gizmos.DrawLine(pointA, pointB);    
                }
            }    
        }
    }
}
