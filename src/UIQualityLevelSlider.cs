using System;
using Playful.Unity.Utility;
using UnityEngine;

/// <summary>
/// The graphics preset slider. It opens on the current preset and announces every preset the
/// slider is moved to; nothing is applied until the options menu closes.
/// </summary>
public class UIQualityLevelSlider : MonoBehaviour
{
    public UISlider Slider;

    public static event Action<GraphicsSettings.Preset> OnQualitySliderChanged;

    private int _lastPreset = -1;

    public int GetCurrentQualityIndex()
    {
        return (int)(GraphicsSettings.Instance != null ? GraphicsSettings.Instance.CurrentPreset : GraphicsSettings.DefaultPreset);
    }

    public void SetToDefault()
    {
        Slider.SetValue((float)GraphicsSettings.DefaultPreset);
    }

    private void OnEnable()
    {
        if (Slider == null)
            return;
        _lastPreset = GetCurrentQualityIndex();
        Slider.SetValue(_lastPreset);
    }

    private void Update()
    {
        if (Slider == null)
            return;
        int preset = Mathf.RoundToInt(Slider.Value);
        if (preset == _lastPreset)
            return;
        _lastPreset = preset;
        if (OnQualitySliderChanged != null)
            OnQualitySliderChanged((GraphicsSettings.Preset)preset);
    }
}
