/*
 * Starts a burrow dash toward a set destination when an object on the Player layer enters this
 * trigger. Two BurrowStateEvents go to the player's event bus. The first targets the destination
 * and carries the autopilot flag, its duration and the boosted speed. The second applies the
 * boosted speed for the autopilot time plus the boost time after it, 0.5 + 1 = 1.5 s by default.
 * Nothing is sent when no destination is set.
 */
namespace Playful.SuperLucky.Interactions {
	using Gameplay.Player;
	using UnityEngine;
	using Events;
	using Camera;
	using Unity.Events;


	public class BurrowSpeedPad : MonoBehaviour {

		#region Fields
		[SerializeField]
		private Transform _destination;

		[SerializeField]
		private float _boostedSpeed = -1;

		[SerializeField]
		private bool _autopilot = true;

		[Tooltip("If autopilot set to false, still autopilot for this amount of time")]
		[SerializeField]
		private float _autoPilotDuration = 0.5f;

		[SerializeField]
		private float _boostDurationAfterAutoPilot = 1f;

		#endregion

		#region ENGINE

		private void OnTriggerEnter(Collider other) {
			if(_destination == null) {
				return;
			}
			if(other.gameObject.layer != LayerMask.NameToLayer("Player")) {
				return;
			}

			// Sent whether or not _autopilot is set; the events carry the flag and _autoPilotDuration.
			{
				BurrowStateEvent autoPilotEvent = new BurrowStateEvent(this, _destination, false, "Exit Burrow Dash", true, _autopilot, _autoPilotDuration, _boostedSpeed);
				BurrowStateEvent boostEvent = new BurrowStateEvent(this, _boostedSpeed, _autoPilotDuration + _boostDurationAfterAutoPilot);
				PlayerController.Instance.Events.SendEvent(autoPilotEvent);
				PlayerController.Instance.Events.SendEvent(boostEvent);
			}
		}
		#endregion
	}
}
