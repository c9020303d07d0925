/*
 * On Start, registers the subclass's OnInteractionEvent as this element's handler for events of
 * type T.
 */
namespace Playful.SuperLucky.Interactions
{
    using Playful.Unity.Events;
    using Playful.SuperLucky.EditorHelpers;
    using UnityEngine;

	public abstract class InteractionReceiver<T> : Element where T : InteractionEvent
	{
		public abstract void OnInteractionEvent(T e);

		protected virtual void Start()
		{
			Events.RegisterEventHandler<T>(OnInteractionEvent);
		}
	}
}
