/*
 * A StateMachineBehaviour that turns Animator state entry and exit into named action triggers. It
 * looks for an AnimationActionControllerProxy on the Animator's GameObject and passes the
 * configured name to it. If no proxy is found it logs an error. Empty names are ignored before the
 * lookup.
 */
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Sequences
{
    public class AnimationActionControllerHandleTriggerOnStateChange : StateMachineBehaviour
    {
        public string TriggerOnStateEnter;
        public string TriggerOnStateExit;

        private void RespondTo(Animator animator, string trigger)
        {
            if (string.IsNullOrEmpty(trigger))
            {
                return;
            }

            AnimationActionControllerProxy proxy = animator.GetComponent<AnimationActionControllerProxy>();
            if (proxy != null)
            {
                proxy.RespondTo(trigger);
            }
            else
            {
                DebugPlayful.LogErrorFormat("Unable to handle action trigger {0} on animator {1}: No AnimationActionControllerProxy!", trigger, animator.name);
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            RespondTo(animator, TriggerOnStateEnter);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            RespondTo(animator, TriggerOnStateExit);
        }
    }
}
