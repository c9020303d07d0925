namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent to what the player hit from below while rising.
	/// </summary>
	public class PlayerBonkEvent : PlayerControllerEvent
	{
		public PlayerBonkEvent(PlayerController controller) : base(controller)
		{
		}
	}
}
