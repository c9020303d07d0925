/*
 * Lets the player edit graphics settings while this panel is enabled and commits them when it is
 * disabled. OnEnable loads the texture, effect, shadow and vsync controls from the global
 * GraphicsSettings instance and listens for preset slider changes. Each preset change refills the
 * three sliders from a throwaway settings object for that preset. OnDisable reads all controls and
 * replaces the global instance only when the preset differs, carrying fullscreen over. It then
 * overwrites the individual values, applies, saves and refreshes the camera's graphics.
 */
using Playful.Unity.Utility;
using Playful.SuperLucky.Camera;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UIAdvancedGraphics : MonoBehaviour
    {
        [SerializeField] private UnityEngine.GameObject _qualitySetting;
        private UIQualityLevelSlider _qualitySlider;
        [SerializeField] private UISlider _textureSlider;
        [SerializeField] private UISlider _effectSlider;
        [SerializeField] private UISlider _shadowSlider;
        [SerializeField] private UIButtonToggle _vsyncButtonToggle;

        void Start()
        {
            // Looked up once here; OnDisable relies on it to read the chosen preset.
            _qualitySlider = _qualitySetting.GetComponentInChildren<UIQualityLevelSlider>();
        }

        void OnEnable()
        {
            UIQualityLevelSlider.OnQualitySliderChanged += OnQualitySliderChanged;

            // The texture slider runs opposite to the enum: the slider shows 3 minus the texture
            // quality, so enum 0 appears as 3 and enum 3 as 0. OnDisable applies the same mapping
            // in reverse.
            _textureSlider.SetValue((float)(3 - (int)GraphicsSettings.Instance.TextureQualitySetting));
            _effectSlider.SetValue((float)GraphicsSettings.Instance.EffectQualitySetting);
            _shadowSlider.SetValue((float)GraphicsSettings.Instance.Shadows);
            _vsyncButtonToggle.Value = GraphicsSettings.Instance.VSyncEnabled;
        }
        
        private void OnQualitySliderChanged(GraphicsSettings.Preset newPreset)
        {
            // Preview only. This settings object is discarded, and nothing is applied until
            // OnDisable.
            var settings = new GraphicsSettings(newPreset, true);
            _textureSlider.SetValue((3 - (int)settings.TextureQualitySetting));
            _effectSlider.SetValue((float)settings.EffectQualitySetting);
            _shadowSlider.SetValue((float)settings.Shadows);
        }

        void OnDisable()
        {
            UIQualityLevelSlider.OnQualitySliderChanged -= OnQualitySliderChanged;
            
            // Slider values are floats and are rounded to the nearest integer before being cast to
            // enums, so 1.6 becomes preset 2.
            var qualityPreset = (GraphicsSettings.Preset)Mathf.RoundToInt(_qualitySlider.Slider.Value);
            var textureQuality = Mathf.RoundToInt(_textureSlider.Value);
            var effectQuality = Mathf.RoundToInt(_effectSlider.Value);
            var shadowSetting = Mathf.RoundToInt(_shadowSlider.Value);

            var bCleanStart = false;
            // Only a changed preset builds a new settings object. The fullscreen mode is read
            // first and restored so the new object keeps it.
            if (qualityPreset != GraphicsSettings.Instance.CurrentPreset)
            {
                var fullscreen = GraphicsSettings.Instance.FullScreenSetting;
                GraphicsSettings.Instance = new GraphicsSettings(qualityPreset, true);
                GraphicsSettings.Instance.FullScreenSetting = fullscreen;
            }

            // Individual values are written after any preset rebuild, so the slider edits override
            // what the preset set.
            GraphicsSettings.Instance.Shadows = (UnityEngine.ShadowQuality)shadowSetting;
            GraphicsSettings.Instance.EffectQualitySetting = (GraphicsSettings.EffectQuality)effectQuality;
            GraphicsSettings.Instance.TextureQualitySetting = (GraphicsSettings.TextureQuality)(3 - textureQuality);
            GraphicsSettings.Instance.VSyncEnabled = _vsyncButtonToggle.Value;

            // Passes false for a clean start, unlike the fullscreen toggle, which passes true.
            GraphicsSettings.Instance.ApplyAllSettings(bCleanStart);
            GraphicsSettings.Instance.Save();

            // The camera refresh happens only when a camera manager exists.
            if (CameraManager.Instance != null)
            {
                CameraManager.Instance.ApplyCameraGraphicsSettings();
            }
        }
    }
}
