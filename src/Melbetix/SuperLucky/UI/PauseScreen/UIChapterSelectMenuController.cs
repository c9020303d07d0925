/*
 * Shows the preview of the most recently selected chapter button and hides the previously shown
 * one. While enabled, it holds a hide-level-preview lock on the pause menu and shows the
 * chapter-select preview root.
 */
using UnityEngine;

namespace Playful.SuperLucky.UI.PauseScreen
{
    public class UIChapterSelectMenuController : MonoBehaviour
    {
        [SerializeField]
        private UIPauseMenuController _pauseMenuController;
        [SerializeField]
        private GameObject _chapterSelectPreviewRoot;
        [SerializeField]
        private UIChapterSelectButton[] _chapterSelectButtons;

        private UIChapterSelectButton _lastSelectedButton;

        /// <summary>
        /// Registers the handler on each button and shows the first button's preview, so the array
        /// needs at least one entry. Start runs only once, so after a disable and re-enable no
        /// preview shows until a button is selected.
        /// </summary>
        void Start()
        {
            for (int i = 0; i < _chapterSelectButtons.Length; i++)
            {
                _chapterSelectButtons[i].Events.RegisterEventHandler<UISelectEvent>(OnChapterButtonSelected);
            }
            _chapterSelectButtons[0].PreviewGameObject.SetActive(true);
            _lastSelectedButton = _chapterSelectButtons[0];
        }

        private void OnEnable()
        {
            // The lock is keyed on this component and released in OnDisable, so the two calls must
            // stay paired.
            _pauseMenuController.AddHideLevelPreviewLock(this);
            _chapterSelectPreviewRoot.SetActive(true);
        }

        private void OnDisable()
        {
            _pauseMenuController.RemoveHideLevelPreviewLock(this);
            _chapterSelectPreviewRoot.SetActive(false);

            if (_lastSelectedButton != null)
            {
                _lastSelectedButton.PreviewGameObject.SetActive(false);
            }

            _lastSelectedButton = null;
        }

        private void OnChapterButtonSelected(UISelectEvent e)
        {
            UIChapterSelectButton chapterSelectButton = e.Target.GetComponent<UIChapterSelectButton>();
            // Reselecting the current button, or selecting an object without a
            // UIChapterSelectButton, changes nothing.
            if (chapterSelectButton != null && chapterSelectButton != _lastSelectedButton)
            {
                chapterSelectButton.PreviewGameObject.SetActive(true);

                if (_lastSelectedButton != null)
                {
                    _lastSelectedButton.PreviewGameObject.SetActive(false);
                }

                _lastSelectedButton = chapterSelectButton;
            }
        }
    }
}
