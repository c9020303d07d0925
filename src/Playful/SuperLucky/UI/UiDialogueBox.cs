/*
 * Provides two lazily created dialogue boxes that survive scene loads: a yes/no box and a
 * confirm-only box, each built from its prefab on the first static ShowDialogue call that needs
 * it. Showing fills the localized texts and wires the buttons to private handlers that run the
 * caller's callback and then close. It also selects a button, registers the button list for input
 * and scales the box in. Closing scales the box out and deactivates it after DisplayDuration,
 * guarded by a show counter. A static camera offset and render texture can redirect the dialogue
 * camera on later shows.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Input;
using Playful.Unity.Debug;
using Playful.SuperLucky.Global;

namespace Playful.SuperLucky.Ui {
    public class UiDialogueBox : MonoBehaviour {

        /// <summary>
        /// WithCoins also shows the player's coin count, for purchase questions.
        /// </summary>
        public enum DialogueBoxOption { None, WithCoins }
        /// <summary>
        /// Length in seconds of both the open and close scale tweens, and the delay before
        /// OnCloseComplete hides the box.
        /// </summary>
        const float DisplayDuration = 0.25f;
        const string DialougeBoxYesNoPrefabPath = "UI/UiDialogueBoxYesNo";
        const string DialougeBoxConfirmPrefabPath = "UI/UiDialogueBoxConfirm";
        static UiDialogueBox _uiDialogYesNoInstance;
        static UiDialogueBox _uiDialogConfirmInstance;

        [SerializeField]
        private UiDialogueBoxButton _confirmButton;

        [SerializeField]
        private UiDialogueBoxButton _cancelButton;

        [SerializeField]
        private bool _allowBackAsCancel = false;

        [SerializeField]
        private TextMeshPro _descriptionText;

        [SerializeField]
        Canvas _dialogueCanvas;

        [SerializeField]
        UnityEngine.Camera _dialogueCamera;
        /// <summary>
        /// Static fields shared by both instances: the camera local position recorded in Awake,
        /// plus the optional override applied on each show.
        /// </summary>
        static Vector3 _origCameraPosition;
        static Vector3? _overrideCameraOffset;
        static RenderTexture _overrideCameraRT;

        [SerializeField]
        Localize _localize;

        [SerializeField]
        TextMeshPro _headerText;

        [SerializeField]
        Localize _localizeHeader;

        [SerializeField]
        GameObject _coinDisplay;

        System.Action _onConfirmClickedCb;
        System.Action _onCancelClickedCb;

        UIList _buttonList;

        /// <summary>
        /// Set when shown and cleared only in OnCloseComplete, so it stays true through the close
        /// animation; IsDialogueActive reads it.
        /// </summary>
        bool _isActive;
        /// <summary>
        /// Set by CloseDialogue; it blocks a second close and any further button or Back handling
        /// until the next show.
        /// </summary>
        private bool _wasClosed = false;
        /// <summary>
        /// Incremented on every show; a pending delayed close compares its captured copy against
        /// this value.
        /// </summary>
        private int _showId = 0;

        private Vector3 _initialScale = Vector3.zero;

        /// <summary>
        /// Runs when all scenes have loaded and hides any open box, since the box persists across
        /// scene loads.
        /// </summary>
        void OnGameAllScenesLoaded() {
            OnCloseComplete();
        }

        //this object is global but doesn't have a good scope to manage register and unregister
        public static void SetCameraOverride(Vector3 camOffset, RenderTexture camRT) {
            // Only one override is held at a time: a second call logs an error and keeps the first
            // until RevertOverride. The override takes effect on the next show, not on an already
            // open box.
            if(_overrideCameraOffset.HasValue) {
                DebugPlayful.LogError("UIDialogBox already has overrides set, ignoring");
                return;
            }
            _overrideCameraOffset = camOffset;
            _overrideCameraRT = camRT;
        }

        public static void RevertOverride() {
            if(!_overrideCameraOffset.HasValue) {
                DebugPlayful.LogError("UIDialogBox does not have any overrides set, ignoring");
                return;
            }
            _overrideCameraOffset = null;
            _overrideCameraRT = null;
        }
        void Awake() {
            GameConfiguration.OnAllScenesLoaded += OnGameAllScenesLoaded;
            _buttonList = GetComponent<UIList>();
            _initialScale = transform.localScale;
            if(_dialogueCamera != null) {
                if(_dialogueCanvas != null) {
                    _dialogueCanvas.worldCamera = _dialogueCamera;
                }
                _origCameraPosition = _dialogueCamera.gameObject.transform.localPosition;
            }
        }

        void OnDestroy() {
            GameConfiguration.OnAllScenesLoaded -= OnGameAllScenesLoaded;
        }
        void Update() {
            if(!GlobalInputManager.HasFocus(this) ) {
                return;
            }

            // Start, Menu and Back act as Cancel only when enabled and this box has input focus,
            // and they pass through the same _wasClosed guard as the buttons.
            if(_allowBackAsCancel) {
                if(GlobalInputManager.StartButton.WasPressed || 
                    GlobalInputManager.Menu.WasPressed ||
                    UIInputManager.Back.WasPressed) {
                    OnCancelClicked();
                }
            }
        }

        private void ShowDialogue_Internal(string header, string description, string confirmText, string cancelText, System.Action onConfirmClicked, System.Action onCancelClicked, int selectedIdx, DialogueBoxOption option = DialogueBoxOption.None) {

            // These two are reset before anything else, so a close still pending from the previous
            // show is voided.
            _wasClosed = false;
            _showId++;

            if (_dialogueCamera != null) {
                if (_overrideCameraOffset.HasValue) {
                    // Example: with an original local position of (0, 0, -10) and an offset of
                    // (100, 0, 0), the camera sits at (100, 0, -10) and renders into the override
                    // texture.
                    _dialogueCamera.transform.localPosition = _origCameraPosition + _overrideCameraOffset.Value;
                    _dialogueCamera.targetTexture = _overrideCameraRT;
                } else {
                    _dialogueCamera.transform.localPosition = _origCameraPosition;
                    _dialogueCamera.targetTexture = null;
                }
            }

            if (_descriptionText != null) {
                _localize.SetTerm(description);
            }

            if(_headerText != null) {
                // Cleared first so a header from an earlier show does not remain when this show
                // has none.
                _headerText.text = string.Empty;
                if(!string.IsNullOrEmpty(header)) {
                    _localizeHeader.SetTerm(header);
                }
            }

            if (_coinDisplay != null) {
                _coinDisplay.SetActive(option == DialogueBoxOption.WithCoins);
            }
            if (_confirmButton != null) {
                _confirmButton.Init(confirmText, OnConfirmClicked);
            }

            if (_cancelButton != null) {
                _cancelButton.Init(cancelText, OnCancelClicked);
            }

            _onConfirmClickedCb = onConfirmClicked;
            _onCancelClickedCb = onCancelClicked;

            if (_buttonList != null) {
                _buttonList.enabled = true;
                // selectedIdx chooses the initially highlighted button; CloseDialogue disables the
                // list again.
                _buttonList.SetSelection(selectedIdx);
                GlobalInputManager.AddListener(_buttonList);
            }

            ScaleTo.PlayTween(transform, _initialScale, 1.0f, 2.0f, DisplayDuration, true, true, true);
            gameObject.SetActive(true);
            _isActive = true;
        }

        void OnCloseComplete() {
            if (_buttonList != null) {
                GlobalInputManager.RemoveListener(_buttonList);
            }

            gameObject.SetActive(false);
            _isActive = false;
        }

        public void CloseDialogue() {
            if (_wasClosed) {
                return;
            }
            _wasClosed = true;

            ScaleTo.PlayTween(transform, _initialScale, 0.01f, 2.0f, DisplayDuration, false, true, true);
            // Example: a close during show 3 captures 3. If the box is reopened as show 4 within
            // DisplayDuration, the delayed callback sees 3 != 4 and leaves the new dialogue open.
            int showId = _showId;
            HelperFunctions.DelayActionUnscaled(this, () => { if (showId == _showId) { OnCloseComplete(); } }, DisplayDuration);

            if (_buttonList != null) {
                _buttonList.enabled = false;
            }
        }

        private void OnConfirmClicked() {
            if (_wasClosed) {
                return;
            }

            // The caller's callback runs before CloseDialogue starts the close tween.
            if (_onConfirmClickedCb != null) {
                _onConfirmClickedCb();
            }

            CloseDialogue();
        }

        private void OnCancelClicked() {
            if (_wasClosed) {
                return;
            }

            if (_onCancelClickedCb != null) {
                _onCancelClickedCb();
            }

            CloseDialogue();
        }

        /// <summary>
        /// Forwards with an empty header. A call with four strings binds to the header overload
        /// instead, because the fourth parameter here is an Action.
        /// </summary>
        public static void ShowDialogue(string description, string confirmText, string cancelText, System.Action onConfirmClicked = null, System.Action onCancelClicked = null, int selectedIdx = 0, DialogueBoxOption uidialogueboxoption = DialogueBoxOption.None) {
            ShowDialogue(string.Empty, description, confirmText, cancelText, onConfirmClicked, onCancelClicked, selectedIdx, uidialogueboxoption);
        }

        public static void ShowDialogue(string header, string description, string confirmText, string cancelText, System.Action onConfirmClicked = null, System.Action onCancelClicked = null, int selectedIdx = 0, DialogueBoxOption uidialogueboxoption = DialogueBoxOption.None) {
            if (_uiDialogYesNoInstance == null) {
                _uiDialogYesNoInstance = CreateDialogFromPath(DialougeBoxYesNoPrefabPath);
            }

            if (_uiDialogYesNoInstance != null) {
                _uiDialogYesNoInstance.ShowDialogue_Internal(header, description, confirmText, cancelText, onConfirmClicked, onCancelClicked, selectedIdx, uidialogueboxoption);
            } else {
                DebugPlayful.LogError(string.Format("Unable to load Dialoge Box Prefab at location<{0}>", DialougeBoxYesNoPrefabPath));
            }
        }

        /// <summary>
        /// Confirm-only box: no cancel text or cancel callback is passed, so only the confirm
        /// action can be supplied.
        /// </summary>
        public static void ShowDialogue(string description, string confirmText = "generic_confirm", System.Action onConfirmClicked = null, int selectedIdx = 0) {
            if (_uiDialogConfirmInstance == null) {
                _uiDialogConfirmInstance = CreateDialogFromPath(DialougeBoxConfirmPrefabPath);
            }

            if (_uiDialogConfirmInstance != null) {
                _uiDialogConfirmInstance.ShowDialogue_Internal(string.Empty, description, confirmText, null, onConfirmClicked, null, selectedIdx);
            } else {
                DebugPlayful.LogError(string.Format("Unable to load Dialoge Box Prefab at location<{0}>", DialougeBoxConfirmPrefabPath));
            }
        }

        /// <summary>
        /// Returns null when the prefab cannot be created or contains no UiDialogueBox. The caller
        /// then logs an error, and the next call tries again because the stored instance is still
        /// null.
        /// </summary>
        private static UiDialogueBox CreateDialogFromPath(string prefabPath) {
            GameObject dialogueObject = GameDB.CreatePrefab(prefabPath, Vector3.zero);
            if (dialogueObject != null) {
                DontDestroyOnLoad(dialogueObject);
                return dialogueObject.GetComponentInChildren<UiDialogueBox>();
            }
            return null;
        }

        /// <summary>
        /// True from a show until that box's close animation has finished.
        /// </summary>
        public static bool IsDialogueActive() {
            return (_uiDialogYesNoInstance != null && _uiDialogYesNoInstance._isActive) ||
                (_uiDialogConfirmInstance != null && _uiDialogConfirmInstance._isActive);
        }
    }
}
