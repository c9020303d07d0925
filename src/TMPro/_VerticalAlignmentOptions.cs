/*
 * Vertical alignment bits start at 0x100, so they never overlap the horizontal bits, which end at
 * 0x20.
 */
using System;

namespace TMPro
{
	[Flags]
	public enum _VerticalAlignmentOptions
	{
		Top = 0x100,  // 256
		Middle = 0x200, // 512
		Bottom = 0x400, // 1024
		Baseline = 0x800,	// 2048
		Geometry = 0x1000,	// 4096
		Capline = 0x2000 	// 8192
	}
}
