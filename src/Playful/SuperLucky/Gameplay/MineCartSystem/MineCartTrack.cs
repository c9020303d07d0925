using Playful.Events;
using Playful.SuperLucky.Gameplay.Motors.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.MineCartSystem
{
	/// <summary>
	/// A rail for the mine cart, laid along the Spline on this object or under it. A riding player
	/// touching its trigger is told about the track so the cart can take it. A stomp landing on the
	/// track is passed on to everything within StompRadius of the stomping cart.
	/// </summary>
	public class MineCartTrack : MonoBehaviour
	{
		public bool ExitCartWhenTrackEnds;
		public float StompRadius = 3f;

		private void Start()
		{
			this.RegisterEventHandler<MineCartTrackEvent>(OnTrackEvent);
		}

		private void OnTriggerEnter(Collider other)
		{
			var motor = other.GetComponentInParent<PlayerMineCartMotor>();
			if (motor != null)
			{
				motor.SendEvent(new MineCartTrackEvent(this, this, false));
			}
		}

		private void OnTrackEvent(MineCartTrackEvent e)
		{
			if (!e.IsMineCartStomp || e.SourceComponent == null)
			{
				return;
			}

			foreach (var hit in UnityEngine.Physics.OverlapSphere(e.SourceComponent.transform.position, StompRadius))
			{
				if (hit.transform.root != e.SourceComponent.transform.root)
				{
					hit.SendEvent(e);
				}
			}
		}
	}
}
