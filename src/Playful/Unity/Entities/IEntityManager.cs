/*
 * Entity contract that classifies a GameObject, exposes the active player, and attempts to deal
 * damage at a given position and hit normal.
 */
using UnityEngine;
using Playful.SuperLucky.Interactions;

namespace Playful.Unity.Entities
{
	public interface IEntityManager
	{
		EntityType GetEntityType(GameObject go);

		/// <summary>
		/// Returns a bool to report the attempt's result; when omitted, dmgType is
		/// DamageType.Default.
		/// </summary>
		bool TryDealDamage(Component source, GameObject target, int damageAmount, string damageEffect, Vector3 damagePosition, Vector3 hitNormal, DamageType dmgType = DamageType.Default);
		IPlayer GetActivePlayer();
	}
}
