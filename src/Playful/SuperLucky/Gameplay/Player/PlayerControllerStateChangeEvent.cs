namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent before the controller state changes; CurrentState is the state being left.
	/// </summary>
	public class PlayerControllerStateChangeEvent : PlayerControllerEvent
	{
		public PlayerControllerStateChangeEvent(PlayerController controller, PlayerControllerState newState) : base(controller)
		{
			CurrentState = controller.ControllerState;
			NewState = newState;
		}

		public PlayerControllerState CurrentState { get; private set; }
		public PlayerControllerState NewState { get; private set; }
	}
}
