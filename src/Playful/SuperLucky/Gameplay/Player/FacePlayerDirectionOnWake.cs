/*
 * On Start, turns this object to face the same direction as the player.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
    public class FacePlayerDirectionOnWake : MonoBehaviour
    {
        private void Start()
        {
            PlayerController player = PlayerController.Instance;
            transform.forward = player.transform.forward;
        }
    }
}
