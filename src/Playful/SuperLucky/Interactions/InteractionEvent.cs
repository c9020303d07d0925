/*
 * Base for interaction events: it records the source component, looks up whether that source
 * carries a PlayerController, and tracks a result that starts Silent. Receivers call Accept or
 * Consume to report how they handled the event, and Consumed cannot be downgraded by a later
 * Accept. SendBack routes a reply event to the source component.
 */
using Playful.Events;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public abstract class InteractionEvent
	{
		public InteractionEvent(Component sourceComponent)
		{
			Init(sourceComponent);
		}

		protected InteractionEvent()
		{ 
		}

		public Component SourceComponent { get; private set; }

		public GameObject SourceObject
		{
			get
			{
				// rely on unity null checking
				if (SourceComponent != null)
				{
					return SourceComponent.gameObject;
				}

				return null;
			}
		}

		public InteractionResult Result { get; private set; }

		public bool IsSilentOrAccepted
		{
			get
			{
				return Result != InteractionResult.Consumed;
			}
		}

        public bool IsSilent
        {
            get
            {
                return Result == InteractionResult.Silent;
            }
        }

		public bool IsAccepted
		{
			get
			{
				return Result == InteractionResult.Accepted;
			}
		}

		public bool IsConsumed
		{
			get
			{
				return Result == InteractionResult.Consumed;
			}
		}

		public bool IsPlayerInteraction { get; private set; }

		public Gameplay.Player.PlayerController Player { get; private set; }

		public void Init(Component sourceComponent)
		{
			SourceComponent = sourceComponent;
			// Init is public, so the result restarts at Silent every time it is called, not only
			// on construction.
			Result = InteractionResult.Silent;

			if (sourceComponent != null)
			{
				Player = sourceComponent.GetComponent<Gameplay.Player.PlayerController>();
				IsPlayerInteraction = Player != null;
			}
		}

		protected void ResetRequestResult()
		{
			Result = InteractionResult.Silent;
		}

		// accepted actions are rejected by a consumer
		public void Accept()
		{
			// Once consumed, Accept leaves the result at Consumed, so a later receiver cannot undo
			// another receiver's consume.
			if (Result != InteractionResult.Consumed)
			{
				Result = InteractionResult.Accepted;
			}
		}

		// consume the event so no more interactions can take place
		public void Consume()
		{
			Result = InteractionResult.Consumed;
		}

		// Normally InteractionSources will only expect some events to come back, so we don't check the type.
		public void SendBack(object eventObject)
		{
			// A destroyed source compares equal to null under Unity's overloaded check, so replies
			// to it are dropped silently, as are null events.
			if (SourceComponent == null || eventObject == null)
			{
				return;
			}

			SourceComponent.SendEvent(eventObject);
		}
	}
}
