/*
 * Accepts each bonk interaction this object receives and fires the shared trigger named in
 * _trigger from this object as a manual trigger, while editor gizmos draw that trigger as an
 * output link.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Interactions
{
	public class SendTriggerOnBonk : InteractionReceiver<BonkInteractionEvent>
	{
		[SerializeField]
		[SharedTrigger(VisualLinkType.Trigger, true)]
		private string _trigger;

		public override void OnInteractionEvent(BonkInteractionEvent e)
		{
            e.Accept();
			SharedTrigger.Send(this, _trigger, gameObject, ClockworkTriggerType.Manual);
		}

		private void OnDrawGizmos()
		{
			VisualLinkManager.DrawOutput(_trigger, this, VisualLinkType.Trigger);
		}
	}
}
