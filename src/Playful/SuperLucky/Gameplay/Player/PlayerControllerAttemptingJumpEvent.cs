namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent before a jump starts; cancelling it refuses the jump.
	/// </summary>
	public class PlayerControllerAttemptingJumpEvent : PlayerControllerEvent
	{
		public PlayerControllerAttemptingJumpEvent(PlayerController controller, PlayerJumpType jumpType) : base(controller)
		{
			AttemptedJumpTyped = jumpType;
		}

		public PlayerJumpType AttemptedJumpTyped { get; private set; }
	}
}
