/*
 * On entering the attached state, either sets a named Animator integer or adds to it, and does
 * nothing when the name is empty.
 */
using UnityEngine;

namespace Playful.SuperLucky.Animators
{
    public class SetIntegerOnStateEnter : StateMachineBehaviour
    {
        [SerializeField] private string _property;
        [SerializeField] private int _value;
        [SerializeField] private bool _addValue;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (string.IsNullOrEmpty(_property)) { return; }

            // Adding builds up across entries: with value 1, three entries take the parameter from
            // 0 to 3.
            if (_addValue)
            {
                animator.SetInteger(_property, animator.GetInteger(_property) + _value);
            }
            else
            {
                animator.SetInteger(_property, _value);
            }
        }
    }
}
