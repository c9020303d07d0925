using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent to what lies within reach of the end of a stomp.
	/// </summary>
	public class AreaOfEffectEvent
	{
		public AreaOfEffectEvent(Vector3 origin)
		{
			Origin = origin;
		}

		public Vector3 Origin { get; private set; }
	}
}
