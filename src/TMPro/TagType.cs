/*
 * Bit flags for the kinds of tag value: numerical, string or color; None is zero.
 */
using System;

namespace TMPro
{
	[Flags]
	public enum TagType
	{
		None = 0x0,
		NumericalValue = 0x1,
		StringValue = 0x2,
		ColorValue = 0x4
	}
}
