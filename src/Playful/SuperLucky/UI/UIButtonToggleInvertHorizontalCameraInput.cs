/*
 * Toggle bound to the horizontal camera inversion flag in persistent settings. Enabling reads the
 * flag, and each change writes it back and marks the settings dirty.
 */
namespace Playful.SuperLucky.Ui
{
    public class UIButtonToggleInvertHorizontalCameraInput : UIButtonToggle
    {
        protected override void UpdateToggleStateFromPersistence()
        {
            _toggleState = PersistentSettings.Instance.HorizontalCameraInputInverted;
        }

        protected override void ChangePersistentSettings(bool value)
        {
            PersistentSettings.Instance.HorizontalCameraInputInverted = value;
            PersistentSettings.Instance.SetDirty();
        }
    }
}
