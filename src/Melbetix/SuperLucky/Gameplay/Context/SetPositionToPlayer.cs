/*
 * Snaps this object to the player's position every Update, leaving it in place while no player
 * instance exists.
 */
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Context
{
    public class SetPositionToPlayer : MonoBehaviour
    {
        private void Update()
        {
            if (PlayerController.Instance != null)
            {
                transform.position = PlayerController.Instance.transform.position;
            }
        }
    }
}
