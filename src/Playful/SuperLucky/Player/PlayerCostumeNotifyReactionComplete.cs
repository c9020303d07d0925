/*
 * When the animator enters the state this behaviour is attached to, the shared costume manager is
 * told that the costume reaction has finished.
 */
using UnityEngine;

namespace Playful.SuperLucky.Player
{
    public class PlayerCostumeNotifyReactionComplete : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            PlayerCostumeManager.Instance.NotifyCostumeReactionComplete();
        }
    }
}
