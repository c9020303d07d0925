using Playful.Unity.Events;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Base for events about the player controller; a listener may cancel what it announces.
	/// </summary>
	public class PlayerControllerEvent : CoreEvent
	{
		public PlayerControllerEvent(PlayerController controller)
		{
			Controller = controller;
		}

		public PlayerController Controller { get; private set; }
	}
}
