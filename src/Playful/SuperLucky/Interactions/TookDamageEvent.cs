/*
 * Interaction event that carries an NPC health value supplied by its source in a public field.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	public class TookDamageEvent : InteractionEvent
	{
		public int CurrentNpcHealth;

		public TookDamageEvent(Component sourceComponent, int currentNpcHealth) : base(sourceComponent)
		{
			CurrentNpcHealth = currentNpcHealth;
		}
	}
}
