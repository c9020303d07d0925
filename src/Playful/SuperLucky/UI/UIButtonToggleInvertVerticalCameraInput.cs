/*
 * Toggle bound to the vertical camera inversion flag in persistent settings. Enabling reads the
 * flag, and each change writes it back and marks the settings dirty.
 */
namespace Playful.SuperLucky.Ui
{
    public class UIButtonToggleInvertVerticalCameraInput : UIButtonToggle
    {
        protected override void UpdateToggleStateFromPersistence()
        {
            _toggleState = PersistentSettings.Instance.VerticalCameraInputInverted;
        }

        protected override void ChangePersistentSettings(bool value)
        {
            PersistentSettings.Instance.VerticalCameraInputInverted = value;
            PersistentSettings.Instance.SetDirty();
        }
    }
}
