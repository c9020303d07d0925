using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	// Given when the player/npc has used an item
	public class UseItemEvent : InteractionEvent
	{
		/// <summary>
		/// Carries only who used the item.
		/// </summary>
		public UseItemEvent(Component sourceComponent) : base(sourceComponent)
		{
		}
	}
}
