/*
 * Reads one player's movement, camera and button input each frame and exposes it as properties for
 * gameplay code. A single static action set, shared by every instance and created lazily or in
 * Start, holds the keyboard, mouse and gamepad bindings. Update combines stick and action values,
 * turns movement into a horizontal world direction from the camera's orientation (or the wall
 * plane, automated input or a 2D axis lock), latches button presses for a short buffer, and
 * updates a decaying measure of how fast the input direction changes. Consume methods let callers
 * clear a press once they have acted on it, and rumble calls go to the active device when enabled.
 */
using System.Collections;
using InControl;
using Playful.Unity.Debug;
using Playful.Unity.Utility;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.UI;
using Playful.SuperLucky.UserManagement;
using UnityEngine;
using Playful.Unity.Config;

namespace Playful.SuperLucky.Input
{
    public class PlayerInputManager : MonoBehaviour
    {
        /// <summary>
        /// Stomp and Grab are declared, but the constructor does not create them.
        /// </summary>
        private class Actions : PlayerActionSet
        {
            public PlayerAction Jump;
            public PlayerAction Interact;
            public PlayerAction Stomp;
            public PlayerAction Burrow;
            public PlayerAction Action;
            public PlayerAction Aim;
            public PlayerAction Grab;

            public PlayerAction MoveForward;
            public PlayerAction MoveBackward;
            public PlayerAction MoveLeft;
            public PlayerAction MoveRight;
            public PlayerTwoAxisAction Move;

            public PlayerAction LookUp;
            public PlayerAction LookDown;
            public PlayerAction LookLeft;
            public PlayerAction LookRight;
            public PlayerTwoAxisAction Look;

            public PlayerAction RecenterCamera;

            /// <summary>
            /// Each move and look direction is a separate action. CreateTwoAxisPlayerAction takes
            /// negative X, positive X, negative Y and positive Y, so for example MoveLeft and
            /// MoveForward give a Move value of (-1, 1) when both are held.
            /// </summary>
            public Actions()
            {
                Jump = CreatePlayerAction("Jump", "Controller_Help_Scene_Jump");
                Action = CreatePlayerAction("Action", "Controller_Help_Scene_TailSwipe");
                Aim = CreatePlayerAction("Aim", "Controller_Help_Scene_Headlook");
                Interact = CreatePlayerAction("Interact", "Controller_Help_Scene_Interact");
                Burrow = CreatePlayerAction("Burrow", "Controller_Help_Scene_Burrow");

                MoveForward = CreatePlayerAction("MoveForward", "keybind_move_forward");
                MoveBackward = CreatePlayerAction("MoveBackward", "keybind_move_backward");
                MoveLeft = CreatePlayerAction("MoveLeft", "keybind_move_left");
                MoveRight = CreatePlayerAction("MoveRight", "keybind_move_right");
                Move = CreateTwoAxisPlayerAction(MoveLeft, MoveRight, MoveBackward, MoveForward);

                LookUp = CreatePlayerAction("LookUp", "keybind_look_up");
                LookDown = CreatePlayerAction("LookDown", "keybind_look_down");
                LookLeft = CreatePlayerAction("LookLeft", "keybind_look_left");
                LookRight = CreatePlayerAction("LookRight", "keybind_look_right");
                Look = CreateTwoAxisPlayerAction(LookLeft, LookRight, LookDown, LookUp);

                RecenterCamera = CreatePlayerAction("Recenter Camera", "recenter_camera");
            }

