namespace Playful.SuperLucky.Interactions
{
	/// <summary>
	/// What happens to the player controller when the player collides with a swipe interaction (such as enemies and NPCs).
	/// </summary>
	public enum SwipeResultReaction
	{
		/// <summary>
		/// None is zero, the value of an unset SwipeResultReaction.
		/// </summary>
		None,
		PushBackLight,
		PushBackNormal,
		ReverseVelocity,
		Bonk,
		Chain
	}
}
