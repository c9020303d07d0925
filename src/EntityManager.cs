using Playful.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.Unity.Entities
{
	/// <summary>
	/// Tells players, NPCs and the world apart and hands damage to whatever an object is, as a damage
	/// interaction event on the object's local events.
	/// </summary>
	public class EntityManager : IEntityManager
	{
		public EntityType GetEntityType(GameObject go)
		{
			if (go.GetComponentInParent<PlayerController>() != null)
			{
				return EntityType.Player;
			}
			if (go.GetComponentInParent<NPCElement>() != null)
			{
				return EntityType.Npc;
			}
			return EntityType.World;
		}

		/// <summary>
		/// False when nothing on the target takes the damage. The damage effect plays where the hit landed.
		/// </summary>
		public bool TryDealDamage(Component source, GameObject target, int damageAmount, string damageEffect, Vector3 damagePosition, Vector3 hitNormal, DamageType dmgType = DamageType.Default)
		{
			if (target == null)
			{
				return false;
			}
			bool taken = target.transform.SendEvent(new DamageInteractionEvent(source, dmgType, damageAmount, DeathType.Damage, -hitNormal));
			if (taken && !string.IsNullOrEmpty(damageEffect) && source != null)
			{
				source.PlayEffectAt(damageEffect, damagePosition);
			}
			return taken;
		}

		public IPlayer GetActivePlayer()
		{
			return PlayerController.Instance;
		}
	}
}
