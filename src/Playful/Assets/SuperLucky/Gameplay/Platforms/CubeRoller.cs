/*
 * Carries one child object around a ring of anchor objects by reparenting it from anchor to
 * anchor, forward or backward depending on Reverse and wrapping at either end of Anchors.
 * _currentIndex is the shared state naming which anchor holds the child. The two reparenting
 * methods each do nothing unless Reverse matches their direction, so only one of them ever moves
 * the child. After StartDelay, DelayedAnimation configures the Animator on this object with Speed,
 * the two bools and a Direction of +1 or −1. In reverse mode it also moves the child from anchor 0
 * to the last anchor, so the backward walk begins there.
 */
using System.Collections;
using UnityEngine;

namespace Playful.Assets.SuperLucky.Gameplay.Platforms
{
    public class CubeRoller : MonoBehaviour
    {

        [SerializeField]
        [Tooltip("This is the list of game objects that the rotator anchors to. Order is important!")]
        private GameObject[] Anchors;
        [SerializeField]
        private float StartDelay;
        [SerializeField]
        private float Speed       = 1f;
        [SerializeField]
        private float UpTime;

        private Animator _myAnimator;
        [SerializeField]
        private bool Reverse;
        [SerializeField]
        [Tooltip("Whether the anchor block should rotate around the Z-axis or not.")]
        private bool RotateAnchor;
        [SerializeField]
        [Tooltip("Only used if 'Rotate Achor' is set to true.")]
        private bool AnchorDoubleTime;

        /// <summary>
        /// Index into Anchors of the anchor currently holding the child. It starts at 0 and is set
        /// to the last index by DelayedAnimation in reverse mode.
        /// </summary>
        private int _currentIndex;

        private void Start()
        {
            StartCoroutine(DelayedAnimation());
        }

        private void ParentToNextAnchor()
        {
            if (Reverse == false)
            {
                int nextAnchor = (_currentIndex + 1);
            
                // Wraps past the end: with 4 anchors, index 3 goes to 0.
                if (nextAnchor > Anchors.Length - 1)
                {
                    nextAnchor = 0;
                }
            
                // The current anchor must have at least one child, because GetChild(0) on a
                // childless transform throws rather than returning null.
                Transform myChild = Anchors[_currentIndex].transform.GetChild(0);

                if (myChild != null)
                {
                    // Assigning parent keeps the child's world pose, so it stays in place and then
                    // follows the new anchor's motion.
                    myChild.parent = Anchors[nextAnchor].transform;
                    _currentIndex = nextAnchor;
                }
            }
        }

        private void ParentToNextAnchorReverse()
        {
            if (Reverse == true)
            {
                int nextAnchor = (_currentIndex - 1);
            
                // Wraps below the start: with 4 anchors, index 0 goes to 3.
                if (nextAnchor < 0)
                {
                    nextAnchor = Anchors.Length - 1;
                }

                Transform myChild = Anchors[_currentIndex].transform.GetChild(0);

                if (myChild != null)
                {
                    myChild.parent = Anchors[nextAnchor].transform;
                    _currentIndex = nextAnchor;
                }
            }
        }

        private IEnumerator DelayedAnimation()
        {
            yield return new WaitForSeconds(StartDelay);
            // The Animator is looked up only after the delay, so HoldForUpTime does nothing if it
            // runs before then.
            _myAnimator = GetComponent<Animator>();

            if (_myAnimator != null)
            {
                _myAnimator.speed = Speed;
                _myAnimator.SetBool("RotateAnchor", RotateAnchor);
                _myAnimator.SetBool("DoubleTime", AnchorDoubleTime);

                // Direction is set forward first and overwritten below only in reverse mode.
                _myAnimator.SetFloat("Direction", 1.0f);

                if (Reverse)
                {
                    _myAnimator.SetFloat("Direction", -1.0f);

                    _currentIndex = Anchors.Length - 1;

                    // The child starts under anchor 0 and is moved to the last anchor, matching
                    // _currentIndex, so the first reverse step takes it from there to the
                    // second-to-last anchor.
                    Anchors[0].transform.GetChild(0).transform.parent = Anchors[_currentIndex].transform;
                }
            }
        }
        
        //Call this to start the routine if needed.
        //Do not use for a children script that goes back and forth while also parenting, instead use 'StartCoroutine(DelayedAnimation)'.
        private void Start_HoldForUpTime()
        {
            StartCoroutine(HoldForUpTime());
        }

        private IEnumerator HoldForUpTime()
        {
            // Waits UpTime seconds, then fires the "Action" trigger if an Animator was found.
            yield return new WaitForSeconds(UpTime);

            if (_myAnimator != null)
            {
                _myAnimator.SetTrigger("Action");
            }
        }
        
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            // Both circle radii scale with the x scale only. With an x scale of 2, the radii are
            // 24 and 18.
            HelperFunctions.DrawGizmoWireCircle(transform.position, transform.localScale.x * 12);

            Gizmos.color = Color.yellow;
            HelperFunctions.DrawGizmoWireCircle(transform.position, transform.localScale.x * 9);
        }
    }
}
