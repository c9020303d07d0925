namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Asks the player's visuals to fire an animator trigger.
	/// </summary>
	public class TriggerAnimationEvent
	{
		public TriggerAnimationEvent(string animTrigger)
		{
			AnimTrigger = animTrigger;
		}

		public string AnimTrigger { get; private set; }
	}
}