            /// <summary>
            /// Default bindings pair a keyboard or mouse source with gamepad sources. Look is
            /// driven by mouse axes and arrow keys here, and RecenterCamera has a gamepad binding
            /// only.
            /// </summary>
            public void Initialize()
            {
                Jump.AddDefaultBinding(Key.Space);
                Jump.AddDefaultBinding(InputControlType.Action1);
                Jump.AddDefaultBinding(InputControlType.Action2);

                Interact.AddDefaultBinding(InputControlType.Action4);
                Interact.AddDefaultBinding(Key.F);

                Burrow.AddDefaultBinding(Key.LeftControl);
                Burrow.AddDefaultBinding(InputControlType.LeftTrigger);
                Burrow.AddDefaultBinding(InputControlType.RightTrigger);

                Action.AddDefaultBinding(Key.LeftShift);
                Action.AddDefaultBinding(InputControlType.Action3);

                MoveForward.AddDefaultBinding(Key.W);
                MoveForward.AddDefaultBinding(InputControlType.LeftStickUp);
                MoveBackward.AddDefaultBinding(Key.S);
                MoveBackward.AddDefaultBinding(InputControlType.LeftStickDown);
                MoveLeft.AddDefaultBinding(Key.A);
                MoveLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
                MoveRight.AddDefaultBinding(Key.D);
                MoveRight.AddDefaultBinding(InputControlType.LeftStickRight);

                LookUp.AddDefaultBinding(Mouse.PositiveY);
                LookUp.AddDefaultBinding(Key.UpArrow);
                LookDown.AddDefaultBinding(Mouse.NegativeY);
                LookDown.AddDefaultBinding(Key.DownArrow);
                LookLeft.AddDefaultBinding(Mouse.NegativeX);
                LookLeft.AddDefaultBinding(Key.LeftArrow);
                LookRight.AddDefaultBinding(Mouse.PositiveX);
                LookRight.AddDefaultBinding(Key.RightArrow);


                RecenterCamera.AddDefaultBinding(InputControlType.RightStickButton);
            }
        }

        /// <summary>
        /// Minimum seconds between two sign flips of AutomatedInputXz.
        /// </summary>
        private const float _automatedInputReversalCooldown = 0.2f;
        private float _lastAutomatedInputReversalTime;

        /// <summary>
        /// Shared by all instances. InitializeBindings replaces it, PlayerActions creates it on
        /// first access when it is null, and OnDestroy destroys and nulls it.
        /// </summary>
        private static Actions _actions;

        public static GlobalInputManager.ActionState JumpRaw => GlobalInputManager.WrapActionState(_actions.Jump);

        private PlayerController _player;

        private Vector3 _inputForward;
        private Vector3 _inputRight;

        /// <summary>
        /// Not read or written in this class.
        /// </summary>
        private bool _jumpKeyDown;
        public float JumpPressDuration = 0.1f;

        private float _lastJumpKeyDown = float.MinValue;

        private bool _sprintButtonDown;

        private float _lastStompDown;
        private bool _stompDown;

        //Inputs
        public Vector2 RawInput { get; private set; }
        public Vector2 RawInputAbsolute { get; private set; }
        public Vector2 ViewInput { get; private set; }
        public Vector3 WorldSpaceInput { get; private set; }

        public bool JumpPressed { get; private set; }

        public bool JumpDown { get; set; }

        public bool InteractPressed { get; private set; }

        public bool InteractDown { get; private set; }

        public bool BurrowPressed { get; private set; }

        public bool BurrowDown { get; private set; }

        public bool BurrowReleased { get; private set; }

        public bool AimDown { get; private set; }
        public bool AimDownAbsolute { get; private set; }

        public bool AimPressedAbsolute { get; private set; }

        public bool ActionButtonPressed { get; private set; }
        public bool ActionButtonDown { get; private set; }

        public bool SprintButtonPressed { get; private set; }

        public bool AimPressed { get; private set; }

        public bool StompPressed { get; private set; }

        public bool RecenterCameraDown { get; private set; }

        /// <summary>
        /// Stays true for JumpPressDuration seconds after it was last set true. For example, if it
        /// is set at t = 5.0 and cleared at once, the getter still returns true until t = 5.1.
        /// </summary>
        public bool StompDown
        {
            get { return (_stompDown || Time.time < _lastStompDown + JumpPressDuration); }
            private set
            {
                _stompDown = value;
                if (value)
                {
                    _lastStompDown = Time.time;
                }
            }
        }

        public float LastInputTime;

        [HideInInspector]
        public float InputVolatility;
        private int _inputVolatilityIndex = 0;
        /// <summary>
        /// Ring buffer of the last 45 per-frame changes in WorldSpaceInput, which feeds
        /// InputVolatility.
        /// </summary>
        private float[] _inputVolatilityDeltas = new float[45];
        private Vector3 _lastWorldSpaceInput;
        private const float _inputVolatilityScaleFactor = 1.4f;
        private const float _minimumInputVolatilityScale = 0.1f;
        public static float SignificantVolatility = 15.0f;

        private float _burrowPressedBufferTime = 0f;

        private bool _inputEnabled = true;

