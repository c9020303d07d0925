/*
 * On a damage response, forces a NpcBurrowChasingController on the NPC out of its burrow and plays
 * the unburrow effect. With a damage event, the unburrow lasts twice its death duration, so 0.5
 * gives 1; with no damage event it lasts 1. It can also send an EndBurrow event to the player.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers {
	using Player;

	public class NpcUnBurrowDamageResponse : NpcDamageResponse {

		#region Serialized Inspector Members

		[SerializeField]
		private string _unburrowEffect = "UnburrowEffectLinked";
		[SerializeField]
		private bool _shouldUnburrowPlayer = false; 
		#endregion

		protected override void DamageResponseHandler(HealthStateChangeEvent e) {

			// Call the burrow controller's function for non-mutual AI dependency
			NpcBurrowChasingController burrowController = NPC.GetComponent<NpcBurrowChasingController>();
			if (burrowController != null) {
				if(e.DamageInteractionEvent != null) {
					EffectUtil.PlayEffect(this, _unburrowEffect);
					burrowController.ForceUnBurrow(e.DamageInteractionEvent.DeathDuration * 2f);
				}
				else {
					EffectUtil.PlayEffect(this, _unburrowEffect);
					burrowController.ForceUnBurrow(1f);
				}
			}

			// Sent even when the NPC has no burrow controller.
			if(_shouldUnburrowPlayer) {
				// call unburrow for player as well
				PlayerController.Instance.Events.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.EndBurrow));
			}
		}
	}
}
