/*
 * A button that asks for confirmation and, on yes, reinitializes the player, global and UI input
 * bindings, then saves them through GlobalInputManager.
 */
using Playful.SuperLucky.Input;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UiResetKeyBindingOnClick : UIButton
    {
        [SerializeField] private TMP_Text _label;
        private float _lastTimeReset = 0f;
        private const float _resetTimer = 0.25f;

        protected override void OnClick()
        {
            // Clicks within 0.25 s of the last accepted one are ignored, measured in unscaled time
            // so time scale has no effect, which keeps a double click from opening two dialogs.
            if (Time.unscaledTime < _lastTimeReset + _resetTimer)
            {
                return;
            }
            _lastTimeReset = Time.unscaledTime;

            base.OnClick();

            UiDialogueBox.ShowDialogue("reset_keybindings_confirm_message", "dialog_yes", "dialog_no", OnConfirmResetBindings);
        }

        private void OnConfirmResetBindings()
        {
            PlayerInputManager.InitializeBindings();
            GlobalInputManager.InitializeBindings();
            UIInputManager.InitializeBindings();
            // Saving happens only after all three managers have been reinitialized.
            GlobalInputManager.SaveBindings();
        }
    }
}
