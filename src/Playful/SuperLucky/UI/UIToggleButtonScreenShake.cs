/*
 * Binds a toggle button to the persisted screen-shake setting: it reads the setting into the
 * toggle state and writes changes back, marking the settings dirty.
 */
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
  public class UIToggleButtonScreenShake : UIButtonToggle
  {
    protected override void UpdateToggleStateFromPersistence()
    {
      _toggleState = PersistentSettings.Instance.ScreenShakeEnabled;
    }

    protected override void ChangePersistentSettings(bool value)
    {
      PersistentSettings.Instance.ScreenShakeEnabled = value;
      PersistentSettings.Instance.SetDirty();
    }
  }
}
