using System;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

/// <summary>
/// Hurts the player on contact. The NPC's and the player's collision handlers hand each contact to
/// HandlePlayerCollision; unless a subclass takes the contact (a squish), a live, unstunned NPC that
/// can damage the player hits them once per interaction cooldown.
/// </summary>
public class ResponseKillsPlayerOnHitElement : Element
{
    public bool CanDamagePlayer = true;

    public event Action OnDamagePlayer;

    protected NPCElement _npc;

    protected virtual void Awake()
    {
        _npc = GetComponent<NPCElement>();
    }

    public void HandlePlayerCollision(PlayerController controller, Vector3 hitNormal)
    {
        if (!enabled || controller == null)
            return;

        if (!TryPlayerCollision(controller, hitNormal) || !CanDamagePlayer)
            return;

        if (_npc != null && (!_npc.ShouldSimulate || _npc.IsPlayerInteractionOnCooldown))
            return;

        NPCElement.EnemyType enemyType = NPCElement.EnemyType.Unknown;
        if (_npc != null)
        {
            _npc.CooldownPlayerInteraction();
            enemyType = _npc.EnemyTypeValue;
        }

        Vector3 direction = controller.transform.position - transform.position;
        direction.y = 0f;
        controller.Events.SendEvent(new DamageInteractionEvent(this, DamageType.Default, 1, DeathType.Damage, direction.normalized, 0f, false, enemyType));

        if (OnDamagePlayer != null)
            OnDamagePlayer();

        if (_npc == null)
            return;

        if (_npc.KnockbackAfterDamaging)
            _npc.KnockbackFromPlayer();
        if (_npc.TauntAfterDamaging)
            _npc.Visual.TriggerTaunt();
        if (_npc.WaitsAfterDamaging)
            _npc.WaitFor(_npc.WaitDurationAfterAlert);
    }

    /// <summary>
    /// Returns true to let the contact hurt the player, false when it was handled otherwise.
    /// </summary>
    protected virtual bool TryPlayerCollision(PlayerController controller, Vector3 hitNormal)
    {
        return true;
    }
}
