/*
 * PropertyAttribute that keeps the Type passed to its constructor in a public field.
 */
using System;
using UnityEngine;

namespace Playful.SuperLucky.EditorHelpers
{
	public class PlayfulEnumAttribute : PropertyAttribute
	{
	    public Type _enumType;

	    public PlayfulEnumAttribute(Type enumType)
	    {
	        _enumType = enumType;
	    }
	}
}
