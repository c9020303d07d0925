namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent after the player was warped to a new position.
	/// </summary>
	public class PlayerWarpEvent : PlayerControllerEvent
	{
		public PlayerWarpEvent(PlayerController controller) : base(controller)
		{
		}
	}
}
