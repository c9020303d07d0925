using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

/// <summary>
/// Hurts the player on contact: an always lethal hit kills outright (negative damage), any other
/// hit takes one point of health, pushing away from this object.
/// </summary>
public class KillPlayerOnHit : TriggerOnPlayerCollision
{
    public bool AlwaysLethal = true;

    protected override void OnPlayerEnter(PlayerController player)
    {
        if (!enabled || player == null)
        {
            return;
        }
        Vector3 direction = player.transform.position - transform.position;
        direction.y = 0f;
        player.Events.SendEvent(new DamageInteractionEvent(this, DamageType.Default, AlwaysLethal ? -1 : 1, DeathType.Damage, direction.normalized));
    }
}
