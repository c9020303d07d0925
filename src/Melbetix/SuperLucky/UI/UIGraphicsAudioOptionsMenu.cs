/*
 * Commits graphics settings when the menu closes. If the quality slider's rounded value differs
 * from the current quality index, a new GraphicsSettings is built from that preset. The settings
 * are then applied, saved and pushed to the cameras.
 */
using Playful.Unity.Utility;
using Playful.SuperLucky.Camera;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UIGraphicsAudioOptionsMenu : MonoBehaviour
    {
        [SerializeField]
        private GameObject _qualitySetting;
        private UIQualityLevelSlider _qualitySlider;
        
        void OnEnable()
        {
            if(_qualitySetting != null)
            {
                _qualitySlider = _qualitySetting.GetComponentInChildren<UIQualityLevelSlider>();
            }
        }

        void OnDisable()
        {
            bool qualityChanged = false;
            
            int roundedValue = 0;

            if (_qualitySlider != null)
            {
                // The slider value is rounded, so 2.6 selects preset 3. Without a slider, nothing
                // counts as changed.
                roundedValue = Mathf.RoundToInt(_qualitySlider.Slider.Value);
                qualityChanged = roundedValue != _qualitySlider.GetCurrentQualityIndex();
            }

            // The full-screen choice is read before Instance may be replaced and is written back
            // afterwards, so a new preset keeps it.
            GraphicsSettings.FullScreen fullScreenSetting = GraphicsSettings.Instance.FullScreenSetting;

            if (qualityChanged)
            {
                GraphicsSettings.Instance = new GraphicsSettings((GraphicsSettings.Preset) roundedValue, true);
            }

            GraphicsSettings.Instance.FullScreenSetting = fullScreenSetting;
            GraphicsSettings.Instance.ApplyAllSettings(false);
            GraphicsSettings.Instance.Save();

            if (CameraManager.Instance != null)
            {
                CameraManager.Instance.ApplyCameraGraphicsSettings();
            }
        }
    }
}
