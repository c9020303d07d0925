/*
 * Shows timed, localized subtitles during a cinematic. OnEnable hides the canvas and listens for a
 * shared trigger. When that trigger fires and subtitles are enabled, BeginSubtitles resets every
 * entry and records the start time. Update then walks Subtitles in list order by elapsed time: it
 * shows each entry once its StartTime has passed, clears it after StartTime plus Duration, and
 * then advances. After the last entry the canvas is hidden again.
 */
using I2.Loc;
using Playful.SuperLucky.DialogueSystemV2;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Ui.Text;
using Playful.Unity.Events;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Sequences
{
    public class AnimaticSubtitleSequence : MonoBehaviour
    {
        [System.Serializable]
        public class SubtitleEntry
        {
            [DialogueLine]
            public string StringToDisplay;
            public float StartTime;
            public float Duration;

            /// <summary>
            /// Set at runtime and reset each time the subtitles begin.
            /// </summary>
            [HideInInspector]
            public bool IsDisplaying;
        }

        [SerializeField]
        private Canvas _subtitleScreenCanvas;
        [SerializeField]
        private TextMeshProUGUI _subtitleText;
        [SerializeField]
        private Localize _subtitleTextLoc;
        [SerializeField]
        private string _beginSubtitlesOnTrigger = "HubIntro_CinematicStarted";

        private TextShaderSwapper _subtitleTextShaderSwapper;

        public List<SubtitleEntry> Subtitles = new List<SubtitleEntry>();

        private int _currentSubtitleIndex = 0;
        private float _startTime;
        /// <summary>
        /// SubtitlesEnabled ORs this flag with the persistent setting.
        /// </summary>
        private bool _forceSubtitles = false;
        private bool _displayingSubtitles = false;

        private bool SubtitlesEnabled()
        {
            return PersistentSettings.Instance.SubtitlesEnabled || _forceSubtitles;
        }

        private void Awake()
        {
            _subtitleTextShaderSwapper = _subtitleText.GetComponentInChildren<TextShaderSwapper>();
        }

        private void OnEnable()
        {
            _subtitleScreenCanvas.enabled = false;
            ClearSubtitle();
            Playful.Unity.Events.SharedTrigger.Listen(this, BeginSubtitles, _beginSubtitlesOnTrigger);
        }

        private void BeginSubtitles()
        {
            if (!SubtitlesEnabled())
                return;

            // Clearing IsDisplaying on every entry lets the same list play again each time the
            // trigger fires.
            _currentSubtitleIndex = 0;
            foreach (SubtitleEntry entry in Subtitles)
                entry.IsDisplaying = false;
            _startTime = Time.time;
            _displayingSubtitles = true;
            _subtitleScreenCanvas.enabled = true;
        }

        private void ClearSubtitle()
        {
            _subtitleText.SetText(string.Empty);
        }

        private void SetSubtitle(string subtitle)
        {
            // The font is cleared and the Localize term is set. If DialogueLineManager finds a
            // translated line, its text overwrites the label and the speaker name is discarded.
            // The vertices are then marked dirty and the shader swapper is refreshed so the new
            // text is redrawn.
            _subtitleText.font = null;
            _subtitleTextLoc.SetTerm(subtitle);

            string translatedString;
            string speakerName;
            if (DialogueLineManager.TryGetTranslatedLine(subtitle, out translatedString, out speakerName))
                _subtitleText.text = translatedString;

            _subtitleText.SetVerticesDirty();
            _subtitleTextShaderSwapper.UpdateTexts();
        }

        private void Update()
        {
            if (_displayingSubtitles)
            {
                float currentTime = Time.time - _startTime;

                // Only the entry at the current index is checked each frame, and the else-if keeps
                // showing and clearing in separate frames. Example: an entry with StartTime 2 and
                // Duration 3 is shown on the first frame after 2 seconds and cleared on the first
                // frame after 5 seconds; the next entry is checked from the following frame.
                SubtitleEntry currentSubtitle = Subtitles[_currentSubtitleIndex];

                if (currentTime > currentSubtitle.StartTime && !currentSubtitle.IsDisplaying)
                {
                    SetSubtitle(Subtitles[_currentSubtitleIndex].StringToDisplay);
                    currentSubtitle.IsDisplaying = true;
                }
                else if (currentTime > currentSubtitle.StartTime + currentSubtitle.Duration && currentSubtitle.IsDisplaying)
                {
                    ClearSubtitle();
                    _currentSubtitleIndex++;
                }

                // Once the index passes the last entry, playback stops and the canvas is hidden
                // until the trigger fires again.
                if (_currentSubtitleIndex >= Subtitles.Count)
                {
                    _displayingSubtitles = false;
                    _subtitleScreenCanvas.enabled = false;
                }
            }
        }
    }
}
