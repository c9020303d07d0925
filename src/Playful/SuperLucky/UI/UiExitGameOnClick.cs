/*
 * Quits the application on click. On the scene named TitleScreen it quits at once; elsewhere it
 * quits only after the player confirms a warning dialogue, whose cancel does nothing.
 */
using Playful.SuperLucky.Global;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Playful.SuperLucky.Ui {
    public class UiExitGameOnClick : UIButton {

        const string DestructiveActionHeaderDescLocTerm = "dialog_warning";
        const string DestructiveActionDescLocTerm = "Menu_Warning";
        const string CancelLocTerm = "dialog_no";
        const string ConfirmLocTerm = "dialog_yes";


        protected override void OnClick() {
            if (SceneManager.GetActiveScene().name == "TitleScreen") {
                OnExitGameClicked();
            } else {
                UiDialogueBox.ShowDialogue(DestructiveActionHeaderDescLocTerm, DestructiveActionDescLocTerm, ConfirmLocTerm, CancelLocTerm, OnExitGameClicked);
            }
            // Runs after either path, so the base click handling follows the quit or the dialogue.
            base.OnClick();
        }

        private void OnExitGameClicked() {
            // In the Unity editor, Application.Quit has no effect.
            Application.Quit();
        }
    }

}
