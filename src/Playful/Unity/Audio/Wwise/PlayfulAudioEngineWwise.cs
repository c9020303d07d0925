/*
 * Plays sound events through the Wwise sound engine, either directly on a GameObject or on audio
 * objects taken from a pool, and sends finish and music-sync callbacks back to the game. Awake
 * makes this component the single engine instance and installs SoundEngineHash as the engine's
 * game-object hash. It then starts coroutines that wait for readiness before playing the startup
 * event and applying saved settings. Every post goes through PostEventCommon, which first lets
 * global listeners name a replacement sound. LocalizeAudio swaps the dialogue banks when the
 * localized language differs from the engine's.
 */
using Playful;
using Playful.Unity.Audio;
using Playful.Unity.Bink;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.Unity.Audio.Wwise {
    public class PlayfulAudioEngineWwise : PlayfulAudioEngine {
        #region Constants

        /// <summary>
        /// Update derives a balance of scale divided by AudioScaleAtOne only above this value, e.g.
        /// 28 gives 2.0; at 20 or below the balance is 1.
        /// </summary>
        public const float AudioScaleThreshold = 20.0f;
        /// <summary>
        /// Update uses this scale when no VR camera setting supplies one; it is also the divisor
        /// for the balance.
        /// </summary>
        public const float AudioScaleAtOne = 14.0f;
        /// <summary>
        /// SwapLocalizedDialogueSoundBanks unloads and reloads these banks by name.
        /// </summary>
        const string _dialogBank = "Dialog";
        const string _dlc2DialogBank = "DLC_02_Dialog";

        #endregion // Constants

        #region Inspector Data

        /// <summary>
        /// SetupListeners posts this on the engine's own transform once audio is ready; an empty
        /// name makes PlayEventOn return 0, so nothing plays.
        /// </summary>
        [SerializeField]
        [Tooltip("Event to play on initialization.")]
        string _initializationEvent;

        [Header ("Nintendo Switch")]

        [SerializeField]
        AkEvent _dockedAkEvent;
        [SerializeField]
        AkEvent _handheldAkEvent;

        /// <summary>
        /// Initialize(pao) copies this onto every AkGameObj it sets up, replacing the envAware flag
        /// that CreateAudioObjectInternal applied.
        /// </summary>
        [SerializeField]
        [Tooltip("Make the audio objects environment aware to support reverb and other room effects.")]
        bool _audioDefaultsToEnvironmentAware = true;

        #endregion // Inspector Data
        #region Fields

        /// <summary>
        /// Static, so all engine instances share one countdown that starts at int.MaxValue - 1.
        /// </summary>
        static int _nextAudioInstanceId = int.MaxValue - 1;
        static AudioReplacementEvent _audioReplacementEvent = null;
        /// <summary>
        /// Maps a Unity instance id to an audio id; GetAudioIdForGameObject reports an unmapped
        /// object as 0, so ids handed out must never be 0.
        /// </summary>
        public static Dictionary<int, int> _unityGOIdToAudioId = new Dictionary<int, int>();

        int _audioLayer;
        float _lastScale;
        HashSet<uint> _existingEvents;
        HashSet<uint> _checkedEvents;
        AkAudioListener _listener;
        bool _blockRecursiveReplacement;
        bool _ready;
        public static bool _ensuredGameSetup = false;
        private readonly string STOP_MUSIC_EVENT = "StopAllMusic";
        private readonly string STOP_SFX_EVENT = "StopAllSFX";
        #endregion // Fields
        #region Accessors

        /// <summary>
        /// Returns the current value, then counts down. When the counter reaches 0 it wraps to
        /// int.MaxValue - 1. For example, the call that returns 1 resets the counter, so ids stay
        /// in 1..int.MaxValue - 1.
        /// </summary>
        public static int GetNextAudioId()
        {
            int id = _nextAudioInstanceId;
            _nextAudioInstanceId--;
            if (_nextAudioInstanceId == 0) {
                _nextAudioInstanceId = int.MaxValue-1;
            }
            return id;
        }

        /// <summary>
        /// Returns 0 when go has no mapping; go must not be null because its instance id is read.
        /// </summary>
        public static int GetAudioIdForGameObject(GameObject go)
        {
            int id = 0;
            bool result = _unityGOIdToAudioId.TryGetValue(go.GetInstanceID(), out id);
            if (!result) {
                id = 0;
            }
            return id;
        }
        /// <summary>
        /// A duplicate registration logs a warning and returns the existing id, which avoids the
        /// exception Dictionary.Add would throw.
        /// </summary>
        public static int RegisterGameObjectForAudio(GameObject go)
        {
            int id = GetAudioIdForGameObject(go);
            if (id == 0) {
                id = GetNextAudioId();
                _unityGOIdToAudioId.Add(go.GetInstanceID(), id);
            } else {
                UnityEngine.Debug.LogWarningFormat("*** *** *** Game Object {0} is already mapped to {1}, returning same id", go.GetInstanceID(), id);
            }
            return id;
        }

        /// <summary>
        /// A missing entry is only logged, so unregistering twice does not throw.
        /// </summary>
        public static void UnregisterGameObjectForAudio(GameObject go)
        {
            bool result = _unityGOIdToAudioId.Remove(go.GetInstanceID());
            if (!result) {
                UnityEngine.Debug.LogErrorFormat("*** *** *** Game Object {0} was not registered for audio", go.GetInstanceID());
            }
        }

        #endregion

        /// <summary>
        /// _ready is first set in Update, so posts made in Awake or before the first Update return
        /// 0.
        /// </summary>
        public override bool IsReady() {
            return AkSoundEngine.IsInitialized() && _ready;
        }

        /// <summary>
        /// True when a loaded sound bank holds the event, so a variant (flatscreen, underwater)
        /// replaces a sound only where the banks have it.
        /// </summary>
        public override bool IsAudioEvent(string eventName) {
            uint count = 0;
            // Only the result code is checked; count exists just to satisfy the call's ref
            // parameter.
            return AkSoundEngine.QueryAudioObjectIDs(GetIDFromString(eventName), ref count, null) == AKRESULT.AK_Success;
        }

        /// <summary>
        /// Accepts every id, so the CheckEvent guards in the post methods pass whenever the name is
        /// non-empty and the engine is ready.
        /// </summary>
        public override bool CheckEvent(uint eventID) {
            return true;
        }

        public override bool CheckEvent(uint eventID, string eventName)
        {
            return true;
        }

        #region Engine Control
        /// <summary>
        /// The pause event is posted and RenderAudio is called before Suspend, so the engine
        /// processes the pause before it stops.
        /// </summary>
        public override void SuspendEngine(bool renderAnyways) {
            IsSuspended = true;
            PlayfulAudio.PostEvent("Master_Pause_All", null);
            AkSoundEngine.RenderAudio();
            AkSoundEngine.Suspend(renderAnyways);
        }

        /// <summary>
        /// The engine is woken before the resume event is posted, so that event is processed.
        /// </summary>
        public override void ResumeEngine() {
            AkSoundEngine.WakeupFromSuspend();
            PlayfulAudio.PostEvent("Master_Resume_All", null);
            IsSuspended = false;
        }
        #endregion // Engine Control

        #region Event Playing

        /// <summary>
        /// Posts straight onto parent's own GameObject without a pooled object; parent must not be
        /// null. Returns the playing id, or 0 when refused.
        /// </summary>
        public override uint PlayfulAudioObjectCall(string eventName, Transform parent, Action onFinish)
        {
            if (string.IsNullOrEmpty(eventName) || !IsReady()) {
                return 0;
            }

            uint id = GetIDFromString(eventName);
            if (CheckEvent(id, eventName)) {
                return PostEventCommon(eventName, id, parent.gameObject, onFinish, false);
            }
            return 0;
        }

        /// <summary>
        /// Adds a monitor component to parent on first use and lets it refuse the event. Otherwise
        /// a pooled object is placed under parent, tracked by the monitor and played, then
        /// destroyed. audioObject stays null on every early return.
        /// </summary>
        public override uint PlayEventOn(string eventName, Transform parent, out PlayfulAudioObject audioObject, Action onFinish)
        {
            audioObject = null;
            if (!IsReady() || parent == null) {
                return 0;
            }

            if (string.IsNullOrEmpty(eventName)) {
                return 0;
            }

            uint id = GetIDFromString(eventName);
            if (!CheckEvent(id, eventName)) {
                return 0;
            }

            PlayfulAudioObjectMonitor pao = parent.GetComponent<PlayfulAudioObjectMonitor>();

            // Add the monitor component
            if (pao == null) {
                pao = parent.gameObject.AddComponent<PlayfulAudioObjectMonitor>();
            }

            // Attempt to play the event on the object
            if (!pao.CanPlayEvent(eventName)) {
                return 0;
            }

            audioObject = GetObject(eventName);
            if (audioObject == null) {
                return 0;
            }

            // Reparenting makes the sound follow parent; the position is snapped to the parent
            // first.
            audioObject.gameObject.layer = _audioLayer;
            audioObject.transform.parent = parent;
            audioObject.transform.position = parent.position;

            // Replaced only when a callback is given; a null onFinish leaves the pooled object's
            // OnFinish as it is.
            if (onFinish != null) {
                audioObject.OnFinish = onFinish;
            }

            audioObject.Initialize();
            pao.TrackPlayfulAudioObject(eventName, audioObject);
            return audioObject.PlayAndDestroy(eventName);
        }

        /// <summary>
        /// Posts with isMusic true, so beat and bar callbacks reach MusicCallback.
        /// </summary>
        public override uint PlayMusicEvent(string eventName, float fadeInDuration)
        {
            if (string.IsNullOrEmpty(eventName) || !IsReady()) {
                return 0;
            }

            uint id = GetIDFromString(eventName);
            if (CheckEvent(id, eventName)) {
                PlayfulAudioObject pao = GetObject(eventName);
                pao.Initialize();
                uint playingId = PostEventCommon(eventName, id, pao.gameObject, pao.OnFinish, true);
                // For a fade, the event is paused at once and then resumed over the fade time with
                // an Exp1 curve, e.g. 1.5 s gives 1500 ms.
                if (fadeInDuration > 0.0f && fadeInDuration > 0.0f && id != 0) {
                    AkSoundEngine.ExecuteActionOnEvent(id, AkActionOnEventType.AkActionOnEventType_Pause, pao.gameObject, 0, AkCurveInterpolation.AkCurveInterpolation_Constant);
                    AkSoundEngine.ExecuteActionOnEvent(id, AkActionOnEventType.AkActionOnEventType_Resume, pao.gameObject, (int)(1000f * fadeInDuration), AkCurveInterpolation.AkCurveInterpolation_Exp1);
                }
                return playingId;
            }
            return 0;
        }

        /// <summary>
        /// Places a pooled object at worldPos, plays it and lets it destroy itself. Returns 0 when
        /// the engine is not ready, the name is empty or the pool yields nothing.
        /// </summary>
        public override uint PlayEventAt(string eventName, Vector3 worldPos, out PlayfulAudioObject audioObject, Action onFinish)
        {
            audioObject = null;
            if (!IsReady()) {
                return 0;
            }

            if (string.IsNullOrEmpty(eventName)) {
                return 0;
            }

            uint id = GetIDFromString(eventName);
            if (CheckEvent(id, eventName)) {
                audioObject = GetObject(eventName);
                if (audioObject == null) {
                    return 0;
                }

                audioObject.transform.position = worldPos;
                if (onFinish != null) {
                    audioObject.OnFinish = () =>
                    {
                        onFinish();
                    };
                }
                audioObject.Initialize();
                return audioObject.PlayAndDestroy(eventName);
            }
            return 0;
        }

        /// <summary>
        /// The listener position is sampled once, so the sound does not follow the listener. With
        /// no listener, the sound plays at the world origin.
        /// </summary>
        public override uint PlayEvent(string eventName, Action onFinish) {
            AkAudioListener listener = GetRegisteredListener();
            PlayfulAudioObject pao = null;
            return PlayEventAt(eventName, listener != null ? listener.transform.position : Vector3.zero, out pao, onFinish);
        }
        #endregion // Event Playing

        #region RTPCs
        public override void SetState(string stateGroup, string stateName) {
            AkSoundEngine.SetState(stateGroup, stateName);
        }
        /// <summary>
        /// Returns the hashed id of the name, not a playing id.
        /// </summary>
        public override uint SetRTPCValue(string valueName, float newValue, GameObject go) {
            uint rtpcId = GetIDFromString(valueName);
            if (CheckEvent(rtpcId, valueName)) {
                AKRESULT result = AkSoundEngine.SetRTPCValue(valueName, newValue, go);
                return rtpcId;
            }
            return 0;
        }

        #endregion // RTPCs
        #region Stopping
        /// <summary>
        /// Seconds become milliseconds, truncated toward zero, e.g. 0.5 gives 500.
        /// </summary>
        public override void StopEvent(uint id, float fadeDuration) {
            AkSoundEngine.StopPlayingID(id, (int)(fadeDuration * 1000f));
        }

        public override void StopAll() {
            AkSoundEngine.StopAll();
        }

        public override void StopAllWithFade(float fadeDuratino) {
            DebugPlayful.LogError("WWise - need a fade all with duration");
            StopAll();
        }

        /// <summary>
        /// A null object is ignored instead of being passed to the engine.
        /// </summary>
        public override void StopAllOn(GameObject go)
        {
            if (go != null) {
                AkSoundEngine.StopAll(go);
            }
        }

        /// <summary>
        /// Music is stopped by posting the StopAllMusic event through PlayEvent. That event
        /// therefore passes the same readiness check and replacement step as any sound.
        /// </summary>
        public override void StopMusicWithFade(float fadeDuration)
        {
            if (fadeDuration > 0.0f) {
                DebugPlayful.LogError("WWise - need fade music with duration.");
            }
            PlayEvent(STOP_MUSIC_EVENT, null);
        }

        /// <summary>
        /// Posts the StopAllSFX event the same way, so music keeps playing.
        /// </summary>
        public override void StopAllButMusic()
        {
            PlayEvent(STOP_SFX_EVENT, null);
        }
        #endregion // Stopping
        #region Listener and Localization

        /// <summary>
        /// listener must not be null. Without an AkAudioListener, _listener becomes null and
        /// GetRegisteredListener later searches the scene.
        /// </summary>
        public override void RegisterListener(GameObject listener)
        {
            _listener = listener.GetComponent<AkAudioListener>();

            if (_listener == null) {
                DebugPlayful.LogError("No AkAudioListener attached to: " + listener.name);
            }
        }

        /// <summary>
        /// Takes the wanted language from the localization term and falls back to
        /// AkSoundEngineController.s_Language. Banks are swapped only when both names are non-empty
        /// and differ ignoring case, e.g. "French" against "french" does not swap.
        /// </summary>
        public override void LocalizeAudio()
        {
            if (GameConfiguration.Instance == null) {
                return;
            }

            var akLanguage = AkInitializer.GetCurrentLanguage();
            I2.Loc.LocalizationManager.TryGetTermTranslation("Sound_Bank_Language", out string newLanguage);
            if (string.IsNullOrEmpty(newLanguage)) {
                newLanguage = AkSoundEngineController.s_Language;
            }

            if (!string.IsNullOrEmpty(newLanguage) &&
                !string.IsNullOrEmpty(akLanguage) &&
                StringComparer.OrdinalIgnoreCase.Compare(newLanguage, akLanguage) != 0) {
                StartCoroutine(SwapLocalizedDialogueSoundBanks(newLanguage));
            }
        }

        /// <summary>
        /// Returns false when the engine rejects the language; the engine's language is then left
        /// as it was.
        /// </summary>
        public static bool SetCurrentLanguage(string language) {
            if (AkSoundEngine.SetCurrentLanguage(language) != AKRESULT.AK_Success) {
                DebugPlayful.LogError("Failed to set SoundEngine Localization Language. Reverting to default language.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The banks are unloaded before the language changes, so the reload picks up the new
        /// language's files. They reload even if setting the language failed.
        /// </summary>
        IEnumerator SwapLocalizedDialogueSoundBanks(string newLanguage) {
            // Unload the banks.
            AkBankManager.UnloadBank(_dialogBank);
            AkBankManager.UnloadBank(_dlc2DialogBank);

            // Change the language.
            SetCurrentLanguage(newLanguage);

            // Real-time wait, so the swap finishes even when timeScale is 0.
            yield return new WaitForSecondsRealtime(0.25f);

            // Load the banks.  The asynchronous parameter is false
            AkBankManager.LoadBank(_dialogBank, false, false);
            AkBankManager.LoadBank(_dlc2DialogBank, false, false);
        }


        #endregion // Listener and Localization

        /// <summary>
        /// Caches the first AkAudioListener found in the scene, or returns null when there is none.
        /// A destroyed listener compares equal to null under Unity's overload, which triggers a
        /// fresh search.
        /// </summary>
        protected AkAudioListener GetRegisteredListener()
        {
            if (_listener == null) {
                AkAudioListener[] foundListeners = FindObjectsOfType(typeof(AkAudioListener)) as AkAudioListener[];
                if (foundListeners != null && foundListeners.Length > 0) {
                    _listener = foundListeners[0];
                }
            }
            return _listener;
        }

        /// <summary>
        /// Builds a new GameObject named after the sound and adds a PlayfulAudioObject and an
        /// AkGameObj to it. Environment-aware objects also get a kinematic, gravity-free rigidbody
        /// and a 0.25-radius trigger sphere, which Unity needs before trigger callbacks fire
        /// against environment volumes.
        /// </summary>
        protected override PlayfulAudioObject CreateAudioObjectInternal(string soundName = "", bool pooled = true, bool envAware = false)
        {
            GameObject go = new GameObject(soundName);
            go.layer = _audioLayer;

			// Add the playful audio object
			PlayfulAudioObject pao = go.AddComponent<PlayfulAudioObject>();

			// Add WWise AkGameObject and set pooled flag
			AkGameObj akGObj = go.AddComponent<AkGameObj>();
            akGObj.Pooled = pooled;

			// Make the object environment aware
			pao.EnvironmentAware = akGObj.isEnvironmentAware = envAware;

			if (akGObj.isEnvironmentAware) {
				// Add a rigidbody to it
				Rigidbody body = go.AddComponent<Rigidbody>();
				body.isKinematic = true;
				body.useGravity = false;

				SphereCollider collider = go.AddComponent<SphereCollider>();
				collider.radius = 0.25f;
				collider.isTrigger = true;
			}

			return pao;
        }

        /// <summary>
        /// A null object is ignored. The AkGameObj is initialized before the object is activated,
        /// so it is set up before anything plays on it.
        /// </summary>
        public override void Initialize(PlayfulAudioObject pao) {
            if (pao == null) {
                return;
            }
            base.Initialize(pao);

            AkGameObj akGObj = pao.gameObject.GetComponent<AkGameObj>();

            if (akGObj != null) {
                akGObj.isEnvironmentAware = _audioDefaultsToEnvironmentAware;
                akGObj.Initialize();
            }
            pao.gameObject.SetActive(true);
        }

        /// <summary>
        /// The Wwise component is reset before the base reset runs.
        /// </summary>
        protected override void ResetAudioObjectInternal(PlayfulAudioObject pao) {
            if (pao == null) {
                return;
            }

            AkGameObj akGObj = pao.GetComponent<AkGameObj>();
            if (akGObj != null) {
                akGObj.Reset(); 
            }
            base.ResetAudioObjectInternal(pao);
        }

        /// <summary>
        /// Maps a null object to ulong.MaxValue; any other object maps to its audio instance id,
        /// widened to ulong.
        /// </summary>
        ulong SoundEngineHash(GameObject go) {
            return go == null ? ulong.MaxValue : (ulong)go.GetAudioInstanceID();
        }

        #region MonoBehaviour Functions

        /// <summary>
        /// The Audio layer is looked up before base.Awake. A duplicate engine destroys itself
        /// before touching the hash or Instance, so the first engine stays in place.
        /// DontDestroyOnLoad is applied only to root objects, because Unity requires a root object.
        /// </summary>
        protected override void Awake() {
            _audioLayer = LayerMask.NameToLayer("Audio");
            gameObject.layer = _audioLayer;

            base.Awake();

            if (PlayfulAudioEngine.Instance != null) {
                DebugPlayful.LogError("Tried to add an additional Playful Audio Engine.");
                Destroy(gameObject);
                return;
            }
            AkSoundEngine.GameObjectHash = new AkSoundEngine.GameObjectHashFunction(SoundEngineHash);
            PlayfulAudioEngine.Instance = this;

            // Don't destroy this guy
            if (transform.parent == null) {
                DontDestroyOnLoad(gameObject);
            }

            SetupExistingEvents();
            _isShuttingDown = false;

			StartCoroutine(SetupListeners());
            StartCoroutine(SetInitialOperationMode());
        }

        void OnDestroy() {
        }

        /// <summary>
        /// Polls once per frame until audio reports ready, then runs OperationModeChanged once.
        /// </summary>
        IEnumerator SetInitialOperationMode()
        {
            while (!PlayfulAudio.IsReady()) {
                yield return null;
            }

            OperationModeChanged();
        }

        private void OperationModeChanged() {
        }

        /// <summary>
        /// Runs only after audio reports ready. It plays the startup event, raises OnAudioInit and
        /// then applies saved audio settings, so settings come after the init listeners run.
        /// PersistentSettings.Instance must exist by then.
        /// </summary>
        IEnumerator SetupListeners()
        {
            while (!PlayfulAudio.IsReady()) {
                yield return null;
            }
            PlayfulAudioObject dummy;
            PlayEventOn(_initializationEvent, transform, out dummy, null);

            if (PlayfulAudio.OnAudioInit != null) {
                PlayfulAudio.OnAudioInit();
            }

            PersistentSettings.Instance.ApplyAudioSettings();
        }

        /// <summary>
        /// Starts both id sets empty.
        /// </summary>
        void SetupExistingEvents()
        {
            _checkedEvents = new HashSet<uint>();
            _existingEvents = new HashSet<uint>();
        }

        /// <summary>
        /// Marks the engine ready every frame. The scale is chosen in this order: the active VR
        /// camera, the level's default VR camera settings, the camera manager's default screen
        /// settings, then AudioScaleAtOne.
        /// </summary>
        void Update() {
            _ready = true;

            //Apply camera audio scale
            if (CameraMotor.Instance != null && CameraMotor.Instance.ReadyToGo) {
                float scale = AudioScaleAtOne;

                if (GameConfiguration.InVrCameraMode()) {
                    scale = CameraManager.Instance.GetVrCameraActiveSettings().IPDScale;
                }
                else if (GameConfiguration.Instance.ActiveLevelSettings != null &&
                         GameConfiguration.Instance.ActiveLevelSettings.DefaultVrCameraSettings != null) {
                    scale = GameConfiguration.Instance.ActiveLevelSettings.DefaultVrCameraSettings.IPDScale;
                }
                else if (CameraManager.Instance.DefaultVrScreenCameraSettings != null) {
                    scale = CameraManager.Instance.DefaultVrScreenCameraSettings.IPDScale;
                }

                // Recomputes only when the scale changed since the last frame.
                if (scale != _lastScale) {
                    _lastScale = scale;
                    float balance = scale > AudioScaleThreshold ? scale / AudioScaleAtOne : 1.0f;
                }
            }
        }

        uint PostEventCommon(string eventName, uint id, GameObject target, Action onFinish, bool isMusic)
        {
            // Returns 0 while shutting down or when TryPlayOverride has already handled the name.
            if (_isShuttingDown || TryPlayOverride(eventName)) {
                return 0;
            }
            // Listeners may name a sound to play in its place. A sound posted while they run is
            // not replaced, so the shared event is not reused mid-send.
            if (!_blockRecursiveReplacement) {
                _blockRecursiveReplacement = true;
                if (_audioReplacementEvent == null) {
                    _audioReplacementEvent = new AudioReplacementEvent(eventName);
                } else {
                    _audioReplacementEvent.Initialize(eventName);
                }
                GlobalEvents.Node.SendEvent(_audioReplacementEvent);
                _blockRecursiveReplacement = false;
                // The id is re-hashed from Replacement, so the id passed in is discarded. A nested
                // post made during the send skips this step and keeps its own id.
                id = GetIDFromString(_audioReplacementEvent.Replacement);
            }
            // A callback is registered only when needed. EndOfEvent is requested for onFinish and
            // MusicSyncAll for music; e.g. music without onFinish asks only for MusicSyncAll.
            AkCallbackManager.EventCallback callback = null;
            uint flags = 0;
             if (onFinish != null || isMusic) {
                callback = (object inCookie, AkCallbackType inType, AkCallbackInfo inInfo) =>
                {
                    if (inType == AkCallbackType.AK_EndOfEvent && onFinish != null) {
                        onFinish();
                    }

                    if (isMusic) {
                        MusicCallback(inCookie, inType, inInfo);
                    }
                };

                if (onFinish != null) {
                    flags |= (uint)AkCallbackType.AK_EndOfEvent;
                }

                if (isMusic) {
                    flags |= (uint)AkCallbackType.AK_MusicSyncAll;
                }
            }

            // Returns the engine's playing id for the post.
            return AkSoundEngine.PostEvent(id, target, flags, callback, null);
        }

        /// <summary>
        /// The tempo is 60 divided by the beat duration, e.g. 0.5 s gives 120 BPM. Beats per bar is
        /// the bar duration over the beat duration, truncated, e.g. 2.0 / 0.5 gives 4. Each listed
        /// callback type becomes a global string event; user cues append the cue name, and other
        /// types send nothing.
        /// </summary>
        void MusicCallback(object in_cookie, AkCallbackType in_type, object in_info)
        {
            AkMusicSyncCallbackInfo infoCast = in_info as AkMusicSyncCallbackInfo;
            if (infoCast != null) {

                _currentTempoBPM = 1.0f / infoCast.segmentInfo_fBeatDuration * 60.0f;
                if (infoCast.segmentInfo_fBeatDuration > 0.0f) {
                    _currentBeatsPerBar = (int)(infoCast.segmentInfo_fBarDuration / infoCast.segmentInfo_fBeatDuration);
                }

                if (in_type == AkCallbackType.AK_MusicSyncBeat) {
                    SendMusicEvent("ON_MUSIC_BEAT");
                }
                else if (in_type == AkCallbackType.AK_MusicSyncBar) {
                    SendMusicEvent("ON_MUSIC_BAR");
                }
                else if (in_type == AkCallbackType.AK_MusicSyncEntry) {
                    SendMusicEvent("ON_MUSIC_ENTRY");
                }
                else if (in_type == AkCallbackType.AK_MusicSyncExit) {
                    SendMusicEvent("ON_MUSIC_EXIT");
                }
                else if (in_type == AkCallbackType.AK_MusicSyncGrid) {
                    SendMusicEvent("ON_MUSIC_GRID");
                }
                else if (in_type == AkCallbackType.AK_MusicSyncUserCue) {
                    SendMusicEvent("ON_MUSIC_USER_CUE:" + infoCast.userCueName);
                }
                else if (in_type == AkCallbackType.AK_MusicSyncPoint) {
                    SendMusicEvent("ON_MUSIC_POINT");
                }
            }
        }

        void SendMusicEvent(string eventName)
        {
            GlobalEvents.Node.SendStringEvent(eventName);
        }

        /// <summary>
        /// The same name always yields the same id, so ids can be compared with those hashed
        /// elsewhere.
        /// </summary>
        uint GetIDFromString(string in_pszString)
        {
            return AkSoundEngine.GetIDFromString(in_pszString);
        }
        #endregion // MonoBehaviour Functions
    }
}
