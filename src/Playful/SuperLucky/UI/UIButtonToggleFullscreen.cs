/*
 * Fullscreen toggle backed by the global graphics settings. It loads as on only for FullScreen.On.
 * A change applies all settings with a clean start, saves and refreshes the camera, but only when
 * the stored mode actually differs.
 */
using Playful.Unity.Utility;
using Playful.SuperLucky.Camera;

namespace Playful.SuperLucky.Ui
{
    public class UIButtonToggleFullscreen : UIButtonToggle
    {
        protected override void UpdateToggleStateFromPersistence()
        {
            _toggleState = GraphicsSettings.Instance.FullScreenSetting == GraphicsSettings.FullScreen.On;
        }

        protected override void ChangePersistentSettings(bool value)
        {
            var oldFullscreenSetting = GraphicsSettings.Instance.FullScreenSetting;
            GraphicsSettings.Instance.FullScreenSetting = value ? GraphicsSettings.FullScreen.On : GraphicsSettings.FullScreen.Off;
            // The guard stops reapplying and saving when Value is reassigned the current mode.
            if (oldFullscreenSetting != GraphicsSettings.Instance.FullScreenSetting)
            {
                GraphicsSettings.Instance.ApplyAllSettings(true);
                GraphicsSettings.Instance.Save();
                
                if (CameraManager.Instance != null)
                {
                    CameraManager.Instance.ApplyCameraGraphicsSettings();
                }
            }
        }
    }
}
