/*
 * A player-controller event carrying nothing beyond the base's Controller.
 */
namespace Playful.SuperLucky.Gameplay.Player
{
	public class PlayerControllerSkidEvent : PlayerControllerEvent
	{
		public PlayerControllerSkidEvent(PlayerController controller) : base(controller)
		{
		}
	}
}
