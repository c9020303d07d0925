/*
 * Shows a count on a text label at full opacity and, once told to end, fades the label's alpha to
 * zero over a set duration. ShowFlyoff sets both fade times to -1, which keeps Update idle while
 * the number stays visible. EndFlyoff either hides the label at once or records a start and end
 * time. Update then interpolates the alpha each frame until the end time passes, and finishes
 * through the instant path.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Ui {
    public class UICoinFlyoff : MonoBehaviour {
        [SerializeField]
        TextMeshPro _textLabel;

        [SerializeField]
        float _fadeDuration;

        float _startFadeTime = 0;
        float _endFadeTime = 0;
        bool _showingFlyoff = false;

        public bool IsShowing {
            get { return _showingFlyoff; }
        }
        /// <summary>
        /// Keeps the label's current RGB and only forces alpha, so the fade never changes the tint;
        /// EndColor does the same with alpha 0.
        /// </summary>
        private Color BaseColor {
            get {
                Color color = _textLabel.color;
                color.a = 1;
                return color;
            }
        }

        private Color EndColor {
            get {
                Color color = _textLabel.color;
                color.a = 0;
                return color;
            }
        }

        void Start() {
            if (_textLabel == null) {
                DebugPlayful.LogError("TextLabel must be set and valid on this component");
                GameObject.Destroy(gameObject);
                return;
            }
            _textLabel.text = string.Empty;
        }

        void Update() {
            if(!_showingFlyoff || _startFadeTime < 0 || _endFadeTime < 0) {
                return;
            }

            // This check comes before the division below, so a zero _fadeDuration ends the flyoff
            // on the next frame instead of dividing by zero.
            if(Time.time >= _endFadeTime) {
                EndFlyoff(true);
                return;
            }

            // Example: the fade started at 10.0 with duration 0.5; at 10.25, t = 0.25 / 0.5 = 0.5
            // and the label is at half alpha.
            float t = (Time.time - _startFadeTime) / (_endFadeTime - _startFadeTime);
            _textLabel.color = Color.Lerp(BaseColor, EndColor, t);
        }

        public void ShowFlyoff(int deltaCount) {
            _showingFlyoff = true;
            _startFadeTime = _endFadeTime = -1.0f;

            Color oldColor = _textLabel.color;
            oldColor.a = 1;
            _textLabel.color = oldColor;
            // Concatenation turns the int into text, e.g. 5 becomes "5" and -3 becomes "-3".
            _textLabel.text = string.Empty + deltaCount;
        }

        public void EndFlyoff(bool instant = false) {
            if(!_showingFlyoff) {
                return;
            }

            if(instant) {
                _textLabel.color = EndColor;
                _showingFlyoff = false;
            }
            else {
                _startFadeTime = Time.time;
                _endFadeTime = Time.time + _fadeDuration;
            }
        }
    }
}
