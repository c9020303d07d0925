/*
 * Holds inspector-set data with no behaviour of its own: a size category override, and an option
 * to place the origin at this transform plus an offset.
 */
using UnityEngine;


namespace Playful.SuperLucky.Utilities {

	
public class LodSettings : MonoBehaviour
{
	
	public enum SizeCategory
	{
		IgnoreMe,
		OneUnit, 		// 'one unit' is the default size in Unity
		ThreeUnits,
		SixUnits,
		TwelveUnits,
		TwentyFourUnits
	}
	
	[Tooltip("Size category override for this object and all of its child objects.")]
	public SizeCategory SizeOverride;
	
	public bool OverridePosition = false;
	[Tooltip("Treats origin as this transform position + the WorldPositionOffset instead of using the rendererer bounds.")]
	public Vector3 WorldPositionOffset = Vector3.zero;
	
}  // class LodSettings
}  // namespace
