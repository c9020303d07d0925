/*
 * PropertyAttribute that keeps an enum name, passed as a string, for a serialized field.
 */
using UnityEngine;

namespace Playful.SuperLucky.EditorHelpers
{
	public class EnumBitFlagAttribute : PropertyAttribute
	{
	    public string EnumName { get; private set; }

	    public EnumBitFlagAttribute(string name)
	    {
	        EnumName = name;
	    }
	}
}
