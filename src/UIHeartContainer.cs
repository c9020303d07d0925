using UnityEngine;

/// <summary>
/// One heart slot in the health display; switches between full and empty models and plays its
/// effect when that changes.
/// </summary>
public class UIHeartContainer : UIObjectContainer
{
    public GameObject FullHeart;	//Model for full heart
    public GameObject EmptyHeart;	//Model for empty heart

	public bool SetVisibleOnStart;
	public bool InheritScaleFromParent;	//Only needed for pausing animation; use this to avoid a regressive stack.

	protected override void Start ()
	{
		// Set before base Start so the first visibility pass uses the configured value.
		Visible = SetVisibleOnStart;

		base.Start();
	}

	protected override void OnVisibleChange ()
	{
		_toShow.SetActive(Visible);
	}

	protected override void UpdateVisuals ()
	{
		//Turn on the full heart if this heart is full
		if(FullHeart != null)
		{
			FullHeart.SetActive(On);
		}

		//Turn on the empty heart if this heart is empty
		if(EmptyHeart != null)
		{
			EmptyHeart.SetActive(!On);
		}
	}

	protected override void OnStateChange ()
	{
		UpdateVisuals ();

		//Play FX on the new heart
		GameObject fx = DoEffects ();

		//The heart container might be scaled up for level completion (like pause menu); but we'll want these effects to scale apropriately so they don't look small
		if(InheritScaleFromParent && fx != null && transform.parent != null)
		{
			// Multiplies per axis, so a parent at scale 2 doubles an effect scale of 1 to 2.
			fx.transform.localScale = new Vector3(
				fx.transform.localScale.x * transform.parent.localScale.x, 
				fx.transform.localScale.y * transform.parent.localScale.y, 
				fx.transform.localScale.z * transform.parent.localScale.z);
		}
	}
}
