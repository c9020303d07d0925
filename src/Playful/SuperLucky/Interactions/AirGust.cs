/*
 * Trigger volume that lifts a gliding player: each stay callback while the player's collider is
 * inside switches the glide motor to upward acceleration, and leaving switches it back to
 * downward.
 */
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Extensions;
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public class AirGust : MonoBehaviour
    {
        private void OnTriggerStay(Collider col)
        {
            if (col.IsPlayerCollider())
            {
                // The cast gives null for any other motor, so a player who starts gliding inside
                // the gust is caught on the next stay callback.
                PlayerGlideMotor pm = PlayerController.Instance.ActiveMotor as PlayerGlideMotor;
                if (pm != null)
                {
                    pm.SetUpwardsGlideAcceleration();
                }
            }
        }

        private void OnTriggerExit(Collider col)
        {
            if (col.IsPlayerCollider())
            {
                PlayerGlideMotor pm = PlayerController.Instance.ActiveMotor as PlayerGlideMotor;
                if (pm != null)
                {
                    pm.SetDownwardsGlideAcceleration();
                }
            }
        }
    }
}
