namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent to what a stomping player lands on. A receiver sets EndsStomp to end the stomp there.
	/// </summary>
	public class PlayerStompEvent : PlayerControllerEvent
	{
		public PlayerStompEvent(PlayerController controller) : base(controller)
		{
		}

		public bool EndsStomp { get; set; }
		public bool IsTailSwipe { get; set; }
	}
}
