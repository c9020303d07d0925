/*
 * Interaction event that carries only its source component.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	public class PickupInteractionEvent : InteractionEvent
	{
		public PickupInteractionEvent(Component source) : base(source)
		{
		}
	}
}
