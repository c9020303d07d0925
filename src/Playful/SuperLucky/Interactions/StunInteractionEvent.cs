using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	// given when something is spin stunned
	public class StunInteractionEvent : InteractionEvent
	{
		/// <summary>
		/// Stun data given to the stunned object, including how it should die.
		/// </summary>
		public int StunComboCount;
		public DamageType DamageType;
		public Vector3 Direction;
		public DeathType DeathType;

		public StunInteractionEvent(Component source, int stunComboCount, DamageType damageType = DamageType.Default, DeathType deathType = DeathType.Damage, Vector3 direction = default(Vector3)) : base(source)
		{
			StunComboCount = stunComboCount;
			DamageType = damageType;
			DeathType = deathType;
			Direction = direction;
		}
	}

	// sent when the thing is stunned so you don't respond to yourself
	public class WasStunnedEvent
	{
		
	}
}
