/*
 * Sends a BurrowStateEvent to any collider that touches this object: it either passes the mound
 * flag (Toggle mode) or always begins or always ends a burrow. All collision and stay callbacks
 * funnel into OnTriggerEnter, so _activateOnEnter gates every path. The stay paths also need both
 * _isBurrowMound and _activateOnStay.
 */
using Playful.Events;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Burrow
{
	public class BurrowStateChanger : Element
	{
		[SerializeField]
		private BurrowChangeType _burrowChanger;
		
		[SerializeField]
		private bool _isBurrowMound = true;

		[SerializeField] private bool _activateOnEnter = true;

		[SerializeField] private bool _activateOnStay = true;
		
		private void OnCollisionEnter(Collision collision)
		{
			if (!_activateOnEnter)
			{
				return;
			}

			OnTriggerEnter(collision.collider);
		}

		private void OnCollisionStay(Collision collision)
		{
			//be allowed to enter the burrow the whole time
			if (!_isBurrowMound || !_activateOnStay)
			{
				return;
			}
			OnTriggerEnter(collision.collider);
		}

		private void OnTriggerStay(Collider collider)
		{
			if (!_isBurrowMound || !_activateOnStay)
			{
				return;
			}
			OnTriggerEnter(collider);
		}
		
		private void OnTriggerEnter(Collider collider)
		{
			if (!_activateOnEnter)
			{
				return;
			}

			switch (_burrowChanger)
			{
				case BurrowChangeType.Toggle:
					// Toggle mode passes the mound flag, so what this event asks for depends on
					// how the object is configured.
					collider.SendEvent(new BurrowStateEvent(this, _isBurrowMound));
					break;
				case BurrowChangeType.AlwaysEnter:
					collider.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.BeginBurrow));
					break;
				case BurrowChangeType.AlwaysExit:
					collider.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.EndBurrow));
					break;
				// Any value outside the three cases sends nothing.
				default:
					break;
			}
		}

		private enum BurrowChangeType
		{
			Toggle,
			AlwaysEnter,
			AlwaysExit
		}
	}
}
