using Playful.Events;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// A place the player can perch on: at an anchor, or along a spline. A player entering its
	/// trigger is sent a Request, which the perching motor accepts when it takes the perch.
	/// </summary>
	public class PlayerPerchPoint : MonoBehaviour
	{
		public class Request : InteractionEvent
		{
			public Request(Component source, Transform targetAnchor, Spline targetSpline, bool forceAnchor) : base(source)
			{
				TargetAnchor = targetAnchor;
				TargetSpline = targetSpline;
				ForceAnchor = forceAnchor;
			}

			public Transform TargetAnchor { get; private set; }
			public Spline TargetSpline { get; private set; }
			public bool ForceAnchor { get; private set; }
		}

		/// <summary>
		/// Where the player perches; this transform when empty.
		/// </summary>
		public Transform AnchorOverride;

		/// <summary>
		/// When set, the player walks along this spline instead of standing at the anchor.
		/// </summary>
		public Spline PerchSpline;

		/// <summary>
		/// Perch even on the anchor the player just left.
		/// </summary>
		public bool ForceAnchor;

		private void OnTriggerEnter(Collider other)
		{
			var player = other.GetComponentInParent<PlayerController>();
			if (player != null)
			{
				player.SendEvent(new Request(this, AnchorOverride != null ? AnchorOverride : transform, PerchSpline, ForceAnchor));
			}
		}
	}
}
