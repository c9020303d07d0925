/*
 * Keeps the normalized velocity of each silent or accepted throw event in MomentumDirection;
 * consumed throws leave the previous value in place.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	public class MomentumFudge : Element
	{
		void OnThrow(ThrowInteractionEvent e)
		{
			if (e.IsSilentOrAccepted)
			{
				// set for climbing.
				MomentumDirection = e.Velocity.normalized;
			}
		}

        void Start()
        {
			Events.RegisterEventHandler<ThrowInteractionEvent>(OnThrow);
        }

        public Vector3 MomentumDirection;
	}
}
