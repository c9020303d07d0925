/*
 * Button that asks for confirmation through the yes/no dialogue. On yes, it broadcasts a
 * save-deleted event and registers itself as an input listener until it is disabled.
 */
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful;
using UnityEngine;

namespace Playful.SuperLucky.Ui {
    public class UiDeleteSaveFile : UIButton {
        [SerializeField]
        private string _descriptionLocTerm = "TitleScreen_Warning_Message";
        [SerializeField]
        private string _cancelLocTerm = "dialog_no";
        [SerializeField]
        private string _confirmLocTerm = "dialog_yes";

        protected override void OnClick() {
            base.OnClick();

            // A click while any dialogue is open does nothing, including during that dialogue's
            // close animation.
            if (UiDialogueBox.IsDialogueActive()) {
                return;
            }

            UiDialogueBox.ShowDialogue(_descriptionLocTerm, _confirmLocTerm, _cancelLocTerm, OnConfirm, OnCancel, 0);
        }

        private void OnDisable() {
            GlobalInputManager.RemoveListener(this);
        }

        private void OnConfirm() {
            ApplicationEvents.Node.SendExplicitEvent(new UiHubTable.SaveDeleted());
            GlobalInputManager.AddListener(this);
        }
        private void OnCancel() {

        }
    }
}
