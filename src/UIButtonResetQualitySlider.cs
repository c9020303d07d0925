/*
 * A button that resets the assigned quality slider to its default on click, and disables itself
 * with an error at start if no slider is set.
 */
using UnityEngine;
using Playful.Unity.Debug;

public class UIButtonResetQualitySlider : UIButton
{
    [SerializeField]
    private UIQualityLevelSlider _qualitySlider;

    /// <summary>
    /// Hides the base Start and calls it first, so the base setup happens before the slider check.
    /// </summary>
    protected void Start()
    {
        base.Start();

        if (_qualitySlider == null)
        {
            enabled = false;
            DebugPlayful.LogError("No quality slider set for UIButtonResetQualtiySlider on GameObject: " + gameObject.name);
        }
    }

    protected override void OnClick()
    {
        base.OnClick();

        _qualitySlider.SetToDefault();
    }
}
