using Playful.SuperLucky.Interactions;
using Playful.Events;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
	/// <summary>
	/// Pushes its own rigidbody along the swipe direction when the player swipes it, besides
	/// pushing what collides with it.
	/// </summary>
	public class ApplyForceOnPlayerSwipe : ApplyForceOnCollision
	{
		protected override void Initialize()
		{
			this.FindLocalEvents(true).Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipe);
		}

		private void OnSwipe(SwipeInteractionEvent e)
		{
			Rigidbody body = GetComponentInParent<Rigidbody>();
			if (body != null)
			{
				DoApplyForce(body, body.transform.position, e.Direction);
			}
		}
	}
}