        /// <summary>
        /// Returns false without a PlayerController or while the player holds an input lock.
        /// Otherwise the set flag and GlobalInputManager focus must both allow input.
        /// </summary>
        public bool InputEnabled
        {
            get
            {
                if (_player == null || _player.HasInputLock)
                {
                    return false;
                }

                return _inputEnabled && GlobalInputManager.HasFocus(this);
            }
            set => _inputEnabled = value;
        }

        private float _lastTimeJumpPressed = -1;
        /// <summary>
        /// Seconds that a Jump press stays latched in JumpDown. The Action button uses 0.25 s as
        /// well, while Burrow and Aim use 0, so their latches clear on the next Update.
        /// </summary>
        private float _jumpPressedBufferTime = 0.25f;

        private float _lastTimeActionPressed = -1;
        private float _actionPressedBufferTime = 0.25f;

        private float _lastTimeBurrowPressed = -1;

        private float _aimPressedBufferTime = 0f;
        private float _lastTimeAimPressed = -1;

        private Vector2 _accumulatedMouseLook = Vector2.zero;

        public Vector2 AutomatedInputXz;
        public Vector3 LastNonMinimalWorldspaceInput;

        public bool HasNonMinimalMovementInput()
        {
            // The squared-length threshold 0.0001 means a length above 0.01.
            return WorldSpaceInput.sqrMagnitude > 0.0001f;
        }

        [Tooltip("The dot product value for forgiveness depending on stick input and X direction")]
        public float XZToleranceForgivenessTolerance = 0.4f;

        /// <summary>
        /// Ends any buffered stomp and resets the jump key timestamp to its initial value.
        /// </summary>
        public void ResetInputOnJump()
        {
            _stompDown = false;
            _lastStompDown = 0;
            _lastJumpKeyDown = float.MinValue;
        }

        /// <summary>
        /// Setting the timestamp to 0 ends the StompDown window once Time.time is past
        /// JumpPressDuration.
        /// </summary>
        public void MarkStompUsed()
        {
            _lastStompDown = 0;
            _stompDown = false;
        }

        /// <summary>
        /// Clears the exposed flags and also the InControl action states, so that WasPressed cannot
        /// re-set the latches from the same press.
        /// </summary>
        public void ConsumeAllActionInput()
        {
            BurrowDown = BurrowPressed = ActionButtonDown = ActionButtonPressed = InteractDown = InteractPressed = false;
            JumpDown = JumpPressed = false;
            _actions.Jump.ClearInputState();
            _actions.Interact.ClearInputState();
            _actions.Action.ClearInputState();
            _actions.Burrow.ClearInputState();
        }

        public static void InitializeBindings()
        {
            _actions = CreateAndInitializeActions();
        }

        private void Start()
        {
            // Replaces any shared action set already in place, so every instance's Start rebuilds
            // the bindings.
            InitializeBindings();

            _player = GetComponent<PlayerController>();

            for (int n = 0; n < _inputVolatilityDeltas.Length; n++)
            {
                _inputVolatilityDeltas[n] = 0;
            }
        }

        /// <summary>
        /// Vibration is stopped even when the action set was already destroyed.
        /// </summary>
        private void OnDestroy()
        {
            GlobalInputManager.StopManualVibrationActiveDevice();

            if (_actions == null)
            {
                return;
            }

            _actions.Destroy();
            _actions = null;
        }

