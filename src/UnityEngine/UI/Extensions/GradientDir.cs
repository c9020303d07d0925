/*
 * Gradient directions: vertical, horizontal, or either diagonal.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
	public enum GradientDir
	{
		Vertical,
		Horizontal,
		DiagonalLeftToRight,
		DiagonalRightToLeft
	}
}
