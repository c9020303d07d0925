namespace Playful.SuperLucky.Interactions
{
	/// <summary>
	/// This enumeration defines whether or not the interaction has been performed, causing the player or an object to do something specific
	/// due to the interaction that took place. Used for reverting to default behavior if an interaction doesn't happen.
	/// </summary>
	public enum InteractionResult
	{
		/// <summary>
		/// This enum value will indicate that nothing happened silently (e.g. nobody was aware that you did nothing). When you tell an interaction that the result is silent,
		/// the caller will usually not retry or do anything to follow-up, despite knowing that nothing actually happened.
		/// For example, consider bouncing off a pig. If you pass silent to the pig bounce method, the game will just continue, acting as if the call didn't return at all. In this
		/// case, nobody knows / nobody cares, but the method returns silent as a way of communicating to the caller that nothing actually happened (when in truth the caller shouldn't
		/// do anything). For this particular case, silent is tantamount to "without error," aka "it didn't fail."
		///                            
		/// Conversely, if the interaction returns this, the caller will act with its default behavior. If we were to use the pig case, silent is "as if the interaction didn't return," and
		/// unlike standard void functions, it savesf the caller from comparing against null.
		/// </summary>
		Silent,

		/// <summary>
		/// Indicates that something happened, e.g. the interaction was self executed.
		/// </summary>
		Accepted,

		/// <summary>
		/// Used for one-way interactions, e.g. healing... effectively, the target was invoked to perform an action, and it did so. Something occurred, the action is complete, and
		/// nothing needs to be done by the calling object.
		/// </summary>
		Consumed
	}
}
