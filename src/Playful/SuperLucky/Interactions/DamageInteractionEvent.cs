/*
 * Carries the details of a hit (damage type, amount, death type and duration, direction,
 * burrow-bump flag and enemy type) from a source component to whatever receives it. Only
 * direction, the burrow-bump flag and enemy type can change after construction, and a static
 * helper maps a damage type to an index.
 */
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	public class DamageInteractionEvent : InteractionEvent
	{
		public DamageInteractionEvent(Component source, DamageType damageType = DamageType.Default, int damage = 1, DeathType deathType = DeathType.Damage, Vector3 direction = default(Vector3), float deathDuration = 0f, bool hasCustomBurrowBump = false, NPCElement.EnemyType enemyTypeValue = NPCElement.EnemyType.Unknown) : base(source)
		{
			this.DamageType = damageType;
			this.DeathType = deathType;
			this.Damage = damage;
			this.Direction = direction;
			this.DeathDuration = deathDuration;
			this.HasCustomBurrowBumpFeedback = hasCustomBurrowBump;
			this.EnemyTypeValue = enemyTypeValue;
		}

		public DamageType DamageType { get; private set; }

		public DeathType DeathType { get; private set; }

		public float DeathDuration { get; private set; }

		public int Damage { get; private set; }

		public Vector3 Direction { get; set; }

		public bool HasCustomBurrowBumpFeedback { get; set; }

		public NPCElement.EnemyType EnemyTypeValue { get; set; }

		/// <summary>
		/// Returns the position of the lowest set bit among the first 32, or 0 for Default,
		/// Burrowed or no bit set; e.g. a combined value of 20 (bits 2 and 4), if it is neither
		/// Default nor Burrowed, gives 2.
		/// </summary>
		public static int GetIndexDamageFromDamageType(DamageType damageType)
		{
			if (damageType == DamageType.Default)
			{
				return 0;
			}
			if (damageType == DamageType.Burrowed)
			{
				return 0;
			}
			for (int i = 0; i < 32; i++)
			{
				if ((damageType & (DamageType)(1 << i)) != (DamageType)0)
				{
					return i;
				}
			}
			return 0;
		}
	}
}
