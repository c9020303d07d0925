using UnityEngine;

namespace Playful.Assets.SuperLucky.Gameplay.Platforms {
    /// <summary>
    /// Picks one looping fold path on Start from _foldingType; the Animator holds the path itself.
    /// </summary>
    public class FoldingPlatformTurnover : MonoBehaviour
    {
        //Square path keeps the platform in its initial position. The other loops all subtract 90, putting the platform in a new location
        //These loops go clockwise...
        public enum LoopType {Square, Line1, Line2, Line3, Line4, Line5}

        private int _currentLoop;
        private Animator _myAnimator;
        [SerializeField]
        private LoopType _foldingType = LoopType.Line1;
        [SerializeField]
        private float PlaybackSpeed = 1f;

        /// <summary>
        /// One fold step in local units. _trueMoveDistance scales it by localScale.z.
        /// </summary>
        private static float _moveDistance = 6.0f;
        private float _trueMoveDistance = _moveDistance;
        private int _loopCount;
    
        private void Start()
        {
            _myAnimator = gameObject.GetComponent<Animator>();
            if (_myAnimator == null) { return; }

            _trueMoveDistance = _moveDistance * transform.localScale.z;
        
            _myAnimator.SetFloat("Speed", PlaybackSpeed);
        
            // Trigger names must match the Animator controller's parameters, or SetTrigger has no
            // effect.
            switch(_foldingType)
            {
                case LoopType.Line1:
                    _myAnimator.SetTrigger("LoopOne");
                    break;
                case LoopType.Line2:
                    _myAnimator.SetTrigger("LoopTwo");
                    break;
                case LoopType.Line3:
                    _myAnimator.SetTrigger("LoopThree");
                    break;
                case LoopType.Line4:
                    _myAnimator.SetTrigger("LoopFour");
                    break;
                case LoopType.Line5:
                    _myAnimator.SetTrigger("LoopFive");
                    break;
                case LoopType.Square:
                    _myAnimator.SetTrigger("LoopSquare");
                    break;
                default:
                    _myAnimator.SetTrigger("LoopOne");
                    break;
            }
        }

        private void OnDrawGizmos()
        {
            //Set the number to iterate in order to show where each path is for the platform. There are 6 paths to show.
            _loopCount = (int)_foldingType;
 
            if (_loopCount > 0) {   //if the loop is greater than 0 (since square will never draw), we draw the gizmo line to the correct location
                Vector3 pointA = Vector3.zero;
                pointA.x = _moveDistance * _loopCount;

                Gizmos.color = Color.yellow;
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawLine(Vector3.zero, pointA); 
            } else if (_loopCount == 0) {   //since our square path is at 0, we draw that here
                Vector3 pointA = Vector3.zero;
                pointA.x = _moveDistance;
                Vector3 pointB = Vector3.zero;
                pointB.x = pointA.x;
                pointB.z = _moveDistance;
                Vector3 pointC = Vector3.zero;
                pointC.z = pointB.z;

                Gizmos.color = Color.yellow;
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawLine(Vector3.zero, pointA);
                Gizmos.DrawLine(pointA, pointB);
                Gizmos.DrawLine(pointB, pointC);
                Gizmos.DrawLine(pointC, Vector3.zero);
            }
        }
    }
}
