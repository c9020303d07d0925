/*
 * Scrolls a credits view upward at a fixed speed until the logo reaches world height zero, then
 * waits for the player to press Continue twice before loading the next scene. A private action set
 * supplies the Continue binding. The same set drives the on-screen action bar, whose prompts are
 * refreshed whenever either that set or the shared UI action set reports a change between gamepad
 * and keyboard/mouse. Setup runs from Start and subscribes to both sets; OnDestroy removes both
 * subscriptions.
 */
using Playful.SuperLucky.Input;
using Playful.Unity.Debug;
using Playful.SuperLucky.UI;
using UnityEngine;
using InControl;

public class CreditsScroll : MonoBehaviour
{
    [SerializeField] string _sceneToLoadOnExit;
    [SerializeField] public Transform _melbetixLogo;
    [SerializeField] private UIActionBar _actionBar;

    [SerializeField] bool _scrollCredits = true;
    [SerializeField] float _velocity = 2.0f;
    int _timesPressed = 0;
    bool _loadingNextLevel = false;
    Actions _actions;
    bool _wasGamepadLastDeviceUsed;

    /// <summary>
    /// Holds the single Continue action; Initialize must run after construction to bind it to the
    /// same control the global input manager uses for UI select.
    /// </summary>
    class Actions : PlayerActionSet
    {
        public PlayerAction Continue;
        public Actions()
        {
            UIInputManager.Actions uiActions = UIInputManager.GetActions();
            Continue = CreatePlayerAction("Continue", "TitleScreen_Continue_Game");
        }

        public void Initialize()
        {
            Continue.AddDefaultBinding(GlobalInputManager.GetControlTypeForUISelect());
        }

        public IInputControl[] GetValidActions()
        {
            var actions = new System.Collections.Generic.List<IInputControl>();
            actions.Add((IInputControl) Continue);
            return actions.ToArray();
        }
    }

    public void Awake()
    {
    }

    public void Start()
    {
        Setup();
    }

    void OnDestroy()
    {
        if (_actions != null)
        {
            _actions.OnLastInputTypeChanged -= InputTypeChanged;
            _actions.Destroy();
        }
        UIInputManager.GetActions().OnLastInputTypeChanged -= InputTypeChanged;
    }
    /// <summary>
    /// Subscribes to input-type changes on both action sets, so OnDestroy must unsubscribe from
    /// both. The action bar is given its actions but stays hidden until the first Continue press.
    /// </summary>
    private void Setup()
    {
        _wasGamepadLastDeviceUsed = PlayerInputManager.WasGamepadLastDeviceUsed;
        _actions = new Actions();
        _actions.Initialize();
        _actions.OnLastInputTypeChanged += InputTypeChanged;
        UIInputManager.GetActions().OnLastInputTypeChanged += InputTypeChanged;
        _actionBar.SetActions(_actions.GetValidActions(), _wasGamepadLastDeviceUsed);
        _actionBar.gameObject.SetActive(false);

        _scrollCredits = true;
        _timesPressed = 0;
        _loadingNextLevel = false;

        var canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            // Turning off pixel-perfect stops the canvas from snapping the smoothly scrolling
            // content to whole pixels.
            canvas.pixelPerfect = false;
        }
    }

    void Update()
    {
        // While Action4 is held, both scrolling and Continue handling pause for that frame.
        if (GlobalInputManager.Action4.IsPressed)
        {
            return;
        }

        if (_scrollCredits)
        {
            Vector3 logoPos = this.gameObject.transform.position;

            // Moves by the smaller of the remaining distance and this frame's step, so the logo
            // lands exactly on zero. For example, velocity 2 at a delta time of 0.016 gives a step
            // of 0.032; with the logo at y = -0.02 the move is 0.02 and scrolling stops.
            float targetPosY = -_melbetixLogo.position.y;
            float moveAmmount = Time.deltaTime * _velocity;
            float newPosY = logoPos.y += Mathf.Min(targetPosY, moveAmmount);
            Vector3 newPos = new Vector3(logoPos.x, newPosY, logoPos.z);
            this.gameObject.transform.position = newPos;

            if (targetPosY <= moveAmmount)
            {
                _scrollCredits = false;
            }
        }

        if (_actions.Continue.WasPressed && !_loadingNextLevel)
        {
            DebugPlayful.LogError("Progress Pressed");
            // The first press only reveals the action bar, and the second starts the load.
            // _loadingNextLevel is set even when no scene name is configured, so later presses are
            // ignored either way.
            if (_timesPressed >= 1)
            {
                _loadingNextLevel = true;

                if (!string.IsNullOrEmpty(_sceneToLoadOnExit))
                {
                    DebugPlayful.LogError("Loading: " + _sceneToLoadOnExit);
                    if (GameHook.Instance != null)
                    {
                        GameHook.Instance.LoadScene(_sceneToLoadOnExit, GameHook.LoadType.Start);
                    }
                }
            }
            _timesPressed++;
            _actionBar.gameObject.SetActive(true);
        }
    }

    void InputTypeChanged(BindingSourceType type)
    {
        // Only a device binding counts as gamepad; every other binding source is treated as
        // keyboard or mouse.
        _wasGamepadLastDeviceUsed = type == BindingSourceType.DeviceBindingSource;
        _actionBar.RefreshActions(_wasGamepadLastDeviceUsed);
    }
}
