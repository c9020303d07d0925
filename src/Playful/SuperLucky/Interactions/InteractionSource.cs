/*
 * Base component that registers for collision interaction events on Start and forwards each one to
 * the subclass's OnCollisionInteraction only when GetCanRespondTo allows it. That check rejects
 * disabled components, null events and the None setting, passes everything under All, and
 * otherwise matches the event's trigger flag against RespondsTo.
 */
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    #region InteractionSource
	public abstract class InteractionSource : Element
	{
		[Tooltip("Whether to respond to triggers, collision, none, or both.")]
		public InteractionResponseTrigger RespondsTo = InteractionResponseTrigger.All;

        /// <summary>
        /// Checks whether the source would even want to reply to the event
        /// </summary>
        public bool GetCanRespondTo(CollisionInteractionEvent e)
        {
			// disabled?
			if (!enabled)
			{
				return false;
			}

            if ((e == null) || (RespondsTo == InteractionResponseTrigger.None))
            {
                return false;
            }

            if (RespondsTo == InteractionResponseTrigger.All)
            {
                return true;
            }

            // Under a Trigger-only setting, a trigger contact passes and a solid collision is
            // rejected; Collision-only works the other way round.
            var responseTrigger = e.IsTrigger ? InteractionResponseTrigger.Trigger : InteractionResponseTrigger.Collision;
            return RespondsTo == responseTrigger;
        }

		void OnCollisionEvent(CollisionInteractionEvent e)
		{
            if (GetCanRespondTo(e))
            {
				OnCollisionInteraction(e);
            }
		}

		protected abstract void OnCollisionInteraction(CollisionInteractionEvent e);

		protected virtual void Start()
		{
			Events.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionEvent);
		}
	} 
	#endregion
}
