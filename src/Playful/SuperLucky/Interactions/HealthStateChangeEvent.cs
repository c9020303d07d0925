/*
 * Records a change between two health states with its invulnerability time, prior alive flag and
 * an optional causing damage event, all fixed at construction.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	public class HealthStateChangeEvent : InteractionEvent
    {
		public HealthStateChangeEvent(Component source, int currentState, int newState, bool wasAlive, float invulTime = 0f, DamageInteractionEvent damageInteractionEvent = null) : base(source)
		{
			CurrentState = currentState;
			NewState = newState;
			InvulnerableDuration = invulTime;
            DamageInteractionEvent = damageInteractionEvent;
			WasAlive = wasAlive;
		}

		public int CurrentState { get; private set; }

		public int NewState { get; private set; }

		public float InvulnerableDuration { get; private set; }

		public bool WasAlive { get; private set; }

        public DamageInteractionEvent DamageInteractionEvent { get; private set; }

        public bool IsDamaging
		{
			get
			{
				// A drop in state counts as damage, e.g. 3 to 2 is damaging while 2 to 3 or an
				// unchanged state is not.
				return CurrentState > NewState;
			}
		}
	}
}
