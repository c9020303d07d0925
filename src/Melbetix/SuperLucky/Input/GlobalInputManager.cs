/*
 * Gives game code one static entry point to the current controller. It resolves the device from
 * the user manager, falling back to InControl's active device, and wraps its buttons and sticks in
 * small read-only structs. It loads and saves key bindings either to profile stats or to a file in
 * the persistent data folder, and tracks which MonoBehaviour listener holds input focus. Rumble is
 * driven by state rather than by direct calls: Start and Stop only flip flags in a per-profile
 * dictionary, and the component's Update turns those flags into animator playback and one combined
 * vibration strength per frame. InitializeBindings must run before bindings are loaded or saved,
 * since both use the shared action set; Start calls it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InControl;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.UserManagement;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Input
{
	public class GlobalInputManager : MonoBehaviour
	{
	    private const string InputActionStatName = "InputActions";
        private const string PlayerActionStatName = "PlayerActions";
	    private const string UiActionStatName = "UiActions";

		/// <summary>
		/// Kept under Application.persistentDataPath. LoadBindings reads it only when no profile is
		/// loaded, but SaveBindings always writes it.
		/// </summary>
		private static readonly string BindingsFileName = "KeyBindings.ini";
        /// <summary>
        /// When set, Update first runs the active-rumble logging pass, even while rumble updates
        /// are paused.
        /// </summary>
        public static bool LogActiveRumblesRequested = false;

        /// <summary>
        /// Empty marker sent through GlobalEvents.Node after LoadBindings finishes without an
        /// exception, whether or not stored bindings were found.
        /// </summary>
        public class BindingsLoadedEvent { }

		private class Actions : PlayerActionSet
		{
			public Actions()
			{
				Initialize();
			}

			private void Initialize()
			{
			}
		}

		/// <summary>
		/// Shared by every component instance. It is created lazily by the properties below or
		/// replaced by InitializeBindings, and OnDestroy destroys it and sets it to null.
		/// </summary>
		private static Actions _inputActions;
		private static IUserManager _userManager;

		/// <summary>
		/// Focus stack in which the last entry owns input (see HasFocus); AddListener never adds a
		/// duplicate.
		/// </summary>
		private static List<MonoBehaviour> _listeners = new List<MonoBehaviour>();
		/// <summary>
		/// Profiles with an HD rumble that were playing when the game paused; unpausing and
		/// ClearActiveRumble both empty it.
		/// </summary>
		private static List<RumbleProfile> _pausedHdRumbles = new List<RumbleProfile>();
        /// <summary>
        /// Per-profile playback state. RumblePlayState is a struct, so a change only takes effect
        /// once the copy is written back into the dictionary.
        /// </summary>
        private static Dictionary<RumbleProfile, RumblePlayState> _rumbleStatesActive = new Dictionary<RumbleProfile, RumblePlayState>();
        /// <summary>
        /// Scratch copy filled while iterating the active dictionary in UpdateActiveRumble and
        /// merged back afterwards.
        /// </summary>
        private static Dictionary<RumbleProfile, RumblePlayState> _rumbleStatesPending = new Dictionary<RumbleProfile, RumblePlayState>();
        /// <summary>
        /// Profiles whose playback ended with DestroyWhenDone set; they are removed from both
        /// dictionaries and destroyed at the end of the next update pass.
        /// </summary>
        private static HashSet<RumbleProfile> _rumbleProfilesToCleanUp = new HashSet<RumbleProfile>();
        /// <summary>
        /// Set from the pause event. While true, UpdateActiveRumble returns early, so no rumble
        /// advances or stops.
        /// </summary>
        private bool _pauseRumbleUpdates;

        /// <summary>
        /// Creates the action set on first access if InitializeBindings has not run, so callers
        /// never get null; this path assigns no device.
        /// </summary>
        public static PlayerActionSet GlobalActions { get { return _inputActions ?? (_inputActions = new GlobalInputManager.Actions()); } }
		private static Actions InputActions { get { return _inputActions ?? (_inputActions = new GlobalInputManager.Actions()); } }

		/// <summary>
		/// Snapshot of one button. With a positive threshold, IsPressed comes from Value rather
		/// than the device's own pressed flag.
		/// </summary>
		public struct ActionState
		{
			private bool _isThreshold;
			private float _threshold;
			private bool _isPressed;

			public ActionState(bool isPressed, bool wasPressed, bool wasReleased, float value, float minThreshold = 0.0f) : this()
			{
				IsPressed = isPressed;
				WasPressed = wasPressed;
				WasReleased = wasReleased;
				Value = value;
				_threshold = minThreshold;
			    // Zero or negative means no threshold. Example: with threshold 0.5, a Value of 0.3
			    // reports not pressed even if the device flag is true, and 0.6 reports pressed.
			    _isThreshold = _threshold > 0.0f;
			}

		    public bool IsPressed
		    {
                get { return ThresholdPressed(); }
                private set
                {
                    _isPressed = value;
                }
		    }

		    private bool ThresholdPressed()
		    {
		        return _isThreshold ? Value > _threshold : _isPressed;
		    }

			public bool WasPressed { get; private set; }
			public bool WasReleased { get; private set; }
			public float Value { get; private set; }
		}

		public struct AnalogState
		{
			public AnalogState(float x, float y) : this()
			{
				Value = new Vector2(x, y);
			}

			public Vector2 Value { get; private set; }
			public float X { get { return Value.x; } }
			public float Y { get { return Value.y; } }
		}

		/// <summary>
		/// Replaces the shared action set without destroying the previous one here. It assigns the
		/// user's current device only when a user manager is registered.
		/// </summary>
		public static void InitializeBindings()
		{
			_inputActions = new GlobalInputManager.Actions();
			_userManager = TypeRegistry.Resolve<IUserManager>();

			if(_userManager != null)
			{
				_inputActions.Device = _userManager.GetCurrentDevice();
			}
		}

		private void Start()
		{
			InitializeBindings();
            // Subscribed here and removed in OnDestroy, so a destroyed instance stops receiving
            // pause changes.
            GameConfiguration.OnPauseStateChanged += OnPause;
		}

		private void OnDestroy()
		{
			if(_inputActions != null)
			{
				_inputActions.Destroy();
				_inputActions = null;
			}
            GameConfiguration.OnPauseStateChanged -= OnPause;
        }

	    /// <summary>
	    /// Pausing stops device vibration at once, and _pauseRumbleUpdates freezes Update, so on
	    /// unpause profiles carry on from their stored state.
	    /// </summary>
	    private void OnPause(bool isPaused)
	    {
	        _pauseRumbleUpdates = isPaused;

	        if (isPaused)
	        {
	            StopManualVibrationActiveDevice();
	            // Pause, but remember what to resume.
	            foreach (KeyValuePair<RumbleProfile, RumblePlayState> pair in _rumbleStatesActive)
	            {
	                RumblePlayState playState = pair.Value;
	                RumbleProfile rumbleProfile = pair.Key;

	                // A profile that was stopped but whose stop Update has not yet processed gets
	                // its animators stopped now and, if flagged, queued for cleanup.
	                if (playState.WasPlaying && !playState.IsPlaying)
	                {
	                    playState.CurrentVibrationValue = 0.0f;

	                    foreach (var animatedProperty in rumbleProfile.IntensityAnimators)
	                    {
	                        animatedProperty.Stop();
	                    }

	                    if (playState.DestroyWhenDone)
	                    {
	                        _rumbleProfilesToCleanUp.Add(rumbleProfile);
	                    }
                        playState.WasPlaying = false;
                    }
	                else if(playState.IsPlaying)
	                {
		                // Still-playing profiles that have an HD rumble are remembered in
		                // _pausedHdRumbles.
		                if (rumbleProfile.HdRumbleProfile != null)
		                {
			                _pausedHdRumbles.Add(rumbleProfile);
		                }
	                }
                }
            }
	        else
	        {
	            // Unpausing only forgets the remembered HD rumbles; ordinary rumbles resume
	            // because Update runs again.
	            _pausedHdRumbles.Clear();
            }
	    }

		/// <summary>
		/// The keyboard Space key counts as progress alongside the device's Action1, so prompts can
		/// be advanced without a gamepad.
		/// </summary>
		public static bool IsProgressKeyDown { get { return Action1.WasPressed || UnityEngine.Input.GetKeyDown(KeyCode.Space); } }
		public static bool IsProgressKeyPressed { get { return Action1.IsPressed || UnityEngine.Input.GetKey(KeyCode.Space); } }
		public static bool WasProgressKeyPressed { get { return Action1.WasPressed || UnityEngine.Input.GetKeyDown(KeyCode.Space); } }

		/// <summary>
		/// No threshold is passed, so IsPressed mirrors the action's own pressed flag.
		/// </summary>
		public static ActionState WrapActionState(PlayerAction action)
		{
			return new ActionState(action.IsPressed, action.WasPressed, action.WasReleased, action.Value);
		}

		public static ActionState WrapActionStateWithThreshold(PlayerAction action, float threshold)
		{
			return new ActionState(action.IsPressed, action.WasPressed, action.WasReleased, action.Value, minThreshold: threshold);
		}

		private static ActionState WrapActionState(InputControl input)
		{
			return new ActionState(input.IsPressed, input.WasPressed, input.WasReleased, input.Value);
		}

		private static AnalogState WrapAnalogState(TwoAxisInputControl analog)
		{
			return new AnalogState(analog.X, analog.Y);
		}

		/// <summary>
		/// Prefers the user manager's device and falls back to InputManager.ActiveDevice when there
		/// is no user manager or it returns null. The result is null only if ActiveDevice is.
		/// </summary>
		public static InputDevice GetCurrentDevice()
		{
			var device = InputManager.ActiveDevice;

			if(_userManager != null)
			{
				device = _userManager.GetCurrentDevice();
			}

			if(device == null)
			{
				device = InputManager.ActiveDevice;
			}

			return device;
		}

		/// <summary>
		/// Does nothing without a user manager. Otherwise it pushes the user's device to the player
		/// input manager, then the UI input manager, then the shared action set.
		/// </summary>
		public static void RebindCurrentDevice()
		{
			if(_userManager == null)
			{
				return;
			}

		    var device = _userManager.GetCurrentDevice();
			PlayerInputManager.RebindCurrentDevice(device);
			UIInputManager.RebindCurrentDevice(device);
			if(_inputActions != null)
			{
				_inputActions.Device = device;
			}
		}

		/// <summary>
		/// Each of these properties reads the device afresh on every access and wraps the named
		/// control. They dereference GetCurrentDevice directly, so they rely on it returning a
		/// device.
		/// </summary>
		public static ActionState Action1 { get { return WrapActionState(GetCurrentDevice().Action1); } }
		public static ActionState Action2 { get { return WrapActionState(GetCurrentDevice().Action2); } }
		public static ActionState Action3 { get { return WrapActionState(GetCurrentDevice().Action3); } }
		public static ActionState Action4 { get { return WrapActionState(GetCurrentDevice().Action4); } }

		public static ActionState DPadRight { get { return WrapActionState(GetCurrentDevice().DPadRight); } }
		public static ActionState DPadDown { get { return WrapActionState(GetCurrentDevice().DPadDown); } }
		public static ActionState DPadLeft { get { return WrapActionState(GetCurrentDevice().DPadLeft); } }
		public static ActionState DPadUp { get { return WrapActionState(GetCurrentDevice().DPadUp); } }

		public static ActionState RightTrigger { get { return WrapActionState(GetCurrentDevice().RightTrigger); } }
		public static ActionState LeftTrigger { get { return WrapActionState(GetCurrentDevice().LeftTrigger); } }

		public static ActionState RightBumper { get { return WrapActionState(GetCurrentDevice().RightBumper); } }
		public static ActionState LeftBumper { get { return WrapActionState(GetCurrentDevice().LeftBumper); } }

		/// <summary>
		/// Stops device vibration and forgets all rumble state. It does not stop animators and does
		/// not destroy profiles queued for cleanup.
		/// </summary>
		public static void ClearActiveRumble()
		{
            StopManualVibrationActiveDevice();

		    _pausedHdRumbles.Clear();
            _rumbleStatesActive.Clear();
            _rumbleStatesPending.Clear();
            _rumbleProfilesToCleanUp.Clear();
        }

        /// <summary>
        /// IsPlaying is the requested state and WasPlaying is the state Update last acted on; a
        /// mismatch between them is how Update detects a start or a stop.
        /// </summary>
        private struct RumblePlayState
        {
            internal bool IsPlaying;
            internal bool WasPlaying;
            internal float ElapsedTime;
            internal float CurrentVibrationValue;
            internal bool DestroyWhenDone;
        }
        
        /// <summary>
        /// Only marks the profile as requested; the next Update starts the animators and resets
        /// ElapsedTime. If a profile is restarted before Update has processed its stop, WasPlaying
        /// is still true, so nothing resets and playback simply continues.
        /// </summary>
        public static void StartRumbleActiveDevice(RumbleProfile rumbleProfile, bool cleanupInstance = false)
		{
		    if (rumbleProfile == null)
		    {
                DebugPlayful.LogErrorFormat("StartRumbleActiveDevice() called with null rumbleProfile");
		        return;
		    }

		    RumblePlayState playState;
		    // A profile not yet in the dictionary starts from the default state: both flags false
		    // and all values zero.
		    if (_rumbleStatesActive.TryGetValue(rumbleProfile, out playState))
		    {
		        if (playState.IsPlaying)
		        {
                    DebugPlayful.LogErrorFormat("Attempted to play rumbleProfile {0} but it is already playing", rumbleProfile.name);
                    return;
		        }
		    }

			playState.IsPlaying = true;
		    // cleanupInstance replaces any earlier flag for the same profile.
		    playState.DestroyWhenDone = cleanupInstance;
		    _rumbleStatesActive[rumbleProfile] = playState;
		}

        /// <summary>
        /// Unknown or already-stopped profiles are ignored silently. Animators stop and cleanup
        /// happens on the next Update.
        /// </summary>
        public static void StopRumbleActiveDevice(RumbleProfile rumbleProfile)
        {
            if (rumbleProfile == null)
            {
                DebugPlayful.LogErrorFormat("StopRumbleActiveDevice() called with null rumbleProfile");
                return;
            }

            RumblePlayState playState;
            if (!_rumbleStatesActive.TryGetValue(rumbleProfile, out playState)
                || playState.IsPlaying == false)
            {
                return;
            }

            playState.IsPlaying = false;

            _rumbleStatesActive[rumbleProfile] = playState;
        }

		/// <summary>
		/// The Conditional attribute omits calls to these methods from the calling code unless
		/// UNITY_SWITCH is defined there.
		/// </summary>
		[System.Diagnostics.Conditional("UNITY_SWITCH")]
		public static void StartHDRumbleActiveDevice(TextAsset profile, bool loop, bool playFromBeginning)
		{
        }

        [System.Diagnostics.Conditional("UNITY_SWITCH")]
        public static void PlayHDRumbleForSoundEvent(string eventName)
        {
        }

        [System.Diagnostics.Conditional("UNITY_SWITCH")]
        public static void StopHDRumbleActiveDevice(TextAsset profile)
		{
		}

		/// <summary>
		/// Does nothing when there is no device. UpdateActiveRumble calls this in every frame where
		/// some profile is playing or has just stopped.
		/// </summary>
		public static void StartManualVibrationActiveDevice(float intensity)
		{
			InputDevice device = GetCurrentDevice();

			if(device != null)
			{
				device.Vibrate(intensity);
			}
		}

		public static void StopManualVibrationActiveDevice()
		{
			InputDevice device = GetCurrentDevice();

			if(device != null)
			{
				device.StopVibration();
			}
		}

		public static ActionState LeftStickButton { get { return WrapActionState(GetCurrentDevice().LeftStickButton); } }
		public static ActionState RightStickButton { get { return WrapActionState(GetCurrentDevice().RightStickButton); } }
		public static ActionState StartButton { get { return WrapActionState(GetCurrentDevice().GetControl(InputControlType.Start)); } }
		public static ActionState Menu { get { return WrapActionState(GetCurrentDevice().GetControl(InputControlType.Back)); } }

		public static AnalogState RightStick { get { return WrapAnalogState(GetCurrentDevice().RightStick); } }
		public static AnalogState LeftStick { get { return WrapAnalogState(GetCurrentDevice().LeftStick); } }

		public static void AddListener(MonoBehaviour listener)
		{
			if(!_listeners.Contains(listener))
			{
				_listeners.Add(listener);
			}
		}

		/// <summary>
		/// Loops until no copy of the listener remains in the stack.
		/// </summary>
		public static void RemoveListener(MonoBehaviour listener)
		{
			while(_listeners.Contains(listener))
			{
				_listeners.Remove(listener);
			}
		}

		/// <summary>
		/// Returns true when no listener is registered, when the requester is the top listener or
		/// under its transform, or when the top listener has been destroyed. Example: if the top is
		/// a panel and the requester is a button beneath it, the upward walk reaches the panel and
		/// returns true; a button under a sibling panel reaches the root and returns false.
		/// </summary>
		public static bool HasFocus(MonoBehaviour requester)
		{
			if(_listeners.Count == 0)
			{
				return true;
			}
			
			// Return true if the requester is on top of the stack, or the requester is a descendant of the _listeners.Last() transform.
			MonoBehaviour top = _listeners[_listeners.Count - 1];
			// Unity's overloaded == makes a destroyed top listener compare equal to null, which
			// gives focus to every requester.
			if(top == requester || top == null)
				return true;

			Transform traverseChildren = top.transform;
			Transform traverseRequester = requester.transform;

			// Walk up from the requester transform until we reach the top of the stack or the root.
			while(traverseRequester != null)
			{
				// The next up parent of the requester matched the top of the stack.
				if(traverseRequester == traverseChildren)
					return true;

				traverseRequester = traverseRequester.parent;
			}

			return false;
		}

		/// <summary>
		/// OpenOrCreate creates a missing file empty, so a first read sees end of stream instead of
		/// an exception.
		/// </summary>
		static FileStream GetBindingsFile(FileAccess access)
		{
			var uri = new System.Uri(Path.Combine(Application.persistentDataPath, BindingsFileName));
            return File.Open(uri.LocalPath, FileMode.OpenOrCreate, access);
		}

	    /// <summary>
	    /// A missing or empty stat leaves the current bindings untouched.
	    /// </summary>
	    private static void LoadActions(Action<string> loadAction, string statKey, RecordStatManager.StatStorage storage)
        {
            string strictGlobalActionsString = storage.GetStringStat(statKey);
            if (string.IsNullOrEmpty(strictGlobalActionsString))
            {
                return;
            }
            loadAction(strictGlobalActionsString);
        }

		/// <summary>
		/// Returns true when stored bindings were applied. With a profile loaded it reads profile
		/// stats and counts as loaded even if both stats are empty; otherwise it reads two file
		/// lines, global actions first and then player actions. An exception returns early, without
		/// saving or raising BindingsLoadedEvent.
		/// </summary>
		public static bool LoadBindings()
		{
			bool loaded = false;
			try
			{
                if (SuperLuckyRecordManager.IsProfileLoaded)
			    {
			        RecordStatManager.StatStorage diskStats = SuperLuckyRecordManager.Instance.ProfileStatManager.DiskStats;
			        LoadActions(_inputActions.Load, InputActionStatName, diskStats);
			        LoadActions(PlayerInputManager.PlayerActions.Load, PlayerActionStatName, diskStats);
			        loaded = true;
			    }
			    else
			    {
                    using (var fs = GetBindingsFile(FileAccess.Read))
                    {
                        StreamReader reader = new StreamReader(fs);

                        if (!reader.EndOfStream)
                        {
                            _inputActions.Load(reader.ReadLine());
                            PlayerInputManager.PlayerActions.Load(reader.ReadLine());
                            loaded = true;
                        }

                        reader.Close();
                    }
                }
			}
			catch(Exception)
			{
				return loaded;
			}

			// Nothing was stored yet, so the current default bindings are written for the next
			// load to find.
			if(!loaded)
			{
				SaveBindings();
			}

		    GlobalEvents.Node.SendEvent(new BindingsLoadedEvent());

            return loaded;
		}

		/// <summary>
		/// Writes to profile stats when a profile is loaded, and always writes to the file in the
		/// line order LoadBindings reads. It returns true only once the file write completes; any
		/// exception returns false.
		/// </summary>
		public static bool SaveBindings()
		{
			bool saved = false;
			try
			{
                if (SuperLuckyRecordManager.IsProfileLoaded)
			    {
			        RecordStatManager.StatStorage diskStats = SuperLuckyRecordManager.Instance.ProfileStatManager.DiskStats;
			        diskStats.SetStringStat(InputActionStatName, _inputActions.Save());
			        diskStats.SetStringStat(PlayerActionStatName, PlayerInputManager.PlayerActions.Save());
                }

                using (var fs = GetBindingsFile(FileAccess.Write))
                {
                    StreamWriter writer = new StreamWriter(fs);
                    writer.WriteLine(_inputActions.Save());
                    writer.WriteLine(PlayerInputManager.PlayerActions.Save());
                    writer.Flush();
                    writer.Close();
                    saved = true;
                }
			}
			catch(Exception)
			{
				return saved;
			}

			return saved;
		}

		private void Update()
		{
			UpdateActiveRumble();
		}

        /// <summary>
        /// For each profile it handles start and stop transitions and computes the profile's
        /// strength. The strongest scaled strength across all profiles is sent to the device once
        /// per frame.
        /// </summary>
        private void UpdateActiveRumble()
        {
            if (LogActiveRumblesRequested)
            {
                LogActiveRumbleProfilesInternal();
            }

            if (_pauseRumbleUpdates)
            {
                return;
            }

            // -1 means no profile contributed. In that case no vibration call is made and the
            // device keeps the last value sent, which is 0 after any profile's stop frame.
            float value = -1.0f;
            
            foreach (KeyValuePair<RumbleProfile, RumblePlayState> pair in _rumbleStatesActive)
            {
                RumblePlayState playState = pair.Value;
                RumbleProfile rumbleProfile = pair.Key;

                if (!playState.IsPlaying && !playState.WasPlaying)
                {
                    continue;
                }

                // A start resets elapsed time and runs the animators in manual mode from the
                // beginning. A stop zeroes the strength, stops the animators and queues cleanup if
                // the profile was flagged for it.
                if (playState.IsPlaying != playState.WasPlaying)
                {
                    if (playState.IsPlaying && !playState.WasPlaying)
                    {
                        playState.ElapsedTime = 0.0f;

                        foreach (var animatedProperty in rumbleProfile.IntensityAnimators)
                        {
                            animatedProperty.SetUpdateMode(AnimatedProperty.UpdateMode.Manual);
                            animatedProperty.PlayForwards();
                        }
                    }
                    else
                    {
                        playState.CurrentVibrationValue = 0.0f;

                        foreach (var animatedProperty in rumbleProfile.IntensityAnimators)
                        {
                            animatedProperty.Stop();
                        }

                        if (playState.DestroyWhenDone)
                        {
                            _rumbleProfilesToCleanUp.Add(rumbleProfile);
                        }
                    }
                }

                playState.WasPlaying = playState.IsPlaying;

                if (playState.IsPlaying)
                {
                    // A play-once profile keeps playing while ElapsedTime, read before this
                    // frame's increment, is within Duration. Example: with Duration 0.5 and 0.2 s
                    // frames, elapsed 0, 0.2 and 0.4 pass; at 0.6 IsPlaying turns false, that
                    // frame still vibrates, and the next Update runs the stop branch.
                    if (rumbleProfile.PlayOnce)
                    {
                        bool elapsedTimeIsBeforeEndTime = playState.ElapsedTime <= rumbleProfile.Duration;
                        playState.IsPlaying = elapsedTimeIsBeforeEndTime;
                    }

                    // The strength is the constant intensity or the loudest running animator,
                    // whichever is higher. The animators only advance through ManualUpdate here,
                    // because they were switched to manual mode on start.
                    playState.CurrentVibrationValue = rumbleProfile.ConstantIntensity;

                    foreach (var animatedProperty in rumbleProfile.IntensityAnimators)
                    {
                        if (animatedProperty == null || !animatedProperty.IsPlaying)
                        {
                            continue;
                        }

                        float animatedValue = animatedProperty.ManualUpdate();
                        playState.CurrentVibrationValue = Mathf.Max(playState.CurrentVibrationValue, animatedValue);
                    }

                    playState.ElapsedTime += Time.deltaTime;
                }

                // Each profile's strength is scaled by TransientScaleByAmount, and the highest
                // across all profiles wins. A profile on its stop frame contributes 0, so the
                // device gets 0 unless another profile is louder.
                value = Mathf.Max(playState.CurrentVibrationValue * rumbleProfile.TransientScaleByAmount, value);

                // Cache to a pending dictionary to avoid modifying the collection while iterating it.
                _rumbleStatesPending[rumbleProfile] = playState;
            }

            if (value >= 0.0f)
            {
                StartManualVibrationActiveDevice(value);
            }

            foreach (KeyValuePair<RumbleProfile, RumblePlayState> pair in _rumbleStatesPending)
            {
                _rumbleStatesActive[pair.Key] = pair.Value;
            }

            // Runs after the merge, so a cleaned profile is dropped from both dictionaries and the
            // pending copy cannot restore it; Destroy is Unity's object destruction.
            foreach (RumbleProfile rumbleProfile in _rumbleProfilesToCleanUp)
            {
                if (rumbleProfile == null)
                {
                    DebugPlayful.LogError("Found null rumble profiles");
                    continue;
                }

                _rumbleStatesActive.Remove(rumbleProfile);
                _rumbleStatesPending.Remove(rumbleProfile);
                Destroy(rumbleProfile);
            }

            // Emptied so the next frame does not destroy the same profiles again.
            _rumbleProfilesToCleanUp.Clear();
        }

        private void LogActiveRumbleProfilesInternal()
        {
            foreach (KeyValuePair<RumbleProfile, RumblePlayState> pair in _rumbleStatesActive)
            {
                RumblePlayState playState = pair.Value;

                if (!playState.IsPlaying)
                {
                    continue;
                }
            }
        }

		/// <summary>
		/// UI select maps to Action1, the same control the progress-key properties read, and UI
		/// back maps to Action2.
		/// </summary>
		public static InputControlType GetControlTypeForUISelect()
		{
		    return InputControlType.Action1;
		}

		public static InputControlType GetControlTypeForUIBack()
		{
            return InputControlType.Action2;
		}
	}
}
