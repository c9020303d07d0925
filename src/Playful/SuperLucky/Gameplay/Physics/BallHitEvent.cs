namespace Playful.SuperLucky.Gameplay.Physics
{
	/// <summary>
	/// Tells what a ball hit; AllowCollectablePickups marks hits that may collect pickups.
	/// </summary>
	public class BallHitEvent
	{
		public bool AllowCollectablePickups;
	}
}
