/*
 * Menu button whose label shows the new-game or continue term, depending on whether the profile's
 * Intro_Finished flag is set. On click it either loads the intro cinematic or asks the hub table
 * to focus the map. The label is set by a coroutine that waits for the profile to load. A
 * save-deleted event stops and restarts that coroutine, so the label follows the reset profile.
 */
using I2.Loc;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Sequences;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Ui {
    public class UiFocusOnMapButton : UIButton {

        [SerializeField]
        private Localize _localize;

        [SerializeField]
        private string _newGameLocTerm;

        [SerializeField]
        private string _continueLocTerm;

        private void Awake() {
            ApplicationEvents.Node.RegisterEventHandler<UiHubTable.SaveDeleted>(OnSaveDeleted);
        }

        private void OnDestroy() {
            ApplicationEvents.RemoveEventHandler<UiHubTable.SaveDeleted>(OnSaveDeleted);
        }

        protected override void Start() {
            base.Start();

            StartCoroutine(InitializeCoroutine());
        }

        IEnumerator InitializeCoroutine() {
            while (!SuperLuckyRecordManager.IsProfileLoaded) {
                yield return null;
            }

            RefreshLabels();
        }

        private void OnSaveDeleted(UiHubTable.SaveDeleted e) {
            // Stops this behaviour's coroutines so an earlier wait does not also refresh the
            // label.
            StopAllCoroutines();
            StartCoroutine(InitializeCoroutine());
        }

        protected override void OnClick() {
            base.OnClick();

            // This is the same flag RefreshLabels reads. While it is unset, the click loads the
            // intro scene and never reaches the map.
            if (!SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue("Intro_Finished")) {
                GameHook.Instance.LoadScene("LW_Intro_Cinematic", GameHook.LoadType.Progress);
                return;
            }

            // With no hub table instance, the click has no further effect.
            if (UiHubTable.Instance != null) {
                UiHubTable.Instance.FocusOnMap();
            }
        }

        void RefreshLabels() {
            // Logs and leaves the label untouched when no Localize is assigned.
            if (_localize == null) {
                Playful.Unity.Debug.DebugPlayful.LogError("UiFocusOnMapButton::RefreshLabels() failed because _localize is null!");
                return;
            }

            if (SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue("Intro_Finished")) {
                _localize.SetTerm(_continueLocTerm);
            }
            // No save or player has not finished the intro cinematic yet
            else {
                _localize.SetTerm(_newGameLocTerm);
            }
        }
    }
}
