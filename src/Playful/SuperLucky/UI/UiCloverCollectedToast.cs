/*
 * Plays one shared timeline as a toast when either of two named shared triggers fires, first
 * stimulating the triggerable that matches that trigger. Listening starts only after all scenes
 * report loaded, and a toast is skipped while the lucky-letter popup is showing. Each play
 * reapplies fonts on the listed text targets and rewinds the director to 0. It then starts a
 * coroutine that jumps the timeline to its end as soon as the popup appears.
 */
using I2.Loc;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui {
    public class UICloverCollectedToast : MonoBehaviour {

        [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
        [SerializeField]
        string _hiddenPageCollectedTrigger;

        [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
        [SerializeField]
        string _coinCloverPageCollectedTrigger;

        [SerializeField]
        SharedTriggerable _hiddenPageTriggerable;

        [SerializeField]
        SharedTriggerable _coinCollectTriggerable;

        [SerializeField]
        PlayableDirector _playableDirector;

        [SerializeField]
        private TMP_Text[] _epoxyTargets;

        private void Awake() {
            GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
        }

        private void OnDestroy() {
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }

        /// <summary>
        /// Listeners are registered here, not in Awake, so they wait until all scenes have loaded.
        /// </summary>
        private void OnAllScenesLoaded() {
            SharedTrigger.Listen(this, TriggerHiddenPageToast, _hiddenPageCollectedTrigger);
            SharedTrigger.Listen(this, TriggerCoinCloverPageToast, _coinCloverPageCollectedTrigger);
        }

        private void TriggerHiddenPageToast() {
            if (UiLuckyLetterPopupDisplay.IsShowing()) {
                return;
            }

            ApplyEpoxy();
            _hiddenPageTriggerable.TryStimulate();
            // Rewinding before Play makes a trigger that arrives mid-toast restart the toast from
            // the beginning.
            _playableDirector.time = 0;
            _playableDirector.Play();

            StartCoroutine(CheckLuckyLettersShowing());
        }

        private void TriggerCoinCloverPageToast() {
            if (UiLuckyLetterPopupDisplay.IsShowing()) {
                return;
            }

            ApplyEpoxy();
            _coinCollectTriggerable.TryStimulate();
            _playableDirector.time = 0;
            _playableDirector.Play();

            StartCoroutine(CheckLuckyLettersShowing());
        }

        /// <summary>
        /// Polls once per frame and stops when the popup shows or the director leaves the Playing
        /// state. It then sets the director time to its duration, so a popup that opens mid-toast
        /// cuts the toast to its end.
        /// </summary>
        IEnumerator CheckLuckyLettersShowing() {

            while(!UiLuckyLetterPopupDisplay.IsShowing()
                && _playableDirector.state == PlayState.Playing) {
                yield return null;
            }

            _playableDirector.time = _playableDirector.duration;
        }

        /// <summary>
        /// Runs over every target. With Localize, the font is cleared and the current final term is
        /// set again. Without it, the same font is removed and reassigned. Either way, vertices are
        /// marked dirty so the text mesh is rebuilt.
        /// </summary>
        private void ApplyEpoxy() {
            for (int i = 0; i < _epoxyTargets.Length; i++) {
                var localize = _epoxyTargets[i].GetComponent<Localize>();
                if (localize != null) { // reapply font with localize
                    _epoxyTargets[i].font = null;
                    localize.SetTerm(localize.FinalTerm);
                }
                else { // toggle the font to reset the material
                    var currentFont = _epoxyTargets[i].font;
                    _epoxyTargets[i].font = null;
                    _epoxyTargets[i].font = currentFont;
                }

                _epoxyTargets[i].SetVerticesDirty();
            }
        }
    }
}
