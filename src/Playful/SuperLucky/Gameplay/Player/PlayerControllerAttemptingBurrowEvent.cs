namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent when the player tries to burrow; a listener that handles the burrow cancels it.
	/// </summary>
	public class PlayerControllerAttemptingBurrowEvent : PlayerControllerEvent
	{
		public PlayerControllerAttemptingBurrowEvent(PlayerController controller) : base(controller)
		{
		}
	}
}
