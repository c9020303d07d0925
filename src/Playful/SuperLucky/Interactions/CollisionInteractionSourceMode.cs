/*
 * Serializable choice of collision, trigger, both or neither as the source of an interaction.
 */
using System;

namespace Playful.SuperLucky.Interactions
{
	[Serializable]
	public enum CollisionInteractionSourceMode
	{
		None,
		UseCollision,
		UseTrigger,
		UseBoth
	}
}
