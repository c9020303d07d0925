using System;

namespace Playful.SuperLucky.Interactions
{
	/// <summary>
	/// Map to the proper callbacks to the proper interaction trigger points.
	/// e.g. A collision could respond with "Push back" behavior with InteractionResultReaction.
	/// NOTE: Mixed Interactions use TailSwipe and Collision interactions to define hitboxes,
	/// therefore there is no reason for there to be "All" interaction trigger points.
	/// Normally "InteractionResponseTrigger" occurs for the local player.
	/// </summary>
	[Flags]
	public enum InteractionResponseTrigger
	{
		None = 0,
		Collision = 1 << 0,
		Trigger = 1 << 1,
		/// <summary>
		/// All equals 3, both bits, so a test against All needs both Collision and Trigger set.
		/// </summary>
		All = Collision | Trigger
	}
}
