namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent by the aim reticle once it has made the state the player reads its aim from.
	/// </summary>
	public class PlayerAimReticleInitializationEvent
	{
		public PlayerAimReticleInitializationEvent(AimReticleState reticleState)
		{
			ReticleState = reticleState;
		}

		public AimReticleState ReticleState { get; private set; }
	}
}
