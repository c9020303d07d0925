/*
 * Toggle bound to the subtitles flag in persistent settings. Enabling reads the flag, and each
 * change writes it back and marks the settings dirty.
 */
namespace Playful.SuperLucky.Ui
{
    public class UIButtonToggleSubtitles : UIButtonToggle
    {
        protected override void UpdateToggleStateFromPersistence()
        {
            _toggleState = PersistentSettings.Instance.SubtitlesEnabled;
        }

        protected override void ChangePersistentSettings(bool value)
        {
            PersistentSettings.Instance.SubtitlesEnabled = value;
            PersistentSettings.Instance.SetDirty();
        }
    }
}
