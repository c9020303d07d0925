/*
 * When the animator leaves the state this behaviour is attached to, the shared costume manager is
 * told that equipping has finished.
 */
using UnityEngine;

namespace Playful.SuperLucky.Player
{
    public class PlayerCostumeNotifyEquipComplete : StateMachineBehaviour
    {
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            PlayerCostumeManager.Instance.NotifyCostumeEquipComplete();
        }
    }
}
