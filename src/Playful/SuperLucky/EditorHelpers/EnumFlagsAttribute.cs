/*
 * Parameterless PropertyAttribute that only tags a serialized field and stores no data.
 */
using UnityEngine;

namespace Playful.SuperLucky.EditorHelpers
{
	/// <summary>
	/// Based on http://blogs.unity3d.com/2012/10/25/unity-d-cookbook-change-the-enum-flags-display/
	/// </summary>
	public class EnumFlagsAttribute : PropertyAttribute
	{
	    public EnumFlagsAttribute() { }
	}
}
