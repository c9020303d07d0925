using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	// given when we jump on something
	public class JumpInteractionEvent : InteractionEvent
	{
		/// <summary>
		/// Carries only the source; receivers read the player from it.
		/// </summary>
		public JumpInteractionEvent(Component source) : base(source)
		{
		}
	}
}
