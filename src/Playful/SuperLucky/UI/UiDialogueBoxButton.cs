/*
 * Dialogue button whose label term and click action are replaced by each Init call; a click runs
 * only the most recent callback.
 */
using I2.Loc;
using System;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Ui {
    public class UiDialogueBoxButton : UIButton {
        [SerializeField]
        private Localize _localize;

        private TextMeshProUGUI _textContainer;

        private Action _onClickedCb;

        public void Init(string text, Action onClickedCb) {
            _textContainer = GetComponent<TextMeshProUGUI>();

            // The term is set only when this object carries a TextMeshProUGUI.
            if (_textContainer != null) {
                _localize.SetTerm(text);
            }

            _onClickedCb = onClickedCb;
        }

        protected override void OnClick() {
            if (_onClickedCb != null) {
                _onClickedCb();
            }
        }
    }
}
