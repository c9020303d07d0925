using System;

namespace TMPro
{
	// Determines Horizontal and Vertical Alignment of Text objects.
	[Flags]
	public enum _HorizontalAlignmentOptions
	{
		/// <summary>
		/// Horizontal bits stay below 0x100, so they OR with vertical flags without overlap, e.g.
		/// Left | Top is 0x101.
		/// </summary>
		Left = 0x1,		// 1
		Center = 0x2,	// 2
		Right = 0x4,	// 4
		Justified = 0x8, 	// 8
		Flush = 0x10, 		// 16
		Geometry = 0x20		// 32
	}
}
