/*
 * An animator state behaviour that turns lasers on when its state is entered and off when it is
 * exited. It does this through a LaserEmitterSpawner found on the animator's object or a parent.
 * If no spawner is found, nothing happens.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class ActivateLasersWhileInState : StateMachineBehaviour
    {
        private void SetLasersActive(Animator animator, bool state)
        {
            // The lookup runs on every enter and exit rather than being cached.
            LaserEmitterSpawner laserEmitterSpawner = animator.
                GetComponentInParent<LaserEmitterSpawner>();

            if (laserEmitterSpawner != null)
            {
                laserEmitterSpawner.SetLaserActive(state);
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SetLasersActive(animator, true);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SetLasersActive(animator, false);
        }
    }

}
