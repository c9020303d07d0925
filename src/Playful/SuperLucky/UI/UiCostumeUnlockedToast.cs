/*
 * Plays a costume-unlocked toast when the new-costume shared trigger fires, listening only once
 * all scenes have loaded. Awake caches the text, Localize and shader-swapper components found
 * under the toast animator. A show coroutine sets the localized term and raises the animator's
 * Display flag for _showTime seconds, then lowers it. Triggers that arrive while the coroutine
 * runs are dropped.
 */
using I2.Loc;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Ui.Text;
using Playful.Unity.Events;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Ui {
    public class UiCostumeUnlockedToast : MonoBehaviour {

        [SerializeField]
        Animator _toastAnimator;

        [SerializeField]
        float _showTime = 2.0f;

        Coroutine _activeShowCoroutine;

        TMP_Text _toastText;
        Localize _toastLocalize;
        TextShaderSwapper _toastTextShaderSwapper;

        private void Awake() {
            GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
            _toastText = _toastAnimator.GetComponentInChildren<TMP_Text>();
            _toastLocalize = _toastAnimator.GetComponentInChildren<Localize>();
            _toastTextShaderSwapper = _toastAnimator.GetComponentInChildren<TextShaderSwapper>();
        }

        private void OnDestroy() {
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }

        private void OnAllScenesLoaded() {
            SharedTrigger.Listen(this, TriggerToast, Sequences.NewCostumesAvailableToast.NewCostumeAvailableToastTrigger);
        }

        void TriggerToast() {
            // A non-null handle means a toast is still up; the coroutine clears it at its end.
            if (_activeShowCoroutine == null) {
                _activeShowCoroutine = StartCoroutine(ShowCostumeUnlock());
            }
        }

        IEnumerator ShowCostumeUnlock() {
            _toastText.GetComponent<TMP_Text>().font = null; // triggers epoxy to reset interpolation
            _toastLocalize.SetTerm(UIScreenCostume.NewCostumeLocTerm);
            _toastText.SetVerticesDirty(); // for epoxy font

            _toastTextShaderSwapper.UpdateTexts();

            _toastAnimator.SetBool("Display", true);

            // WaitForSeconds uses scaled time, so a time scale of 0 keeps the toast on screen.
            yield return new WaitForSeconds(_showTime);

            _toastAnimator.SetBool("Display", false);

            _activeShowCoroutine = null;
        }
    }
}
