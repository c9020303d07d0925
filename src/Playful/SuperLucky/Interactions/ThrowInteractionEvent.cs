/*
 * Interaction event that carries a velocity, set at construction and read-only afterwards.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	// given when something is thrown
	public class ThrowInteractionEvent : InteractionEvent
	{
		public ThrowInteractionEvent(Component source, Vector3 velocity) : base(source)
		{
			Velocity = velocity;
		}

		public Vector3 Velocity { get; private set; }
	}
}
