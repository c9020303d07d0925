/*
 * Animator state behaviour that sets a named trigger a fixed time after its state is entered.
 * StateMachineBehaviour has no StartCoroutine, so the wait runs through StaticCoroutine instead.
 */
namespace Playful.SuperLucky.StateMachine
{
    using System.Collections;
    using UnityEngine;
    public class SetTriggerOnTimer : StateMachineBehaviour
    {
        public float animationTime;
        public string trigger;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Each entry starts its own timer. A timer still fires if the state has been left, or
            // entered again, before the time ran out.
            StaticCoroutine.Do(SetTriggerAfterTimer(animator));
        }

        IEnumerator SetTriggerAfterTimer(Animator animator)
        {
            yield return new WaitForSeconds(animationTime);
            animator.SetTrigger(trigger);
        }
    }
}
