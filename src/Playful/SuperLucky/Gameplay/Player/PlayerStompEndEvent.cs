/*
 * An event type that adds no data beyond the controller passed to PlayerControllerEvent.
 */
namespace Playful.SuperLucky.Gameplay.Player
{
	public class PlayerStompEndEvent : PlayerControllerEvent
	{
		public PlayerStompEndEvent(PlayerController controller) : base(controller)
		{
		}
	}
}
