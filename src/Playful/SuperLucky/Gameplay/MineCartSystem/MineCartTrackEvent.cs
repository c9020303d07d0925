using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.MineCartSystem
{
	/// <summary>
	/// Sent by a track to a riding player it touches, and by the riding player to its track when
	/// a stomp lands on it (IsMineCartStomp), which the track passes on to what is nearby.
	/// </summary>
	public class MineCartTrackEvent : InteractionEvent
	{
		public MineCartTrackEvent(Component source, MineCartTrack track, bool isMineCartStomp) : base(source)
		{
			Track = track;
			IsMineCartStomp = isMineCartStomp;
		}

		public MineCartTrack Track { get; private set; }
		public bool IsMineCartStomp { get; private set; }
	}
}
