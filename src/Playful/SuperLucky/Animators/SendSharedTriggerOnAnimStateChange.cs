/*
 * Sends a shared trigger through SharedTrigger.Send when the attached animator state is entered
 * and another when it is exited, passing the animator, the configured trigger name and the
 * animator's GameObject.
 */
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Animators
{
    public class SendSharedTriggerOnAnimStateChange : StateMachineBehaviour
    {
        [SerializeField] private string _stateEnterTrigger;
        [SerializeField] private string _stateExitTrigger;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SharedTrigger.Send(animator, _stateEnterTrigger, animator.gameObject);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SharedTrigger.Send(animator, _stateExitTrigger, animator.gameObject);
        }
    }
}
