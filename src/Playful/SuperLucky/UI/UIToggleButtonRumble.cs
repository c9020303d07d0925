/*
 * Binds a toggle button to the persisted rumble setting: it reads the setting into the toggle
 * state and writes changes back, marking the settings dirty.
 */
namespace Playful.SuperLucky.Ui
{
  public class UIToggleButtonRumble : UIButtonToggle
  {
    protected override void UpdateToggleStateFromPersistence()
    {
      _toggleState = PersistentSettings.Instance.RumbleEnabled;
    }

    protected override void ChangePersistentSettings(bool value)
    {
      PersistentSettings.Instance.RumbleEnabled = value;
      PersistentSettings.Instance.SetDirty();
    }
  }
}
