/*
 * Runs a pause menu made of a root list of buttons, each of which can open its own sub-menu. Start
 * hooks the click handler of each valid root button, subscribes to input-type and localization
 * changes, plays the open timeline and blocks input until that timeline has finished. Update sends
 * Back and Close either to the active sub-menu or to the root list, depending on which one
 * GlobalInputManager reports as focused. SetAsActiveButton switches between the root list (index
 * -1) and a sub-menu: it moves focus, toggles visuals and refreshes the action bar. OnDestroy
 * removes the subscriptions and the HUD lock that Start added.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Utilities;
using UnityEngine;
using UnityEngine.Playables;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.UI.PauseScreen;
using Playful.Events;
using InControl;
using I2.Loc;

namespace Playful.SuperLucky.UI.PauseScreen
{
    public class UIPauseMenuController : MonoBehaviour
    {
        [SerializeField]
        private RootMenuOption[] _rootMenuOptions;
        /// <summary>
        /// -1 means the root list is active; any other value indexes _rootMenuOptions. It holds 0
        /// until Start calls SetAsActiveButton(-1).
        /// </summary>
        private int _activeRootMenu;
        [SerializeField]
        private UIList _myUIList;
        [SerializeField]
        private GameObject _myListVisualRoot;
        [SerializeField]
        private GameObject _previewVisualsRoot;
        [SerializeField]
        private Color _activeRootMenuColor;
        [SerializeField]
        private string _rootItemColorProperty = "_Color";
        [SerializeField]
        private GameObject _currentLevelPreviewRoot;
        [SerializeField]
        private PlayableDirector _timelineToPlayOnSelectionRootMenuChange;
        [SerializeField]
        private PlayableDirector _timelineToPlayOnReturnToRootMenu;
        [SerializeField]
        private PlayableDirector _timelineToPlayOnOpen;

        [SerializeField]
        private UIButton _resumeButton;

        [SerializeField]
        private UIActionBar _actionBar;

        /// <summary>
        /// Created in Awake so that hide locks can be added before Start runs. Its callback
        /// receives the hidden flag.
        /// </summary>
        private ExistenceLock _currentLevelPreviewHidden;

        private Actions _actions;

        private bool _wasGamepadLastDeviceUsed;

        /// <summary>
        /// Seconds left before Update handles input, counted down in unscaled time so it still runs
        /// while the game is paused.
        /// </summary>
        private float _delayBeforeInputAllowed = 0;

        private void Awake()
        {
            _currentLevelPreviewHidden = new ExistenceLock(OnCurrentLevelPreviewHiddenCb);
        }

        void Start()
        {
            // Cached so the action bar shows the right prompts before any input-type change event
            // arrives.
            _wasGamepadLastDeviceUsed = PlayerInputManager.WasGamepadLastDeviceUsed;
            _actions = new Actions();

            _actions.Initialize();
            // Subscribes to both the local and the global action sets; OnDestroy removes both
            // handlers.
            _actions.OnLastInputTypeChanged += InputTypeChanged;
            UIInputManager.GetActions().OnLastInputTypeChanged += InputTypeChanged;

            for (int i = 0; i < _rootMenuOptions.Length; ++i)
            {
                // Options without a button or a menu object get no click handler.
                if(!_rootMenuOptions[i].IsValid())
                {
                   continue;
                }
                _rootMenuOptions[i].MenuButton.RegisterEventHandler<UIClickEvent>(OnRootMenuButtonSelected, true);
                _rootMenuOptions[i].SetActive(false);
            }

            _currentLevelPreviewRoot.SetActive(true);

            // Because _activeRootMenu is still 0, this first hides option 0, then shows and
            // focuses the root list and sets the RootMenu state.
            SetAsActiveButton(-1);

            if (FlatscreenHUDCamera.Instance != null)
            {
                FlatscreenHUDCamera.Instance.AddHideHudLock(this);
            }
            _timelineToPlayOnOpen.Play();
            LocalizationManager.OnLocalizeEvent += OnLocalize;

            // Turned off again after SetAsActiveButton enabled it, so the list stays inert during
            // the open timeline. Update re-enables it and calls OnGainedFocus once the delay has
            // passed.
            _myUIList.enabled = false;
            // Example: a 1.5 s open timeline gives a 1.6 s delay.
            _delayBeforeInputAllowed = (float)_timelineToPlayOnOpen.duration + 0.1f;
        }

        void OnDestroy()
        {
            if (FlatscreenHUDCamera.Instance != null)
            {
                FlatscreenHUDCamera.Instance.RemoveHideHudLock(this);
            }
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
            // The handler is removed before _actions is destroyed and set to null.
            _actions.OnLastInputTypeChanged -= InputTypeChanged;
            var globalInputs = UIInputManager.GetActions();
            // Null-checked because GetActions can return null at this point.
            if (globalInputs != null) {
                globalInputs.OnLastInputTypeChanged -= InputTypeChanged;
            }

            _actions.Destroy();
            _actions = null;
        }

        private void OnLocalize()
        {
            _actionBar.RefreshActions(_wasGamepadLastDeviceUsed);
        }

        bool CanProcessInput()
        {
            // True when the root list has focus, or when the active sub-menu's list has focus and
            // is not navigation-locked.
            return GlobalInputManager.HasFocus(_myUIList) || _rootMenuOptions[_activeRootMenu].CanOwnerProcessInput();
        }

        void Update()
        {

            if (_delayBeforeInputAllowed > 0)
            {
                _delayBeforeInputAllowed -= Time.unscaledDeltaTime;

                // Once the countdown reaches zero, the same frame falls through and processes
                // input.
                if (_delayBeforeInputAllowed > 0)
                {
                    return;
                }
            }
                
            // Sub-menu branch: a sub-menu is active, its list has focus and its navigation is not
            // locked.
            if (_activeRootMenu >= 0 && _rootMenuOptions[_activeRootMenu].CanOwnerProcessInput())
            {
                if (!_rootMenuOptions[_activeRootMenu].CanHaveFocus())
                    return;

                if (_actions.Back.WasPressed)
                {
                    // Back leaves the sub-menu: play the change timeline, switch back to the root
                    // list, then play the return timeline.
                    _timelineToPlayOnSelectionRootMenuChange.Play();

                    SetAsActiveButton(-1);
                    _timelineToPlayOnReturnToRootMenu.Play();
                }
                else if(_actions.Close.WasPressed)
                {
                    // Close in a sub-menu acts as a click on the resume button.
                    _resumeButton.SendExplicitEvent<UIClickEvent>(new UIClickEvent(_resumeButton.gameObject));
                }
            }
            else if(GlobalInputManager.HasFocus(_myUIList))
            {
                // Runs on the first frame after the open delay in which the root list holds focus.
                if(!_myUIList.enabled)
                {
                    _myUIList.enabled = true;
                    _myUIList.OnGainedFocus();
                }

                // At the root list, both Back and Close resume.
                if (_actions.Back.WasPressed || _actions.Close.WasPressed)
                {
                    _resumeButton.SendExplicitEvent<UIClickEvent>(new UIClickEvent(_resumeButton.gameObject, true));
                }
            }

        }

        public void AddHideLevelPreviewLock( Object obj)
        {
            // Locks are keyed by the caller object and passed to the ExistenceLock.
            _currentLevelPreviewHidden.AddLock(obj);
        }

        public void RemoveHideLevelPreviewLock(Object obj)
        {
            _currentLevelPreviewHidden.RemoveLock(obj);
        }

        private void OnCurrentLevelPreviewHiddenCb( bool hidden )
        {
            // The preview root is visible exactly when the lock reports it is not hidden.
            _currentLevelPreviewRoot.SetActive(!hidden);
        }

        void GiveFocus() {
            GlobalInputManager.AddListener(_myUIList);
        }

        void ClearFocus() {
            GlobalInputManager.RemoveListener(_myUIList);
        }

        void OnRootMenuButtonSelected(UIClickEvent e)
        {
            _timelineToPlayOnSelectionRootMenuChange.Play();
            // Maps the clicked object's UIButton back to its option index.
            SetAsActiveButton(e.Target.GetComponent<UIButton>());
        }

        void SetAsActiveButton(UIButton button)
        {
            // If no option matches, the active menu is left as it is.
            for (int i = 0; i < _rootMenuOptions.Length; ++i)
            {
                if (_rootMenuOptions[i].MenuButton == button) {
                    SetAsActiveButton(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Teardown uses the old _activeRootMenu before it is overwritten, so this order matters.
        /// Example, going from -1 to 2: the root list loses focus and is hidden along with the
        /// preview, then option 2 is shown and focused and the state becomes SubMenu.
        /// </summary>
        void SetAsActiveButton(int idx)
        {
            if (_activeRootMenu < 0) {
                ClearFocus();
                _myUIList.enabled = false;
                _myListVisualRoot.SetActive(false);
                _previewVisualsRoot.SetActive(false);
            }
            else {
                _rootMenuOptions[_activeRootMenu].SetActive(false);
            }

            _activeRootMenu = idx;

            if (_activeRootMenu < 0) {
                _myUIList.enabled = true;
                _myListVisualRoot.SetActive(true);
                GiveFocus();

                _actions.ChangeState(Actions.State.RootMenu);
                _previewVisualsRoot.SetActive(true);
            }
            else {
                _actions.ChangeState(Actions.State.SubMenu);
                _rootMenuOptions[_activeRootMenu].SetActive(true);
                _rootMenuOptions[_activeRootMenu].GiveFocus();
            }

            // After ChangeState the state is never Invalid, so the bar always receives Navigate,
            // Back and Select.
            _actionBar.SetActions(_actions.GetValidActions(), _wasGamepadLastDeviceUsed); 
        }

        [System.Serializable]
        class RootMenuOption {
            [SerializeField] private UIButton _menuButton;
            public UIButton MenuButton { get { return _menuButton; }  }
            [SerializeField] private GameObject _menuToShowGameObject;
            [SerializeField] private UIList _menuItemUIList;

            public bool IsValid()
            {
                return _menuButton != null && _menuToShowGameObject != null;
            }

            public void SetActive( bool active ) {
                if (_menuToShowGameObject == null) {
                    return;
                }

                _menuToShowGameObject.SetActive( active );
                // Focus is cleared only on deactivation, and only when a list exists.
                if( _menuItemUIList != null && !active )
                {
                    ClearFocus();
                }
            }

            public void GiveFocus() {
                GlobalInputManager.AddListener(_menuItemUIList);
            }

            /// <summary>
            /// Expects _menuItemUIList to be set. Besides dropping the listener, it also notifies
            /// the list that focus was lost.
            /// </summary>
            public void ClearFocus() {
                GlobalInputManager.RemoveListener(_menuItemUIList);
                _menuItemUIList.OnLostFocused();
            }

            public bool HasFocus() {
                return _menuItemUIList != null && GlobalInputManager.HasFocus(_menuItemUIList);
            }

            public bool IsLocked() {
                return _menuItemUIList != null && _menuItemUIList.ListNavigationLock.IsLocked;
            }

            public bool CanHaveFocus() {
                return _menuItemUIList != null;
            }

            /// <summary>
            /// True when the sub-menu list has focus and its navigation is not locked.
            /// </summary>
            public bool CanOwnerProcessInput() {
                return HasFocus() && !IsLocked();
            }
        }

        private void InputTypeChanged(BindingSourceType type)
        {
            // A device binding source counts as a gamepad; any other source, such as the keyboard,
            // does not.
            _wasGamepadLastDeviceUsed = type == BindingSourceType.DeviceBindingSource;
            _actionBar.RefreshActions(_wasGamepadLastDeviceUsed);
        }

        /// <summary>
        /// Action set owned by this controller. Start calls Initialize right after construction to
        /// add default bindings.
        /// </summary>
        private class Actions : PlayerActionSet
        {
            public enum State
            {
                Invalid,
                RootMenu,
                SubMenu
            }

            /// <summary>
            /// Starts as Invalid, so GetValidActions returns an empty array until ChangeState is
            /// called.
            /// </summary>
            private State _currentState = State.Invalid;

            public PlayerOneAxisAction Navigate;
            public PlayerAction Select;
            public PlayerAction Back;
            public PlayerAction Close;

            public Actions()
            {
                var globalInputs = UIInputManager.GetActions();
                // The axis is built from the global Down action as its negative side and Up as its
                // positive side.
                Navigate = CreateOneAxisPlayerAction(globalInputs.Down, globalInputs.Up, "keybind_UI_select");
                Select = CreatePlayerAction("Select", "generic_confirm");
                Back = CreatePlayerAction("Back", "menu_back");
                Close = CreatePlayerAction("Close", "generic_close");
            }

            public void Initialize()
            {
                Back.AddDefaultBinding(GlobalInputManager.GetControlTypeForUIBack());
                Back.AddDefaultBinding(Key.Escape);

                Select.AddDefaultBinding(GlobalInputManager.GetControlTypeForUISelect());
                Select.AddDefaultBinding(Key.PadEnter);
                Select.AddDefaultBinding(Key.Return);

                // Close is bound to the start and menu-style buttons of several controller
                // layouts.
                Close.AddDefaultBinding(InputControlType.Start);
                Close.AddDefaultBinding(InputControlType.Menu);
                Close.AddDefaultBinding(InputControlType.Options);
                Close.AddDefaultBinding(InputControlType.Plus);
                Close.AddDefaultBinding(InputControlType.Minus);
            }

            public void ChangeState(State newState)
            {
                if (_currentState == newState)
                    return;

                _currentState = newState;
            }

            /// <summary>
            /// Close is never listed, and the root list and sub-menus produce the same three
            /// actions.
            /// </summary>
            public IInputControl[] GetValidActions()
            {
                List<IInputControl> validInputControls = new List<IInputControl>();

                if (_currentState != State.Invalid)
                {
                    validInputControls.Add(Navigate);
                    validInputControls.Add(Back);
                    validInputControls.Add(Select);
                }

                return validInputControls.ToArray();
            }
        }
    }
}
