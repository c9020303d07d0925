namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent before the action state changes; CurrentState is the state being left.
	/// </summary>
	public class PlayerControllerActionStateChangeEvent : PlayerControllerEvent
	{
		public PlayerControllerActionStateChangeEvent(PlayerController controller, PlayerActionState newState) : base(controller)
		{
			CurrentState = controller.ActionState;
			NewState = newState;
		}

		public PlayerActionState CurrentState { get; private set; }
		public PlayerActionState NewState { get; private set; }
	}
}
