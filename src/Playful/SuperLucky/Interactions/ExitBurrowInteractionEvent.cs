/*
 * Interaction event that stores a direction and a time-in-air value given at construction; neither
 * can be changed afterwards.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	public class ExitBurrowInteractionEvent : InteractionEvent
	{
		public ExitBurrowInteractionEvent(Component source, Vector3 direction, float timeInAir) : base(source)
		{
			SourceDirection = direction;
			SourceTimeInAir = timeInAir;
		}

		public Vector3 SourceDirection { get; private set; }

		public float SourceTimeInAir { get; private set; }
	}
}
