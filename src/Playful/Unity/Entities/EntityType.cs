namespace Playful.Unity.Entities
{
	/// <summary>
	/// Specifies the type of entity the game object holds.
	/// </summary>
	public enum EntityType
	{
		/// <summary>
		/// Player is zero, the value of an unset EntityType.
		/// </summary>
		Player, Npc, World
	}
}