        /// <summary>
        /// Flips AutomatedInputXz at most once per 0.2 s. For example, after a flip at t = 3.0,
        /// calls return false until Time.time exceeds 3.2.
        /// </summary>
        public bool ReverseAutomatedInput()
        {
            if (Time.time > _lastAutomatedInputReversalTime + _automatedInputReversalCooldown)
            {
                _lastAutomatedInputReversalTime = Time.time;
                AutomatedInputXz *= -1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// _sprintButtonDown is cleared too, because Update copies it into ActionButtonDown every
        /// frame.
        /// </summary>
        public void ConsumeActionButton()
        {
            _sprintButtonDown = false;
            SprintButtonPressed = false;
            ActionButtonDown = false;
            ActionButtonPressed = false;
            _actions.Action.ClearInputState();
        }

        public void ConsumeJumpButton()
        {
            JumpDown = false;
            JumpPressed = false;
            _actions.Jump.ClearInputState();
        }

        /// <summary>
        /// Clears the Interact action.
        /// </summary>
        public void ConsumeCancelButton()
        {
            InteractDown = false;
            InteractPressed = false;
            _actions.Interact.ClearInputState();
        }

        public void ConsumeBurrowButton()
        {
            BurrowDown = false;
            BurrowPressed = false;
            _actions.Burrow.ClearInputState();
        }

        /// <summary>
        /// Does nothing when settings are missing, rumble is disabled or the last input did not
        /// come from a gamepad.
        /// </summary>
        public void Rumble(float intensity)
        {
            if (PersistentSettings.Instance == null || !PersistentSettings.Instance.RumbleEnabled || !WasGamepadLastDeviceUsed)
            {
                return;
            }

            GlobalInputManager.StartManualVibrationActiveDevice(intensity);
        }

        public void StopRumble()
        {
            GlobalInputManager.StopManualVibrationActiveDevice();
        }

        /// <summary>
        /// Same checks as Rumble. Any running vibration is stopped, one frame passes, and then the
        /// new intensity runs for duration seconds of real time, so timeScale does not shorten or
        /// stretch it.
        /// </summary>
        public IEnumerator RumbleForSeconds(float intensity, float duration)
        {
            if (PersistentSettings.Instance == null || !PersistentSettings.Instance.RumbleEnabled || !WasGamepadLastDeviceUsed)
            {
                yield break;
            }

            GlobalInputManager.StopManualVibrationActiveDevice();
            yield return null;

            GlobalInputManager.StartManualVibrationActiveDevice(intensity);
            yield return new WaitForSecondsRealtime(duration);
            GlobalInputManager.StopManualVibrationActiveDevice();
        }

        public static void RebindCurrentDevice(InputDevice device)
        {
            if (_actions != null)
            {
                _actions.Device = device;
            }
        }

        public static PlayerActionSet PlayerActions => _actions ??= CreateAndInitializeActions();

        /// <summary>
        /// The new set is bound to the user manager's current device only when an IUserManager
        /// resolves. Otherwise its Device is left as the set created it.
        /// </summary>
        private static Actions CreateAndInitializeActions()
        {
            Actions actions = new Actions();
            actions.Initialize();
            IUserManager userManager = TypeRegistry.Resolve<IUserManager>();
            if (userManager != null)
            {
                actions.Device = userManager.GetCurrentDevice();
            }
            return actions;
        }

        /// <summary>
        /// On a Steam Deck, a last input type of None or UnknownDeviceBindingSource also counts as
        /// gamepad. Elsewhere only DeviceBindingSource does.
        /// </summary>
        public static bool WasGamepadLastDeviceUsed
        {
            get
            {
                if (SteamManager.Initialized && Steamworks.SteamUtils.IsSteamRunningOnSteamDeck())
                {
                    return (PlayerActions.LastInputType == BindingSourceType.DeviceBindingSource || PlayerActions.LastInputType == BindingSourceType.None || PlayerActions.LastInputType == BindingSourceType.UnknownDeviceBindingSource);
                }
                return (PlayerActions.LastInputType == BindingSourceType.DeviceBindingSource);
            }
        }

        private void Update()
        {
            // Keyboard Look values are added only when Look's last input came from keys, so mouse
            // deltas do not move ViewInput. The sum is clamped to length 1.
            ViewInput = GlobalInputManager.RightStick.Value;
            if (_actions.Look.LastInputType == BindingSourceType.KeyBindingSource)
            {
                ViewInput += _actions.Look.Value;
            }
            ViewInput = Vector3.ClampMagnitude(ViewInput, 1.0f);

            RawInput = GlobalInputManager.LeftStick.Value;
            // Normalize leaves this with length 1, or zero when the sum is near zero.
            // RawInputAbsolute therefore adds a unit mouse direction to the left stick. It ignores
            // InputEnabled and is not clamped.
            _accumulatedMouseLook += _actions.Look.Value;
            _accumulatedMouseLook.Normalize();
            RawInputAbsolute = RawInput;
            RawInputAbsolute += _accumulatedMouseLook;

            // Movement actions are added only while input is enabled, and the result is clamped to
            // length 1. When input is disabled, both raw and view input read zero.
            if (InputEnabled)
            {
                RawInput += _actions.Move.Value;
                RawInput = Vector2.ClampMagnitude(RawInput, 1.0f);
            }
            else
            {
                RawInput = default;
                ViewInput = default;
            }

            // When a main camera exists but CameraMotor.Instance is null, the basis from the
            // previous frame is kept.
            if (UnityEngine.Camera.main != null)
            {
                if (CameraMotor.Instance != null)
                {
                    _inputRight = CameraManager.Instance.GetCameraGameObject().transform.right;
                    FlatScreenCameraSettings settings = CameraManager.Instance.GetFlatscreenCameraActiveSettings();
                    if (settings != null && settings.FixedOrbit && Mathf.Abs(settings.FixedOrbitParam) > 1)
                    {
                        // A fixed-orbit offset larger than 1 degree rotates the right vector by
                        // that many degrees about the down axis.
                        _inputRight = Quaternion.AngleAxis(settings.FixedOrbitParam, Vector3.down) * _inputRight;
                    }
                    // Forward is right crossed with up. For example, right (1, 0, 0) gives forward
                    // (0, 0, 1).
                    _inputForward = Vector3.Cross(_inputRight, Vector3.up);
                }
            }
            else
            {
                _inputForward = Vector3.forward;
                _inputRight = Vector3.right;
            }

            if (_player.ControllerState == PlayerControllerState.OnWalkingWall)
            {
                // On a walkable wall, the stick's x and y are rotated into the wall plane facing
                // away from AltNormal, instead of the camera basis being used.
                Quaternion wallSpaceRotation = Quaternion.LookRotation(-_player.GroundTracker.AltNormal);
                WorldSpaceInput = wallSpaceRotation * new Vector3(RawInput.x, RawInput.y);
            }
            else if (!MathUtility.IsZero(AutomatedInputXz))
            {
                WorldSpaceInput = new Vector3(AutomatedInputXz.x, 0, AutomatedInputXz.y);
            }
            else
            {
                WorldSpaceInput = Vector3.ClampMagnitude(_inputRight * RawInput.x + _inputForward * RawInput.y, 1.0f);
                // Flattening onto the horizontal plane keeps the clamped length, so a tilted basis
                // does not slow movement.
                WorldSpaceInput = Vector3.ProjectOnPlane(WorldSpaceInput, Vector3.up).normalized * WorldSpaceInput.magnitude;
            }

            if (!InputEnabled)
            {
                WorldSpaceInput = Vector3.zero;
            }

            // In 2D movement, an input whose x part is at least the tolerance in size has its z
            // size folded into x with x's sign. For example, (0.6, 0, 0.8) becomes (1.4, 0, 0),
            // and (-0.6, 0, 0.8) becomes (-1.4, 0, 0), while (0.2, 0, 0.9) is left as it is. The
            // result is then projected onto the level's lock axis.
            if (_player.Use2DMovement())
            {
                Vector2 axis = GameConfiguration.Instance.ActiveLevelSettings.XzInputAxisLock;
                var localForwardDot = Vector3.Dot(WorldSpaceInput, Vector3.right);
                if (localForwardDot >= XZToleranceForgivenessTolerance || localForwardDot <= -XZToleranceForgivenessTolerance)
                {
                    Vector3 inputCopy = WorldSpaceInput;
                    inputCopy.z = Mathf.Abs(inputCopy.z);
                    if (inputCopy.x < 0)
                    {
                        inputCopy.z *= -1;
                    }
                    inputCopy.x += inputCopy.z;
                    inputCopy.z = 0;
                    WorldSpaceInput = inputCopy;
                }
                WorldSpaceInput = Vector3.Project(WorldSpaceInput, new Vector3(axis.x, 0, axis.y));
            }

            if (HasNonMinimalMovementInput())
            {
                LastNonMinimalWorldspaceInput = WorldSpaceInput;
            }

            // Latches expire before new presses are read. With a buffer of 0, a latch lasts only
            // until the next frame's Update.
            if (Time.time >= _lastTimeJumpPressed + _jumpPressedBufferTime) JumpDown = false;
            if (Time.time >= _lastTimeActionPressed + _actionPressedBufferTime) _sprintButtonDown = false;
            if (Time.time >= _lastTimeBurrowPressed + _burrowPressedBufferTime) BurrowDown = false;
            if (Time.time >= _lastTimeAimPressed + _aimPressedBufferTime) AimDown = AimDownAbsolute = false;

            // Mouse look accumulates only while Aim is held.
            if (!_actions.Aim.IsPressed)
            {
                _accumulatedMouseLook = Vector2.zero;
            }

            // Called before _lastWorldSpaceInput is updated, so it measures this frame's change
            // against the previous frame.
            CalculateInputVolatility();

            // JumpDown stays true until 0.25 s after the last press or a consume. For example, a
            // press at t = 10 keeps it true through frames before t = 10.25.
            JumpDown = InputEnabled && (JumpDown || _actions.Jump.WasPressed);
            JumpPressed = InputEnabled && _actions.Jump.IsPressed;
            if (_actions.Jump.WasPressed)
            {
                _lastTimeJumpPressed = Time.time;
            }
            InteractDown = InputEnabled && _actions.Interact.WasPressed;
            InteractPressed = InputEnabled && _actions.Interact.IsPressed;
            BurrowDown = InputEnabled && (BurrowDown || _actions.Burrow.WasPressed);
            BurrowPressed = InputEnabled && _actions.Burrow.IsPressed;
            BurrowReleased = InputEnabled && _actions.Burrow.WasReleased;
            if (_actions.Burrow.WasPressed)
            {
                _lastTimeBurrowPressed = Time.time;
            }

            AimDownAbsolute = InputEnabled && (AimDownAbsolute || _actions.Aim.WasPressed);
            AimDown = InputEnabled && (AimDown || _actions.Aim.WasPressed);
            AimPressed = InputEnabled && _actions.Aim.IsPressed;
            AimPressedAbsolute = _actions.Aim.IsPressed;

            RecenterCameraDown = InputEnabled && _actions.RecenterCamera.WasPressed;

            _sprintButtonDown = InputEnabled && (_sprintButtonDown || _actions.Action.WasPressed);
            SprintButtonPressed = InputEnabled && _actions.Action.IsPressed;
            if (_actions.Action.WasPressed)
            {
                _lastTimeActionPressed = Time.time;
            }

            // The exposed action button values mirror the sprint latch and the held state.
            ActionButtonDown = _sprintButtonDown;
            ActionButtonPressed = SprintButtonPressed;

            // Any held button, a stick pushed beyond length 0.1, or a Move or Look squared value
            // above 0.1 counts as activity.
            if (ActionButtonPressed || AimPressed || JumpPressed || BurrowPressed || StompPressed || InteractPressed ||
                GlobalInputManager.LeftStick.Value.sqrMagnitude > 0.01f || GlobalInputManager.RightStick.Value.sqrMagnitude > 0.01f ||
                _actions.Move.Value.sqrMagnitude > _minimumInputVolatilityScale || _actions.Look.Value.sqrMagnitude > _minimumInputVolatilityScale)
            {
                LastInputTime = Time.time;
            }

            _lastWorldSpaceInput = WorldSpaceInput;
        }

        /// <summary>
        /// Each frame stores the distance between this frame's and the last frame's world input, or
        /// 0 while input is disabled. It then sums all 45 samples weighted by age. The weight is
        /// 1.4 times (1 minus age / 44), clamped to [0.1, 1.4]. So the current sample weighs 1.4,
        /// one 22 frames old weighs 0.7, and the oldest (44 frames) weighs 0.1.
        /// </summary>
        private void CalculateInputVolatility()
        {
            InputVolatility = 0;

            if (!InputEnabled)
            {
                _inputVolatilityDeltas[_inputVolatilityIndex] = 0;
            }
            else
            {
                _inputVolatilityDeltas[_inputVolatilityIndex] = Vector3.Distance(WorldSpaceInput, _lastWorldSpaceInput);
            }

            for (int n = 0; n < _inputVolatilityDeltas.Length; n++)
            {
                // Age in frames of sample n, counting back from the current index with wraparound.
                // For example, with index 2, n = 1 is 1 frame old and n = 44 is 45 - 42 = 3 frames
                // old.
                int delta = n > _inputVolatilityIndex ? _inputVolatilityDeltas.Length - Mathf.Abs(n - _inputVolatilityIndex) : _inputVolatilityIndex - n;
                float mask = (float)delta / (float)(_inputVolatilityDeltas.Length - 1);
                float maskScale = Mathf.Clamp(_inputVolatilityScaleFactor * (1 - mask), _minimumInputVolatilityScale, _inputVolatilityScaleFactor);
                InputVolatility += _inputVolatilityDeltas[n] * maskScale;
            }
            // The index advances after the sum, so the next frame overwrites the oldest sample.
            _inputVolatilityIndex++;
            if (_inputVolatilityIndex == _inputVolatilityDeltas.Length)
            {
                _inputVolatilityIndex = 0;
            }
        }
    }
}
