/*
 * Sets a named Animator bool to a fixed value each time the attached state is entered, and does
 * nothing when the name is empty.
 */
using UnityEngine;

namespace Playful.SuperLucky.Animators
{
    public class SetBoolOnStateEnter : StateMachineBehaviour
    {
        [SerializeField] private string _property;
        [SerializeField] private bool _value;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (string.IsNullOrEmpty(_property)) { return; }

            animator.SetBool(_property, _value);
        }
    }
}
