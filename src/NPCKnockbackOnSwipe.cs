/*
 * Reacts only to tail-swipe collisions while enabled. It stuns the NPC for StunDuration and
 * launches it KnockbackDistance horizontally away from the player.
 */
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

[AddComponentMenu("")]
[System.Obsolete("Use NpcKnockbackResponse instead")]
public class NPCKnockbackOnSwipe : NPCModifier
{
	public float StunDuration = 2f;

	public float KnockbackDistance = 4f;

	public float MinimumKnockbackSpeed = 16f;

	private void OnTailSwipe(Playful.SuperLucky.Gameplay.Player.PlayerCollisionEvent e)
	{
		if (base.enabled)
		{
			if (e.CollisionType != Playful.SuperLucky.Gameplay.Player.PlayerCollisionType.TailSwipe)
			{
				return;
			}
			NPC.StunFor(StunDuration);
			Vector3 knockback = base.transform.position - e.Controller.transform.position;
			knockback.y = 0f;
			// If the NPC and the player share a horizontal position, normalising gives zero and
			// the target is the NPC's own position.
			knockback.Normalize();
			knockback *= KnockbackDistance;
			HelperFunctions.LaunchAt(NPC, base.transform.position + knockback, useGravity: true, MinimumKnockbackSpeed);
		}
	}

	private void Start()
	{
		base.Events.RegisterEventHandler<Playful.SuperLucky.Gameplay.Player.PlayerCollisionEvent>(OnTailSwipe);
	}
}
