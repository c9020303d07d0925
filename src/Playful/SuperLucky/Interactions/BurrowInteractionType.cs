using System;

namespace Playful.SuperLucky.Interactions
{
	/// <summary>
	/// How a particular burrow location handles a burrow attempt.
	/// </summary>
	[Flags]
	public enum BurrowInteractionType
	{
		/// <summary>
		/// The burrow location just allows you to pass under it, uninteracted. The player's movement will also look normal, as they just pass under the burrow site.
		/// </summary>
		PassUnder,

		/// <summary>
		/// The burrow will simply "bump" instead of doing a full burrow. It will interact with the caller, and Fox will appear to rise but not all the way.
		/// </summary>
		Bump,

		/// <summary>
		/// Normally when bumping into a burrow location, the interactable itself will handle the burrow attempt - for physical objects it will bump forward, and for boss
		/// objects it will usually surface like a normal burrow spot. The "Dive" type will simply allow the burrow interaction to break.
		/// </summary>
		Dive,

		/// <summary>
		/// A burrowing player passes through the location and carries on.
		/// </summary>
		Continue
	}
}
