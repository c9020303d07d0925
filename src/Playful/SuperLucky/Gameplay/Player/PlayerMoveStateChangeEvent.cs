namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent before the move state changes; CurrentState is the state being left.
	/// </summary>
	public class PlayerMoveStateChangeEvent : PlayerControllerEvent
	{
		public PlayerMoveStateChangeEvent(PlayerController controller, PlayerMoveState newState) : base(controller)
		{
			CurrentState = controller.MoveState;
			NewState = newState;
		}

		public PlayerMoveState CurrentState { get; private set; }
		public PlayerMoveState NewState { get; private set; }
	}
}
