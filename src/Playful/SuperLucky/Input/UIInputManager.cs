/*
 * Defines the menu input actions and exposes their per-frame state through static getters. A scene
 * component registers itself as the single instance in Awake. Its Start then builds the shared
 * static action set through InitializeBindings, which adds default keyboard, mouse and controller
 * bindings and points the set at the user manager's current device. Callers read Forward, Back,
 * the thresholded directions and the rest as wrapped action states taken from that static set, so
 * InitializeBindings must have run first. Destroying the registered instance destroys and clears
 * the set.
 */
using UnityEngine;
using InControl;
using Playful.SuperLucky.UserManagement;
using Playful.Unity.Config;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Input
{
    public class UIInputManager : MonoBehaviour
    {
        [SerializeField]
        private InputIconMap _iconMap;
        /// <summary>
        /// Shared by every caller through the static getters; null before InitializeBindings runs
        /// and after the registered instance is destroyed.
        /// </summary>
        private static Actions _actions;

        /// <summary>
        /// InControl action set for menus: the constructor only creates the named actions, and
        /// Initialize must be called afterwards to give them their default bindings.
        /// </summary>
        public class Actions : PlayerActionSet
        {
            public PlayerAction Forward;
            public PlayerAction Back;
            public PlayerAction Up;
            public PlayerAction Down;
            public PlayerAction Left;
            public PlayerAction Right;
            public PlayerAction MouseClickLeft;
            public PlayerAction ShowMenu;

            public Actions()
            {
                // Each action gets a name and a second key string, both passed as given to
                // CreatePlayerAction.
                Forward = CreatePlayerAction("Forward", "keybind_UI_forward");
                Back = CreatePlayerAction("Back", "keybind_UI_backward");
                Up = CreatePlayerAction("Up", "keybind_UI_up");
                Down = CreatePlayerAction("Down", "keybind_UI_down");
                Left = CreatePlayerAction("Left", "keybind_UI_left");
                Right = CreatePlayerAction("Right", "keybind_UI_right");
                MouseClickLeft = CreatePlayerAction("MouseClickLeft", "keybind_UI_click");
                ShowMenu = CreatePlayerAction("ShowMenu", "keybind_show_menu");
            }

            public void Initialize()
            {
                //Forward
                Forward.AddDefaultBinding(Key.Space);
                Forward.AddDefaultBinding(Key.Return);
                Forward.AddDefaultBinding(Key.PadEnter);
                // The pad button that confirms is decided by GlobalInputManager rather than fixed
                // here.
                Forward.AddDefaultBinding(GlobalInputManager.GetControlTypeForUISelect());

                //Back
                Back.AddDefaultBinding(Key.Escape);
                Back.AddDefaultBinding(InputControlType.Back);
                // Options is bound to both Back and ShowMenu, so one press of it reports on both
                // actions.
                Back.AddDefaultBinding(InputControlType.Options);
                Back.AddDefaultBinding(GlobalInputManager.GetControlTypeForUIBack());

                //Up
                Up.AddDefaultBinding(Key.UpArrow);
                Up.AddDefaultBinding(InputControlType.LeftStickUp);
                Up.AddDefaultBinding(InputControlType.DPadUp);
                Up.AddDefaultBinding(Key.W);

                //Down
                Down.AddDefaultBinding(Key.DownArrow);
                Down.AddDefaultBinding(InputControlType.LeftStickDown);
                Down.AddDefaultBinding(InputControlType.DPadDown);
                Down.AddDefaultBinding(Key.S);

                //Left
                Left.AddDefaultBinding(Key.LeftArrow);
                Left.AddDefaultBinding(InputControlType.LeftStickLeft);
                Left.AddDefaultBinding(InputControlType.DPadLeft);
                Left.AddDefaultBinding(Key.A);

                //Right
                Right.AddDefaultBinding(Key.RightArrow);
                Right.AddDefaultBinding(InputControlType.LeftStickRight);
                Right.AddDefaultBinding(InputControlType.DPadRight);
                Right.AddDefaultBinding(Key.D);

                MouseClickLeft.AddDefaultBinding(Mouse.LeftButton);

                ShowMenu.AddDefaultBinding(InputControlType.Start);
                ShowMenu.AddDefaultBinding(InputControlType.Menu);
                ShowMenu.AddDefaultBinding(InputControlType.Options);
                ShowMenu.AddDefaultBinding(InputControlType.Plus);
                ShowMenu.AddDefaultBinding(InputControlType.Minus);

                // Escape opens the menu only when neither the demo nor the exitOnEscape config
                // flag is set; Escape is also always bound to Back, so with both flags clear one
                // press triggers both actions.
                if (!ConfigUtility.IsBoolSet("demo") &&
                    !ConfigUtility.IsBoolSet("exitOnEscape"))
                {
                    ShowMenu.AddDefaultBinding(Key.Escape);
                }
            }
        }

        /// <summary>
        /// Up, Down, Left and Right pass this value to GlobalInputManager's threshold wrapper;
        /// being public and static, changing it affects every reader at once.
        /// </summary>
        public static float UIAnalogMovementThreshold = 0.7f;
        /// <summary>
        /// Seconds the cursor may stay still in full screen before UpdateMouseCursorVisibility
        /// hides it.
        /// </summary>
        public static float StillCursorShowSeconds = 5f;

        /// <summary>
        /// All-false, zero-valued state that ShowMenu returns while DisableShowMenu is set.
        /// </summary>
        static GlobalInputManager.ActionState _disabledActionState = new GlobalInputManager.ActionState(false, false, false, 0f, 0f);

        public static UIInputManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Returns null when no icon map is assigned in the inspector, so callers must handle a
        /// missing icon.
        /// </summary>
        public Texture2D GetIconForBinding(string name)
        {
            if (_iconMap == null)
            {
                return null;
            }

            return _iconMap.GetIcon(name);
        }

        public static Actions GetActions()
        {
            return _actions;
        }

        static float _lastMouseMovedTime;
        static Vector3 _lastMousePos;
        public static bool DisableShowMenu;
		private static UIInputManager _instance;

		public static void InitializeBindings()
        {
            // Replaces any existing set, including one made lazily by UIActions, with a freshly
            // bound one.
            _actions = new Actions();
            _actions.Initialize();
            IUserManager userManager = TypeRegistry.Resolve<IUserManager>();
            // Without a resolved user manager the Device property is left as the new set has it.
            if (userManager != null)
            {
                _actions.Device = userManager.GetCurrentDevice();
            }
        }

		/// <summary>
		/// A second instance logs and keeps the first as Instance, but its Start still runs and
		/// acts on the shared static actions.
		/// </summary>
		private void Awake()
		{
			if (_instance != null)
			{
                DebugPlayful.LogError("UIInputManager already exists, returning");
				return;
			}

			_instance = this;
		}

		void Start()
        {
            InitializeBindings();
            _lastMousePos = Vector3.zero;
        }

        /// <summary>
        /// Because the actions are static, destroying the registered instance tears them down for
        /// everyone; the getters below then throw until bindings are rebuilt.
        /// </summary>
        void OnDestroy()
        {
            // A duplicate instance that lost in Awake must not tear down the set the registered
            // instance still uses.
            if (_actions == null || _instance != this)
            {
                return;
            }

            _actions.Destroy();
            _actions = null;
        }

        static public PlayerActionSet UIActions
        {
            get
            {
                // Creates the set lazily when absent but does not call Initialize, so a set made
                // here has no default bindings until InitializeBindings replaces it.
                return (_actions ?? (_actions = new Actions()));
            }
        }

        public static void RebindCurrentDevice(InputDevice device)
        {
            // Does nothing when no set exists yet; the device is not kept for a later
            // InitializeBindings.
            if (_actions != null)
                _actions.Device = device;
        }

        void UpdateMouseCursorVisibility()
        {
            // In windowed mode cursor visibility is left untouched.
            if (!Screen.fullScreen)
            {
                return;
            }

            // Any movement restarts the timer and shows the cursor; for example, a last move at
            // Time.time 10 with the default 5 seconds hides the cursor on the first call after 15.
            if (_lastMousePos != UnityEngine.Input.mousePosition)
            {
                _lastMouseMovedTime = Time.time;
                Cursor.visible = true;
            }
            else if (Time.time > _lastMouseMovedTime + StillCursorShowSeconds)
            {
                Cursor.visible = false;
            }

            _lastMousePos = UnityEngine.Input.mousePosition;
        }

        public static GlobalInputManager.ActionState Forward
        {
            get
            {
                return GlobalInputManager.WrapActionState(_actions.Forward);
            }
        }

        public static GlobalInputManager.ActionState Back
        {
            get
            {
                return GlobalInputManager.WrapActionState(_actions.Back);
            }
        }

        public static GlobalInputManager.ActionState Up
        {
            get
            {
                return GlobalInputManager.WrapActionStateWithThreshold(_actions.Up, UIAnalogMovementThreshold);
            }
        }
        public static GlobalInputManager.ActionState Down
        {
            get
            {
                return GlobalInputManager.WrapActionStateWithThreshold(_actions.Down, UIAnalogMovementThreshold);
            }
        }
        public static GlobalInputManager.ActionState Left
        {
            get
            {
                return GlobalInputManager.WrapActionStateWithThreshold(_actions.Left, UIAnalogMovementThreshold);
            }
        }
        public static GlobalInputManager.ActionState Right
        {
            get
            {
                return GlobalInputManager.WrapActionStateWithThreshold(_actions.Right, UIAnalogMovementThreshold);
            }
        }

        public static GlobalInputManager.ActionState MouseClickLeft
        {
            get
            {
                return GlobalInputManager.WrapActionState(_actions.MouseClickLeft);
            }
        }

        public static GlobalInputManager.ActionState ShowMenu
        {
            get
            {
                // With DisableShowMenu set, the menu action reads as not pressed whatever the
                // input.
                return DisableShowMenu ? _disabledActionState : GlobalInputManager.WrapActionState(_actions.ShowMenu);
            }
        }

        public static bool WasAnyButtonPressed
        {
            get
            {
                // Only the confirm, back and left-click actions count here; directions and
                // ShowMenu do not.
                return _actions.Forward.WasPressed || _actions.Back.WasPressed || _actions.MouseClickLeft.WasPressed;
            }
        }
    }
}
