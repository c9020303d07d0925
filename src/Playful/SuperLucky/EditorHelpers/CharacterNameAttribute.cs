using UnityEngine;

namespace Playful.SuperLucky.EditorHelpers
{
	/// <summary>
	/// Marks an int field as an index into the dialogue actor registry, so a drawer can show the
	/// actor's name.
	/// </summary>
	public class CharacterNameAttribute : PropertyAttribute
	{
	}
}
