using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Interactions;
using UnityEngine;

/// <summary>
/// HelperFunctions' radius damage, apart because it sends the interaction events.
/// </summary>
public static partial class HelperFunctions
{
    public static void DamageInRadius(GameObject source, float radius, bool damagePlayer, DamageType damageType = DamageType.Default, GameObject ignore = null)
    {
        DamageInRadius(source, source.transform.position, radius, damagePlayer, damageType, ignore);
    }

    /// <summary>
    /// Sends one damage event to each object with local events whose collider lies within the
    /// radius, the player only when damagePlayer is set; the source and the ignored object are spared.
    /// </summary>
    public static void DamageInRadius(GameObject source, Vector3 position, float radius, bool damagePlayer, DamageType damageType = DamageType.Default, GameObject ignore = null)
    {
        var damaged = new HashSet<GameObject>();
        foreach (Collider collider in UnityEngine.Physics.OverlapSphere(position, radius))
        {
            var events = collider.FindLocalEvents();
            if (events == null)
                continue;
            GameObject target = events.gameObject;
            if (target == source || target == ignore || !damaged.Add(target))
                continue;
            if (!damagePlayer && target.CompareTag("Player"))
                continue;
            Vector3 direction = target.transform.position - position;
            events.Events.SendEvent(new DamageInteractionEvent(source.transform, damageType, 1, DeathType.Damage, direction.normalized));
        }
    }
}
