/*
 * Units for tag values: pixels, font units or percentage.
 */
namespace TMPro
{
	public enum TagUnits
	{
		Pixels,
		FontUnits,
		Percentage
	}
}
