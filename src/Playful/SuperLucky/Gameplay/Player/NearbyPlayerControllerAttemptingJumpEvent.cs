namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent to burrow ground found just below a falling player who tries to jump; cancelling it
	/// refuses the jump.
	/// </summary>
	public class NearbyPlayerControllerAttemptingJumpEvent : PlayerControllerEvent
	{
		public NearbyPlayerControllerAttemptingJumpEvent(PlayerController controller, PlayerJumpType jumpType) : base(controller)
		{
			AttemptedJumpTyped = jumpType;
		}

		public PlayerJumpType AttemptedJumpTyped { get; private set; }
	}
}
