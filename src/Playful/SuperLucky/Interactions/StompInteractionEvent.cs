using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	// given when we stomp on something
	public class StompInteractionEvent : InteractionEvent
	{
		/// <summary>
		/// Carries only the source of the stomp.
		/// </summary>
		public StompInteractionEvent(Component source) : base(source)
		{
		}
	}
}
