/*
 * Animator state behaviour that clears parameters on entering its state. It resets every trigger
 * parameter, and optionally sets every bool parameter to false.
 */
namespace Playful.SuperLucky.StateMachine
{
    using UnityEngine;

    public class ResetAllAnimTriggers : StateMachineBehaviour
    {
        public bool ResetTriggers = true;
        public bool ResetBools = false;

        private AnimatorControllerParameter[] _cachedParams = null;
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The parameter list is read once, from the first animator that enters, and reused on
            // every later entry.
            if (_cachedParams == null)
            {
                _cachedParams = animator.parameters;
            }

            foreach (AnimatorControllerParameter param in _cachedParams)
            {
                if (param.type == AnimatorControllerParameterType.Trigger && ResetTriggers)
                {
                    animator.ResetTrigger(param.nameHash);
                }

                if (param.type == AnimatorControllerParameterType.Bool && ResetBools)
                {
                    animator.SetBool(param.nameHash, false);
                }
            }
        }
    }
}
