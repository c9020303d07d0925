/*
 * Keeps one persistent GameConfiguration component alive across scenes and uses it as the game's
 * central point for start-up, scene transitions and per-level bookkeeping. Awake registers the
 * platform services in TypeRegistry, reads flags from game.cfg.json and hooks Unity scene,
 * lifecycle and localization events. Start then signs the user in and, outside asset bundle
 * builds, loads assets and audio banks. Each scene activation registers particle systems and
 * starts TriggerScenesLoadedAfterFade, which waits for audio, the loading screen and
 * initialization before firing the static OnAllScenesLoaded callbacks and hiding the loading
 * screen. Update then sends level-start telemetry once, samples frame rate and memory, and fires
 * heartbeats plus the resize and pause callbacks, while signal states, level settings and particle
 * registrations live on the single instance and are cleared or replaced when scenes unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Profiling;
using I2.Loc;
using InControl;
using Steamworks;
using Playful.SuperLucky.Telemetry;
using Playful.SuperLucky.Storage;
using Playful.SuperLucky.Storage.FileSystem;
using Playful.Unity.Events;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.Unity.Storage;
using Playful.Unity.Audio;
using Playful.Unity.Utility;
using Playful.SuperLucky.Ui;
using Playful.Unity.Entities;
using Playful.Unity.Bink;
using Playful.SuperLucky.Utilities;
using Playful.PlatformLifecycle;
using Playful.SuperLucky.UserManagement;
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Audio;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.WorldMap;
using Playful.SuperLucky.Patches.NSP3;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Effects;
using Cinemachine;
namespace Playful.SuperLucky.Global
{
    /// <summary>
    /// Acts as a singleton: Awake keeps the first instance alive with DontDestroyOnLoad and
    /// immediately destroys any later copy, so static members that read Instance only ever see the
    /// first one.
    /// </summary>
    public class GameConfiguration : MonoBehaviour, ISignalListener
    {
        /// <summary>
        /// Appended to a sound event name in OnAudioReplacementEvent; for example a sound "Jump" is
        /// replaced by "Jump_flatscreen" when an event of that name exists.
        /// </summary>
        public const string FlatscreenAudioEventSuffix = "_flatscreen";
        /// <summary>
        /// Compared in IsHubScene along with the other chapter hub names.
        /// </summary>
        public const string DefaultHubScene = "Chapter01_Hub_Skyworld";
        public const string StartingLevelScene = "SC_GatheringGolems_01";
        /// <summary>
        /// Compared against the active scene name after ToLowerInvariant in
        /// TriggerScenesLoadedAfterFade, so the scene matches whatever its capitalization.
        /// </summary>
        public const string NSP3HACK_VVFoggyBottomTrioScene = "vv_foggybottomtrio";
        public const uint STEAM_APP_ID = 0u;
        public delegate void OnBeforeSceneLoadDelegate();
        /// <summary>
        /// Invoked from BeforeLoadLevel. Like the other static callbacks here, each subscriber is
        /// called separately through the invocation list, so an exception in one is logged and the
        /// rest still run.
        /// </summary>
        public static OnBeforeSceneLoadDelegate OnBeforeSceneLoad;
        public delegate void OnAllScenesLoadedDelegate();
        /// <summary>
        /// Fired near the end of TriggerScenesLoadedAfterFade, after fresh-start detection and a
        /// new level session id, and before the loading screen is hidden.
        /// </summary>
        public static OnAllScenesLoadedDelegate OnAllScenesLoaded;
        public delegate void OnAllScenesLoadedFreshStartDelegate();
        /// <summary>
        /// Fired right after OnAllScenesLoaded, but only when CheckIsFreshStart returned true for
        /// this load.
        /// </summary>
        public static OnAllScenesLoadedFreshStartDelegate OnAllScenesLoadedFreshStart;
        public delegate void OnWindowResizedDelegate();
        /// <summary>
        /// Fired from Update on any frame where the screen size differs from the last recorded
        /// size.
        /// </summary>
        public static OnWindowResizedDelegate OnWindowResized;
        public delegate void OnPauseStateChangedDelegate(bool isPaused);
        /// <summary>
        /// Fired from Update with the new value whenever TimeController's paused state flips, so it
        /// runs once per change rather than every frame.
        /// </summary>
        public static OnPauseStateChangedDelegate OnPauseStateChanged;
        /// <summary>
        /// Progress of LoadAssetsAsyncRoutine: Invalid until the first call, Initializing while it
        /// runs and Initialized afterwards; nothing in this class moves it back.
        /// </summary>
        public enum GameConfigurationState
        {
            Invalid,
            Initializing,
            Initialized
        }
        public static GameConfiguration Instance;
        public static bool CameraIsMidSceneTransition = false;
        /// <summary>
        /// Static, so the config is shared by every instance. Awake calls Init on it, and the
        /// property getters below read keys from it, falling back to a default when a key is
        /// absent.
        /// </summary>
        public static BasicConfigData GameConfigData = new BasicConfigData("game.cfg.json");
        public float TargetFps = 60f;
        /// <summary>
        /// Kept equal to 1000 / TargetFps by OnGraphicsSettingsApplied, e.g. 30 fps gives 33.33 ms.
        /// </summary>
        public float TargetFrameMs = 16.666666f;
        /// <summary>
        /// Stack of LevelSettings registered by scene objects; ActiveLevelSettings returns the most
        /// recently registered one still in the list.
        /// </summary>
        List<LevelSettings> _activeLevelSettingsList = new List<LevelSettings>(2);
        const string BlackboardPrefKey = "_BLACKBOARD_INTERNAL_DATA";
        const float FpsSampleTime = 1f;
        public TransparentToOpaqueMaterialMap TransparentToOpaqueMatData;
        public bool UseDynamicVsync;
        public bool DisableProjectileSpawners;
        /// <summary>
        /// Frame-rate sampling state used by Update: frames and unscaled time are accumulated over
        /// windows of FpsSampleTime seconds, then turned into _currentFps and _currentMaxFrame.
        /// </summary>
        float _sampleTimeAccumulator;
        int _frameCounter;
        float _currentFps;
        float _currentMaxFrame;
        float _minFps = float.MaxValue;
        int _memoryCounter;
        long _avgMemoryUsage;
        long _maxMemoryUsage;
        long _reservedMemory;
        /// <summary>
        /// Frame countdown set to 60 after each load; while it is non-negative Update skips
        /// sampling, so the first frames after a load are not counted in the frame-rate and memory
        /// figures.
        /// </summary>
        long _waitFramesAfterLoading;
        /// <summary>
        /// A negative value marks a sample window in which no frame has been measured yet.
        /// </summary>
        float _maxFrameTime = -1;
        int _desiredVsync;
        /// <summary>
        /// Particle systems whose particle limits follow the graphics quality; filled by
        /// RegisterParticle and replaced by a new empty set on every scene unload.
        /// </summary>
        HashSet<ParticleSystem> _sceneParticleSystems = new HashSet<ParticleSystem>();
        /// <summary>
        /// Returns the last entry, so a later-registered LevelSettings takes over from an earlier
        /// one until it unregisters; null when none are registered.
        /// </summary>
        public Playful.SuperLucky.Config.LevelSettings ActiveLevelSettings { get { return _activeLevelSettingsList != null && _activeLevelSettingsList.Count > 0 ? _activeLevelSettingsList[_activeLevelSettingsList.Count - 1] : null; } }
        public float CurrentGpuAvgMs = -1f;
        /// <summary>
        /// Telemetry events are created once on first use and kept in static fields; each send
        /// refills the same object with SetValues before firing it.
        /// </summary>
        static Playful.SuperLucky.Telemetry.TelemetryClientWrapper.HeartbeatEvent _heartbeatEvent;
        static Playful.SuperLucky.Telemetry.TelemetryClientWrapper.LevelStartEvent _levelStartEvent;
        static Playful.SuperLucky.Telemetry.TelemetryClientWrapper.LevelEndEvent _levelEndEvent;
        static Playful.SuperLucky.Telemetry.TelemetryClientWrapper.PlayerDeathEvent _deathEvent;
        bool _isXboxOneXHardware = false;
        LevelSettings _defaultLevelSettings;
        bool _loadingLevel = false;
        bool _inVrCameraMode = false;
        bool _allowScreenshots = false;
        bool _isFreshStart = false;
        /// <summary>
        /// New GUID per completed scene load, cleared on unload; LevelSessionId reports "undefined"
        /// while it is empty.
        /// </summary>
        string _levelSessionGuid = String.Empty;
        /// <summary>
        /// When true, Update re-sends every stored global signal and a game progress event on each
        /// frame.
        /// </summary>
        bool _globalSignalDebuggerDirty = false;
        /// <summary>
        /// Serialized so the list shows in the inspector. SendSignal keeps one entry per signal
        /// name, and the list is cleared whenever a scene unloads.
        /// </summary>
        [SerializeField, Tooltip("Signal debugger helper to viewing status of global signals and toggling them for testing purposes")]
        List<SharedTriggerable.SignalState> _globalSignalStates = new List<SharedTriggerable.SignalState>();
        /// <summary>
        /// Handle of the running TriggerScenesLoadedAfterFade; it is stopped on scene unload or on
        /// a new activation, and the coroutine clears it itself when it finishes.
        /// </summary>
        Coroutine _triggerAllScenesLoadedCoroutine;
        /// <summary>
        /// Seconds of unscaled time since Update handled the first frame after a load.
        /// </summary>
        public float TimeSinceLastLevelLoad { get { return Time.unscaledTime - _timeLastLevelLoadComplete; } }
        public string LevelSessionId { get { return string.IsNullOrEmpty(_levelSessionGuid) ? "undefined" : _levelSessionGuid; } }
        public float CurrentFps { get { return _currentFps; } }
        public float CurrentMaxFrame { get { return _currentMaxFrame; } }
        public float MinFps { get { return _minFps; } }
        public long AvgMemoryUsage { get { return _avgMemoryUsage; } }
        public long MaxMemoryUsage { get { return _maxMemoryUsage; } }
        public long TotalMemoryReserved { get { return _reservedMemory; } }
        float _timeLastLevelLoadComplete = 0;
        /// <summary>
        /// Accumulates scaled time in Update; a heartbeat is sent once it reaches 3 seconds.
        /// </summary>
        float _timeSinceLastHeartbeat = 0f;
        /// <summary>
        /// Holds the unscaled time of BeforeLoadLevel until the first frame after the load, when
        /// Update overwrites it with the elapsed load duration.
        /// </summary>
        float _lastBeforeLoadLevelTime = 0f;
        /// <summary>
        /// Unscaled time of the last non-internal scene activation; HasJustLoadedScene reports true
        /// for one second after it.
        /// </summary>
        float _lastSceneWasLoaded = 0f;
        /// <summary>
        /// Seconds during which the current input device reported no change since its last change
        /// tick; past AudioResetCounterThreshold (300 s) Update starts an audio suspend and resume.
        /// </summary>
        float _audioResetCounterFailSafe = 0;
        const float AudioResetCounterThreshold = 300f;
        /// <summary>
        /// Set at the end of TriggerScenesLoadedAfterFade so that Update sends level-start
        /// telemetry and restarts frame statistics on its next run.
        /// </summary>
        bool _sendSceneLoadedNextFrame = false;
        int _deathsDuringLevelSession = 0;
        public string BuildId { get { return Application.version; } }
        public bool IsXboxOneXHardware { get { return _isXboxOneXHardware; } }
        /// <summary>
        /// Reads the "rsku" flag and gives false when the key is missing. The getters below follow
        /// the same pattern: GetValue fills the local only when the key exists, otherwise the
        /// stated default is returned.
        /// </summary>
        public bool IsRestrictedSKU
        {
            get
            {
                bool restrictedSku = false;

                if (!GameConfigData.GetValue("rsku", ref restrictedSku))
                {
                    return false;
                }
                return restrictedSku;
            }
        }
        public bool IsDemo
        {
            get
            {
                bool isDemo = false;
                if (!GameConfigData.GetValue("is_demo", ref isDemo))
                {
                    return false;
                }
                return isDemo;
            }
        }
        /// <summary>
        /// Unlike most flags here, defaults to true when the key is absent.
        /// </summary>
        public bool DemoShowThanksForPlaying
        {
            get
            {
                bool showThanks = true;
                if (!GameConfigData.GetValue("demo_show_thanks_for_playing", ref showThanks))
                {
                    return true;
                }
                return showThanks;
            }
        }
        public string DemoSceneName
        {
            get
            {
                string result = String.Empty;
                if (!GameConfigData.GetValue("demo_scene_name", ref result))
                {
                    return String.Empty;
                }
                return result;
            }
        }
        public bool DemoUseAutomaticPosition
        {
            get
            {
                bool result = true;
                if (!GameConfigData.GetValue("demo_use_automatic_position", ref result))
                {
                    return true;
                }
                return result;
            }
        }
        /// <summary>
        /// -1 when the key is absent; IdleTimeLimit and DemoBossCloverOverride use the same -1
        /// default.
        /// </summary>
        public int DemoTimeLimit
        {
            get
            {
                int result = -1;
                if (!GameConfigData.GetValue("demo_time_limit", ref result))
                {
                    return -1;
                }
                return result;
            }
        }
        public int IdleTimeLimit
        { 
            get
            {
                int result = -1;
                if (!GameConfigData.GetValue("idle_time_limit", ref result))
                {
                    return -1;
                }
                return result;
            }
        }
        public int DemoBossCloverOverride
        {
            get
            {
                int result = -1;
                if (GameConfigData.GetValue("demo_boss_clover_override", ref result))
                {
                    return result;
                }
                return -1;
            }
        }

        /// <summary>
        /// Set in Awake when BuildInfo.BuildBranch contains "master", ignoring case.
        /// </summary>
        bool _isMasterCandidateBuild;
        public bool IsMasterCandidateBuild { get { return _isMasterCandidateBuild; } }

        /// <summary>
        /// Defaults to true; Awake overrides it from the "send_telemetry" key when present, and
        /// AllowTelemetry can change it later.
        /// </summary>
        bool _canSendTelemetry = true;
        public bool CanSendTelemetry { get { return _canSendTelemetry; } }

        public void AllowTelemetry(bool allow)
        {
            _canSendTelemetry = allow;
        }

        /// <summary>
        /// Based on whether the hub doors manager singleton exists, not on the scene name;
        /// IsHubScene checks names instead.
        /// </summary>
        public static bool IsInHub { get { return HubDoorsManager.Instance != null; } }

        public static bool IsInTable { get { return UiHubTable.Instance != null; } }

        /// <summary>
        /// False during a level load, which OnLevelLoadStarted begins and OnSceneActivated ends,
        /// and also when there is no enabled, active instance. The IgnoreLoading variant below
        /// drops only the loading check.
        /// </summary>
        public static bool IsGameReallyRunning
        {
            get
            {
                return Application.isPlaying && Instance != null && !Instance._loadingLevel && Instance.enabled && Instance.gameObject.activeSelf;
            }
        }

        public static bool IsGameReallyRunningIgnoreLoading
        {
            get
            {
                return Application.isPlaying && Instance != null && Instance.enabled && Instance.gameObject.activeSelf;
            }
        }

        /// <summary>
        /// Cleared in OnSceneActivated and set near the end of TriggerScenesLoadedAfterFade; Update
        /// only sends heartbeats and runs the audio fail-safe while it is true.
        /// </summary>
        public bool IsSceneActiveAndReady
        {
            get;
            private set;
        }

        /// <summary>
        /// True within one second of unscaled time after the last non-internal scene activation,
        /// e.g. an activation at 50.0 s gives true until 51.0 s, and also true while Game reports a
        /// level load.
        /// </summary>
        public static bool HasJustLoadedScene
        {
            get
            {
                bool willJustHaveLoadedScene = false;
                if (Instance != null)
                {
                    float currentTime = Time.unscaledTime;
                    willJustHaveLoadedScene = currentTime < (Instance._lastSceneWasLoaded + 1f);
                }

                return willJustHaveLoadedScene || Game.IsLoadingLevel;
            }
        }

        /// <summary>
        /// Reports false while assets are still initializing even if the last load was a fresh
        /// start.
        /// </summary>
        public bool IsFreshStart
        {
            get
            {
                return _isFreshStart && CurrentState != GameConfigurationState.Initializing;
            }
        }

        /// <summary>
        /// True when the active level settings ask for no-input Cinemachine or the level is
        /// side-scrolling; false when there is no instance or no active settings.
        /// </summary>
        public static bool ShouldLeadCinemachineCamera
        {
            get
            {
                return Instance != null &&
                    Instance.ActiveLevelSettings != null && (
                    Instance.ActiveLevelSettings.NoInputCinemachine ||
                    Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.SideScrolling);
            }
        }

        public static bool DisableBackgroundLoadingThreadPriorityTweaks
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Candidate aspect ratios that UpdateCameraRect snaps the screen to; the nearest one wins.
        /// </summary>
        static readonly float[] DesiredAspectRatios = new float[] { 2.3888888f, 1.6f, 1.3333334f, 1.25f };
        /// <summary>
        /// -1 marks the mask as not computed yet; the getter builds it on first use and caches it
        /// for later calls.
        /// </summary>
        static int _layerMaskForDefaultSurfaces = -1;

        public static int LayerMaskForDefaultSurfaces
        {
            get
            {
                if (_layerMaskForDefaultSurfaces == -1)
                {
                    // One bit for each of the three named layers, combined with OR.
                    _layerMaskForDefaultSurfaces = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("DefaultAndCamera") | 1 << LayerMask.NameToLayer("DoesNotCollideWithBurrow");
                }
                return _layerMaskForDefaultSurfaces;
            }
        }

        static bool _isAssetBundleBuild = false;

        /// <summary>
        /// Compares sceneName with each entry of the comma-separated "blacklisted_scene_names"
        /// value exactly as written: case matters and spaces around commas are kept, so "a, b"
        /// matches "a" and " b" but not "b". Returns false when the key is missing.
        /// </summary>
        public bool IsBlacklistedSceneName(string sceneName)
        {
            string blacklistedScenes = String.Empty;
            if (GameConfigData.GetValue("blacklisted_scene_names", ref blacklistedScenes))
            {
                string[] blackListArr = blacklistedScenes.Split(',');
                for (int i = 0; i < blackListArr.Length; i++)
                {
                    if (String.Compare(blackListArr[i], sceneName) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public GameObject BlacklistedScenePopup;

        /// <summary>
        /// Does nothing when the popup reference is null, as it is once Awake has destroyed it in a
        /// non-demo build.
        /// </summary>
        public void ShowBlacklistedScenePopup(bool show)
        {
            if (BlacklistedScenePopup != null)
            {
                BlacklistedScenePopup.SetActive(show);
            }
        }

        /// <summary>
        /// Runs once per scene activation, started by OnSceneActivated. It finishes the load in a
        /// fixed order: wait for audio, the loading screen and asset initialization, fade out,
        /// refresh LOD and effect pools, apply checkpoint and scene-specific setup, pick the
        /// fresh-start flag and session id, fire the loaded callbacks, then fade back in and hide
        /// the loading screen.
        /// </summary>
        public IEnumerator TriggerScenesLoadedAfterFade()
        {
            // Audio load and Localization
            while (PlayfulAudioEngine.Instance == null || !PlayfulAudioEngine.Instance.IsReady())
            {
                yield return null;
            }

            Scene activeScene = SceneManager.GetActiveScene();
            // On the title screen the bank load is only started; every other scene also waits
            // until all managed banks have loaded.
            if (activeScene.name == "TitleScreen")
            {
                if (!PlayfulAudioEngine.Instance.AllManagedAsyncBanksAreLoaded && !PlayfulAudioEngine.Instance.HasStartedAsyncBankLoad())
                {
                    PlayfulAudioEngine.Instance.LoadAllManagedAsyncBanksFireAndForget();
                }
            }
            else
            {
                if (!PlayfulAudioEngine.Instance.AllManagedAsyncBanksAreLoaded && !PlayfulAudioEngine.Instance.HasStartedAsyncBankLoad())
                {
                    PlayfulAudioEngine.Instance.LoadAllManagedAsyncBanksFireAndForget();
                }
                // Wait for banks to load.
                while (!PlayfulAudioEngine.Instance.AreAllManagedAsyncBanksLoaded())
                {
                    yield return null;
                }
            }

            int framesToWaitAfterActivation = 10;    // The safe number of frames to wait.
            while (framesToWaitAfterActivation > 0)
            {
                framesToWaitAfterActivation--;
                yield return null;
            }

            // Logs on every frame it waits, so a missing loading screen shows up as repeated
            // errors rather than a silent stall.
            while (UiLoadingScreen.Instance == null)
            {
                DebugPlayful.LogError("TriggerScenesLoadedAfterFade() - UILoadingScreen is null which should never happen at this point. May be stuck in coroutine indefinitely.");
                yield return null;
            }

            // Waits for LoadAssetsAsyncRoutine to finish if it is still running.
            while (CurrentState == GameConfigurationState.Initializing)
            {
                yield return null;
            }

            // When the heavy-lifting bootstrapper scene is loaded no fade-out is requested here;
            // OnSceneActivated skips its fade request for the same case.
            bool isBootstrapperLoad = SceneManager.GetSceneByName("BootstrapperHeavyLifting").IsValid();

            if (!isBootstrapperLoad)
            {
                yield return GlobalFadeController.RequestFadeOut(this, GlobalFadeController.DesiredFadeType.Normal);
            }

            if (GlobalLod.Instance != null)
            {
                GlobalLod.Instance.InitializeNewScene();
                GlobalLod.Instance.ForceProcessAllWork();
            }

            ResourceLoader.ResetEffectPooling();

            // Doing this before we call "OnAllScenesLoaded()" because "Autoload level checkpoint" is a game mechanic
            //  and we need to know about it before we fire "active level initialization" logic like ProcessNewLevelMarker().
            if (GameHook.Instance.NeedsCheckpointHack)
            {
                // A few scenes need to be patched up, because they don't have a start checkpoint.
                if (Gameplay.Player.PlayerController.Instance == null)
                {
                    DebugPlayful.LogError("New  Level [" + SceneManager.GetActiveScene().name + "] does not have a Start Position.");
                }
                else if (!(Game.ActiveMode is RedCoinModeController))
                {
                    // Red coin mode is left out of the start checkpoint marking.
                    CheckpointManager.MarkCheckpoint(Gameplay.Player.PlayerController.Instance.transform.position, false, true, false);
                }
            }

            if (SceneManager.GetActiveScene().name.ToLowerInvariant() == NSP3HACK_VVFoggyBottomTrioScene)
            {
                NSP3_VVFoggyBottomTrioFixupHack.Initialize();
            }

            // Computed before the callbacks fire, so OnAllScenesLoadedFreshStart and IsFreshStart
            // see this load's value.
            _isFreshStart = CheckIsFreshStart();
            _levelSessionGuid = GenerateGUID();

            _sendSceneLoadedNextFrame = true;
            _timeSinceLastHeartbeat = 0;
            // Forces Update to recompute the camera rects and fire OnWindowResized on the next
            // frame.
            _lastScreenWidth = _lastScreenHeight = -1;
            IsSceneActiveAndReady = true;

            // Each subscriber is invoked on its own inside try/catch, so one failing handler is
            // logged and the rest still run.
            if (OnAllScenesLoaded != null)
            {
                foreach (Delegate d in OnAllScenesLoaded.GetInvocationList())
                {
                    try
                    {
                        d.DynamicInvoke();
                    }

                    catch (Exception e)
                    {
                        DebugPlayful.LogException(e);
                    }
                }
            }

            if (_isFreshStart && OnAllScenesLoadedFreshStart != null)
            {
                foreach (var d in OnAllScenesLoadedFreshStart.GetInvocationList())
                {
                    try
                    {
                        d.DynamicInvoke();
                    }

                    catch (Exception e)
                    {
                        DebugPlayful.LogException(e);
                    }
                }
            }

            // Releases the fade taken above only after all callbacks have run, then waits for the
            // loading screen to hide before posting the fade-in sound.
            GlobalFadeController.ReleaseFadeOutFireAndForget(this);
            yield return UiLoadingScreen.Instance.Hide();
            PlayfulAudio.PostEvent("Level_Transition_Fade_In");

            // If the app was suspended or sent to the background during the load, the game is
            // paused again now that the scene is up.
            ILifecycleManager lifeCycleManager = TypeRegistry.Resolve<ILifecycleManager>();
            if (lifeCycleManager != null)
            {
                if (lifeCycleManager.IsSuspended() || lifeCycleManager.InBackground())
                {
                    PauseGameForSuspendResumeEvents(true);
                }
            }

            if (GameHook.Instance != null)
            {
                GameHook.Instance.CheckForControllerDisconnectAfterLoad();
            }
            // Cleared last, so OnSceneActivated can tell a finished load from one that never
            // completed.
            _triggerAllScenesLoadedCoroutine = null;
        }

        /// <summary>
        /// In a hub scene a fresh start means the hub doors manager reports a last opened door.
        /// Elsewhere it requires the checkpoint hack and either an active level name that differs
        /// from the persistent level name, ignoring case, or no previous level.
        /// </summary>
        static bool CheckIsFreshStart()
        {
            bool freshStart = false;
            if (IsHubScene(CheckpointManager.ActiveLevelName))
            {
                GameObject openedDoor = null;
                freshStart = HubDoorsManager.Instance.TryGetLastDoor(out openedDoor) && openedDoor != null;
            }
            else
            {
                freshStart = GameHook.Instance.NeedsCheckpointHack && ((!GameScenesInterface.PersistentLevelName.Equals(CheckpointManager.ActiveLevelName, StringComparison.OrdinalIgnoreCase)) || CheckpointManager.PreviousLevel == null);
            }
            return freshStart;
        }

        /// <summary>
        /// Set once in Awake from CheckIfGameUsesAssetBundles.
        /// </summary>
        public static bool IsAssetBundleBuild
        {
            get
            {
                return _isAssetBundleBuild;
            }

            set
            {
                _isAssetBundleBuild = value;
            }
        }

        /// <summary>
        /// Active scene name captured in BeforeLoadLevel; sent as the previous scene in level-start
        /// telemetry.
        /// </summary>
        string _previousSceneName = string.Empty;
        public string PreviousSceneName
        {
            get
            {
                return _previousSceneName;
            }
        }

        public GameConfigurationState CurrentState
        {
            get;
            private set;
        }

        /// <summary>
        /// Receives global signals once Awake registers this object with SharedTrigger. Any value
        /// above 0 counts as on, so 0.5 is on while 0 or -1 is off; an entry with the same name is
        /// replaced, otherwise one is appended, keeping names unique.
        /// </summary>
        public void SendSignal(string triggerName, float signal)
        {
            SharedTriggerable.SignalState signalState = new SharedTriggerable.SignalState();
            signalState.Name = triggerName;
            signalState.State = signal > 0f;
            for (int i = 0; i < _globalSignalStates.Count; i++)
            {
                if (_globalSignalStates[i].Name == signalState.Name)
                {
                    _globalSignalStates[i] = signalState;
                    return;
                }
            }
            _globalSignalStates.Add(signalState);
        }

        /// <summary>
        /// Exact, case-sensitive match against the six chapter hub scene names.
        /// </summary>
        public static bool IsHubScene(string sceneName)
        {
            switch (sceneName)
            {
                case DefaultHubScene:
                case "Chapter02_Hub_VeggieVillage":
                case "Chapter03_Hub_HolidayCanyon":
                case "Chapter04_Hub_MostlyGhostly":
                case "Chapter05_Hub_GillyIsland":
                case "Chapter06_Hub_Foxington":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Non-language columns of the localization data that GetSupportedLanguages removes.
        /// </summary>
        static readonly string[] IgnoredLanguages = new string[] { "Description", "Emotion", "LOC" };
        /// <summary>
        /// Keeps the names from LocalizationManager that contain no underscore and are not in
        /// IgnoredLanguages, in their original order.
        /// </summary>
        public static List<string> GetSupportedLanguages()
        {
            List<string> allLanguages = LocalizationManager.GetAllLanguages();
            List<string> supportedLanguages = new List<string>();
            for (int i = 0; i < allLanguages.Count; ++i)
            {
                if (!allLanguages[i].Contains("_") && !IgnoredLanguages.Contains(allLanguages[i]))
                {
                    supportedLanguages.Add(allLanguages[i]);
                }
            }
            return supportedLanguages;
        }

        /// <summary>
        /// Strips each build-settings path to its file name without extension, e.g.
        /// "Assets/Scenes/Level1.unity" gives "Level1", and counts those Game does not treat as
        /// internal. Outside the editor the build counts as using asset bundles only when that
        /// count is zero.
        /// </summary>
        static bool CheckIfGameUsesAssetBundles()
        {
            if (Application.isEditor)    // In editor.
            {
                return false;
            }

            int sceneCount = SceneManager.sceneCountInBuildSettings;
            int scenesInBuildSettings = 0;

            for (int i = 0; i < sceneCount; i++)
            {
                string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
                int endpos = Mathf.Max(scenePath.LastIndexOf("/"), scenePath.LastIndexOf("\\"));
                scenePath = scenePath.Substring(endpos + 1, scenePath.LastIndexOf(".") - endpos - 1);

                if (!Game.IsInternalScene(scenePath))
                {
                    scenesInBuildSettings++;
                }
            }

            if (scenesInBuildSettings > 0)  // If we have a single scene in builds settings, then it can't be an assetbundle game build.
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves go under the data path in "SavesDir", with a subfolder named by the Steam ID when
        /// Steam is initialized, so each Steam user gets separate files. The result is logged
        /// through the error channel.
        /// </summary>
        public static string CalculateStandaloneBaseFilePath()
        {
            string basePath = Path.Combine(Application.dataPath, "SavesDir");
            if (SteamManager.Initialized)
            {
                basePath = Path.Combine(basePath, SteamUser.GetSteamID().ToString());    // Isolate user file through their Steam ID
            }

            DebugPlayful.LogErrorFormat("GameConfiguration::CalculateStandaloneBaseFilePath - {0}", basePath);

            return basePath;
        }

        /// <summary>
        /// Sent once from Start, together with SendBuildInfo below.
        /// </summary>
        private static void SendTechSpecification()
        {
            var techSpecEvent = new Playful.SuperLucky.Telemetry.TelemetryClientWrapper.TechSpecificationEvent();
            techSpecEvent.SetValues();
            TelemetryClientWrapper.FireEvent(techSpecEvent);
        }

        private static void SendBuildInfo()
        {
            var buildInfoEvent = new Playful.SuperLucky.Telemetry.TelemetryClientWrapper.BuildInfoEvent();
            buildInfoEvent.SetValues();
            TelemetryClientWrapper.FireEvent(buildInfoEvent);
        }

        /// <summary>
        /// Called from Update about every 3 seconds of scaled time; while the screen is faded out
        /// it resets the timer and sends nothing, and it also sends nothing when no player
        /// controller exists.
        /// </summary>
        void SendHeartbeat()
        {
            if (_heartbeatEvent == null)
            {
                _heartbeatEvent = new Playful.SuperLucky.Telemetry.TelemetryClientWrapper.HeartbeatEvent();
            }

            if (GlobalFadeController.IsFadedOut)
            {
                _timeSinceLastHeartbeat = 0;
                return;
            }

            Gameplay.Player.PlayerController pc = Gameplay.Player.PlayerController.Instance;
            if (pc == null)
            {
                return;
            }
            _heartbeatEvent.SetValues();
            TelemetryClientWrapper.FireEvent(_heartbeatEvent);
        }

        /// <summary>
        /// Sent from Update on the first frame after a load. Skipped until the record manager is
        /// initialized, and when the previous scene was the persistent level or empty; otherwise
        /// resets the pause timer and the death count, then reports play counts from the records.
        /// </summary>
        void SendLevelStart(string activeLevel, float loadTime, string previousSceneName)
        {
            if (SuperLuckyRecordManager.GetState() != InitializationState.Initialized)
            {
                return;
            }

            string persitentLevelName = GameScenesInterface.PersistentLevelName;
            if (string.Equals(persitentLevelName, previousSceneName, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(previousSceneName))
            {
                return;
            }

            if (_levelStartEvent == null)
            {
                _levelStartEvent = new Playful.SuperLucky.Telemetry.TelemetryClientWrapper.LevelStartEvent();
            }

            UIPauseScreen.ResetPauseTimer();
            _deathsDuringLevelSession = 0;
            int levelPlayedCount = SuperLuckyRecordManager.Instance.GetLevelStats(persitentLevelName).TimesPlayed.GetIntValue();
            int sessionPlayedCount = SuperLuckyRecordManager.Instance.ProfileStats.TimesPlayed.GetIntValue();
            _levelStartEvent.SetValues(activeLevel, loadTime, previousSceneName, levelPlayedCount, sessionPlayedCount);
            TelemetryClientWrapper.FireEvent(_levelStartEvent);
        }

        /// <summary>
        /// Reported play time is time since the load completed minus time spent paused, e.g. 300 s
        /// since load with 40 s paused gives 260 s, and the paused flag is set because 40 is above
        /// 0.
        /// </summary>
        public void SendLevelEnd(string exitStatus)
        {
            if (_levelEndEvent == null)
            {
                _levelEndEvent = new Playful.SuperLucky.Telemetry.TelemetryClientWrapper.LevelEndEvent();
            }

            _levelEndEvent.SetValues(_deathsDuringLevelSession, TimeSinceLastLevelLoad - UIPauseScreen.TimeSpentPaused, exitStatus, UIPauseScreen.TimeSpentPaused > 0f, SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.GetIntValue(), SuperLuckyRecordManager.Instance.LevelStats.TotalPoints.GetIntValue());
            TelemetryClientWrapper.FireEvent(_levelEndEvent);
        }

        /// <summary>
        /// Counts the death for the next SendLevelEnd before sending the death event.
        /// </summary>
        public void SendPlayerDeath(string damageType, string causeOfDeath, string lastEnemyType)
        {
            _deathsDuringLevelSession++;

            if (_deathEvent == null)
            {
                _deathEvent = new Playful.SuperLucky.Telemetry.TelemetryClientWrapper.PlayerDeathEvent();
            }

            _deathEvent.SetValues(damageType, causeOfDeath, lastEnemyType);
            TelemetryClientWrapper.FireEvent(_deathEvent);
        }

        static string GenerateGUID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Call before a level load starts: it stamps the time that Update later turns into the
        /// load duration, remembers the outgoing scene, and resets frame and memory statistics to
        /// the target frame rate before firing OnBeforeSceneLoad.
        /// </summary>
        public void BeforeLoadLevel()
        {
            _lastBeforeLoadLevelTime = Time.unscaledTime;
            _previousSceneName = SceneManager.GetActiveScene().name;
            _sampleTimeAccumulator = 0f;
            _frameCounter = 0;
            _currentFps = _minFps = TargetFps;
            _avgMemoryUsage = 0;
            _maxMemoryUsage = 0;
            _reservedMemory = 0;

            if (OnBeforeSceneLoad != null)
            {
                foreach (Delegate d in OnBeforeSceneLoad.GetInvocationList())
                {
                    try
                    {
                        d.DynamicInvoke();
                    }

                    catch (Exception e)
                    {
                        DebugPlayful.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// A signal that was never stored counts as off: asking for off on an unknown name returns
        /// true and asking for on returns false, while a stored signal matches only on an equal
        /// state.
        /// </summary>
        public static bool HasSignalState(SharedTriggerable.SignalState signal)
        {
            SharedTriggerable.SignalState currentState;
            bool found = TryGetSignal(signal.Name, out currentState);
            if ((!found && !signal.State) || (found && currentState.State == signal.State))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads Instance's list, so Instance must be set; returns the first entry with a matching
        /// name.
        /// </summary>
        static bool TryGetSignal(string signalName, out SharedTriggerable.SignalState outSignalState)
        {
            outSignalState = null;
            foreach (SharedTriggerable.SignalState signalState in Instance._globalSignalStates)
            {
                if (signalState.Name == signalName)
                {
                    outSignalState = signalState;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marks a load in progress so IsGameReallyRunning reports false; OnSceneActivated clears
        /// the flag for non-internal scenes.
        /// </summary>
        public static void OnLevelLoadStarted()
        {
            if (Instance != null)
            {
                Instance._loadingLevel = true;
            }
        }

        public static bool IsLoadingLevel()
        {
            if (Instance != null)
            {
                return Instance._loadingLevel;
            }
            return false;
        }

        /// <summary>
        /// Always returns false, which is the value Awake stores in _inVrCameraMode.
        /// </summary>
        public static bool CalculateShouldBeInVR()
        {
            return false;
        }

        public static bool InVrCameraMode()
        {
            if (Instance == null)
            {
                DebugPlayful.LogError("Call to InVrCameraMode while data is invalid.  Called while GameConfiguration.Instance is null.");
                return false;
            }
            return Instance._inVrCameraMode;
        }

        /// <summary>
        /// False when there is no instance; otherwise the value Awake set from the
        /// "enableScreenshots" config flag or the -screenshots argument.
        /// </summary>
        public static bool AllowScreenshots()
        {
            if (Instance == null)
            {
                return false;
            }
            return Instance._allowScreenshots;
        }

        /// <summary>
        /// Matches whole arguments ignoring case, so "-Screenshots" matches "-screenshots" but
        /// "-screenshots=1" does not.
        /// </summary>
        public static bool CheckForCommandLineArg(string arg)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args == null)
            {
                return false;
            }
            return Array.Exists(args, s => string.Compare(s, arg, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Snaps the screen aspect to the nearest DesiredAspectRatios entry and fits the viewport
        /// to it, with bars top and bottom when the screen is narrower and at the sides when wider.
        /// For 1920x1080 (1.778) the nearest is 1.6, scale is 1.111, so width becomes 0.9 at x
        /// 0.05; for 2560x1080 (2.370) the nearest is 2.389, scale 0.992, height 0.992 at y 0.004.
        /// </summary>
        public static void UpdateCameraRect(UnityEngine.Camera cam)
        {
            if (cam == null)
            {
                return;
            }

            float screenAspect = (float)Screen.width / (float)Screen.height;
            float bestAspect = 2.3888888f;
            float bestDifference = float.MaxValue;
            for (int i = 0; i < DesiredAspectRatios.Length; i++)
            {
                float difference = Mathf.Abs(DesiredAspectRatios[i] - screenAspect);
                if (difference < bestDifference)
                {
                    bestAspect = DesiredAspectRatios[i];
                    bestDifference = difference;
                }
            }

            float scale = screenAspect / bestAspect;
            if (scale < 1f)
            {
                Rect rect = cam.rect;
                rect.width = 1f;
                rect.height = scale;
                rect.x = 0f;
                rect.y = (1f - scale) / 2f;
                cam.rect = rect;
            }
            else
            {
                float width = 1f / scale;
                Rect rect = cam.rect;
                rect.width = width;
                rect.height = 1f;
                rect.x = (1f - width) / 2f;
                rect.y = 0f;
                cam.rect = rect;
            }

            // Static, so when Update fits both the main and HUD cameras the last call sets it, and
            // both calls pick the same ratio for the same screen.
            ViewportAspectRatio = bestAspect;
        }

        /// <summary>
        /// Order matters here: config loading and asset bundle detection come before
        /// GameScenesInterface.Initialize, and RegisterGlobalTypes must run before
        /// ILifecycleManager is resolved because it registers the lifecycle manager.
        /// </summary>
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // A duplicate destroys itself and returns before subscribing to anything.
                DestroyImmediate(gameObject);
                return;
            }

            // Config load failures are only logged, so the getters fall back to their defaults.
            try
            {
                if (!GameConfigData.Init())
                {
                    DebugPlayful.LogErrorFormat("Failed to load {0}", GameConfigData.ConfigFilename);
                }
            }
            catch (Exception)
            {
                DebugPlayful.LogErrorFormat("Error loading {0}", GameConfigData.ConfigFilename);
            }

            IsAssetBundleBuild = CheckIfGameUsesAssetBundles();

            if (IsAssetBundleBuild)
            {
                ResourceLoader.LoadMegaFontBundle();
                ResourceLoader.FontBundleExistsAndLoaded();
            }

            // Created in Awake before Update can run, since Update calls CheckLocks on it every
            // frame.
            _preventVsyncLock = new ExistenceLock(OnVsyncLockChanged);
            // Subscribed before Load, so any apply raised during loading already reaches the
            // handler.
            GraphicsSettings.OnGraphicsSettingsApplied += OnGraphicsSettingsApplied;
            GraphicsSettings.Load();

            RegisterGlobalTypes();
            SharedTrigger.RegisterGlobalSignalListener(this);

            _inVrCameraMode = CalculateShouldBeInVR();
            _allowScreenshots = ConfigUtility.IsBoolSet("enableScreenshots") || CheckForCommandLineArg("-screenshots");
            SceneManager.activeSceneChanged += OnSceneActivated;
            SceneManager.sceneUnloaded += OnSceneUnloaded;

            // Loaded from Resources; the prefab must carry a LevelSettings component.
            var levelSettingsSource = Resources.Load("LevelSettingsDefault") as GameObject;
            _defaultLevelSettings = levelSettingsSource.GetComponent<LevelSettings>();

            GameScenesInterface.Initialize(IsAssetBundleBuild);
            var lifeCycleManager = TypeRegistry.Resolve<ILifecycleManager>();
            lifeCycleManager.OnSuspend += OnApplicationSuspended;
            lifeCycleManager.OnResume += OnApplicationResumed;
            lifeCycleManager.OnResourceAvailabilityChanged += OnApplicationResourceAvailabilityChanged;
            ThreadSafeCallback.Create();

            LocalizationManager.OnLocalizeEvent += OnLocalized;

            DialogueSystemV2.DialogueLineManager.Initialize();

            _isMasterCandidateBuild = BuildInfo.BuildBranch.IndexOf("master", StringComparison.OrdinalIgnoreCase) >= 0;
            GameConfigData.GetValue("send_telemetry", ref _canSendTelemetry);

            ApplicationEvents.Node.RegisterEventHandler<PrimaryUserStateChangedEvent>(OnPrimaryUserStateChanged);
            ApplicationEvents.Node.RegisterEventHandler<UiHubTable.SaveDeleted>(OnSaveDeleted);

            // Demo builds keep the blacklisted scene popup but hide it; other builds destroy it.
            if (IsDemo)
            {
                ShowBlacklistedScenePopup(false);
            }
            else
            {
                Destroy(BlacklistedScenePopup);
            }
        }

        /// <summary>
        /// Clears Instance only when this object is the live instance, so a destroyed duplicate
        /// leaves the first one in place.
        /// </summary>
        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
            LocalizationManager.OnLocalizeEvent -= OnLocalized;

            if (ApplicationEvents.HasInstance)
            {
                ApplicationEvents.Node.RemoveEventHandler<PrimaryUserStateChangedEvent>(OnPrimaryUserStateChanged);
                ApplicationEvents.Node.RemoveEventHandler<UiHubTable.SaveDeleted>(OnSaveDeleted);
            }
        }

        /// <summary>
        /// On resume the game unpauses, the user manager checks whether the signed-in user changed,
        /// and DLC entitlements are refreshed.
        /// </summary>
        private void OnApplicationResumed(object sender, ResumeEventArgs e)
        {
            PauseGameForSuspendResumeEvents(false);

            IUserManager manager = TypeRegistry.Resolve<IUserManager>();
            if (manager != null)
            {
                manager.CheckIfUserActuallyChanged();
            }

            DownloadableContentStateManager.Instance.RefreshEntitlements();
        }

        private void OnApplicationSuspended(object sender, EventArgs e)
        {
            PauseGameForSuspendResumeEvents(true);
        }

        /// <summary>
        /// Unconstrained resources resume like OnApplicationResumed, but the user check is skipped
        /// once while a manual profile selection is in progress; the flag is cleared either way.
        /// Constrained resources pause the game.
        /// </summary>
        private void OnApplicationResourceAvailabilityChanged(object sender, OnResourceAvailabilityChangedEventArgs e)
        {
            if (!e.Constrained)
            {
                PauseGameForSuspendResumeEvents(false);

                if (!UiShowProfileSelectorOnClick.IsDoingManualUserSelect)
                {
                    IUserManager userManager = TypeRegistry.Resolve<IUserManager>();
                    if (userManager != null)
                    {
                        userManager.CheckIfUserActuallyChanged();
                    }
                }

                UiShowProfileSelectorOnClick.IsDoingManualUserSelect = false;

                DownloadableContentStateManager.Instance.RefreshEntitlements();
            }
            else
            {
                PauseGameForSuspendResumeEvents(true);
            }
        }

        /// <summary>
        /// Pausing suspends audio, pauses the Cinemachine brain, adds a TimeController modifier
        /// keyed by a new GameObject and pauses Bink videos; the null check keeps repeated pauses
        /// from adding more modifiers. Resuming destroys that GameObject, resumes audio and video,
        /// and re-enables the brain according to whether Cinemachine is active.
        /// </summary>
        private void PauseGameForSuspendResumeEvents(bool pause)
        {
            if (pause)
            {
                if (PlayfulAudioEngine.Instance != null)
                {
                    PlayfulAudioEngine.Instance.SuspendEngine(false);
                }

                if (CameraManager.Instance != null && CameraManager.Instance.CinemachineBrain != null)
                {
                    CameraManager.Instance.CinemachineBrain.Pause();
                }

                if (_timeModObj == null)
                {
                    _timeModObj = new GameObject();
                    TimeController.AddModifier(_timeModObj, 0f, -1000);
                }

                // Pause streaming video backgrounds
                BinkUnity.PauseAllBinks(true);
            }
            else
            {
                if (PlayfulAudioEngine.Instance != null)
                {
                    PlayfulAudioEngine.Instance.ResumeEngine();
                }

                if (CameraManager.Instance != null && CameraManager.Instance.CinemachineBrain != null)
                {
                    CameraManager.Instance.CinemachineBrain.enabled = CameraManager.Instance.IsCinemachineActive;
                }

                if (UIPauseScreen.Instance != null)
                {
                    UIPauseScreen.Instance.OnResumeAudioEngine();
                }

                Destroy(_timeModObj);
                _timeModObj = null;

                // Resume streaming video backgrounds
                BinkUnity.PauseAllBinks(false);
            }
        }

        IEnumerator LoadAssetsAsync()
        {
            yield return ResourceLoader.LoadAssetsAsync("Assets/SuperLucky/Bundles");
        }

        /// <summary>
        /// Only the first caller loads: later callers wait while Initializing or return at once
        /// when Initialized. The loading screen is shown first except in the two bootstrapper
        /// scenes, and assets load only when ResourceLoader reports they are needed.
        /// </summary>
        public IEnumerator LoadAssetsAsyncRoutine()
        {
            bool initialized = CurrentState == GameConfigurationState.Initialized;
            if (CurrentState == GameConfigurationState.Initializing)
            {
                while (CurrentState != GameConfigurationState.Initialized)
                {
                    yield return null;
                }
                initialized = true;
            }

            if (initialized)
            {
                yield break;
            }

            CurrentState = GameConfigurationState.Initializing;

            while (UiLoadingScreen.Instance == null)
            {
                yield return null;
            }

            var scene = SceneManager.GetActiveScene();
            if (scene.name != "Bootstrapper" && scene.name != "BootstrapperHeavyLifting")
            {
                yield return UiLoadingScreen.Instance.Show();
            }

            if (ResourceLoader.NeedsToLoadAllAssets)
            {
                yield return LoadAssetsAsync();
            }

            CurrentState = GameConfigurationState.Initialized;
        }

        Coroutine _loadStorageRoutine;
        /// <summary>
        /// True while LoadStorageRoutine runs; LoadStorage ignores calls during that time.
        /// </summary>
        public bool IsLoadStorageInProgress()
        {
            return _loadStorageRoutine != null;
        }

        /// <summary>
        /// Starts LoadStorageRoutine unless one is already running, so overlapping requests
        /// collapse into the current load.
        /// </summary>
        public void LoadStorage()
        {
            if (_loadStorageRoutine != null)
            {
                return;
            }

            _loadStorageRoutine = StartCoroutine(LoadStorageRoutine());
        }
        /// <summary>
        /// Initializes storage and waits for it. Only on success does it load persistent settings
        /// and reload the record manager, and only once records are initialized does it resolve the
        /// user stats manager and initialize DLC state. The handle is cleared at the end whatever
        /// the outcome.
        /// </summary>
        IEnumerator LoadStorageRoutine()
        {
            // A load that finished inside StartCoroutine would leave the handle set for good.
            yield return null;
            IStorageManager storageManager = TypeRegistry.Resolve<IStorageManager>();
            storageManager.Initialize();

            while (storageManager.GetState() == InitializationState.Initializing)
            {
                yield return null;
            }

            if (storageManager.GetState() == InitializationState.Initialized)
            {
                {
                    PersistentSettings.Instance.Initialize();
                    PersistentSettings.Instance.LoadFromFile();

                    // Unloaded before Initialize so records are read again for the current user.
                    SuperLuckyRecordManager.Instance.Unload();
                    SuperLuckyRecordManager.Instance.Initialize();

                    while (SuperLuckyRecordManager.GetState() == InitializationState.Initializing)
                    {
                        yield return null;
                    }

                    if (SuperLuckyRecordManager.GetState() == InitializationState.Initialized)
                    {
                        TypeRegistry.Resolve<IUserStatsManager>();

                        DownloadableContentStateManager.Instance.Initialize();
                    }
                    else
                    {
                        DebugPlayful.LogError("GameConfiguration::LoadStorageRoutine() failed!");
                    }
                }
            }

            _loadStorageRoutine = null;
        }

        /// <summary>
        /// Records are unloaded on any user change and reloaded only for a logged-in user; a demo
        /// also deletes the save, which starts another storage load.
        /// </summary>
        void OnPrimaryUserStateChanged(PrimaryUserStateChangedEvent e)
        {
            if (SuperLuckyRecordManager.Instance != null)
            {
                SuperLuckyRecordManager.Instance.Unload();
            }

            if (e.User != null && e.User.GetState() == UserState.LoggedIn)
            {
                LoadStorage();
            }

            if (IsDemo)
            {
                OnSaveDeleted(null);
            }
        }

        /// <summary>
        /// Deletes the save through the storage manager, unloads the records and starts a new
        /// storage load; LoadStorage does nothing if one is already running.
        /// </summary>
        void OnSaveDeleted(UiHubTable.SaveDeleted obj)
        {
            DebugPlayful.LogError("[GameConfiguration] Deleting Save File");
            var storageManager = TypeRegistry.Resolve<IStorageManager>();
            if (storageManager != null)
            {
                storageManager.DeleteSave();
                SuperLuckyRecordManager.Instance.Unload();

                if (SuperLuckyRecordManager.Instance != null)
                {
                    SuperLuckyRecordManager.Instance.Unload();
                }

                LoadStorage();
            }
        }

        void OnVsyncLockChanged(bool locked)
        {
        }

        static ExistenceLock _preventVsyncLock;

        SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

        /// <summary>
        /// Installs the Steam warning hook only when Steam is initialized; the delegate is kept in
        /// a field, and the null check keeps later enables from installing it again.
        /// </summary>
        void OnEnable()
        {
            if (m_SteamAPIWarningMessageHook == null)
            {
                if (SteamManager.Initialized)
                {
                    m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                    SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
                }
            }
        }

        /// <summary>
        /// Runs as a coroutine after Awake: sends tech spec and build telemetry, tries a silent
        /// sign-in and asks for sign-in if that fails, initializes DLC state, and outside asset
        /// bundle builds waits for assets and then for the audio engine before loading all managed
        /// banks.
        /// </summary>
        IEnumerator Start()
        {
            SendTechSpecification();
            SendBuildInfo();

            IUserManager userManager = TypeRegistry.Resolve<IUserManager>();
            if (userManager != null)
            {
                if (!userManager.TrySilentUserLogin())
                {
                    DebugPlayful.LogError("GameConfiguration::Start() User not signed in. Requesting User Sign In.");
                    userManager.RequestUserLogin();
                }
            }
            else
            {
                DebugPlayful.LogError("UiHubTable::InitializeCoroutine() failed because userManager is null!");
            }
            DownloadableContentStateManager.Instance.Initialize();

            if (!IsAssetBundleBuild)
            {
                yield return LoadAssetsAsyncRoutine();

                yield return new WaitUntil(() => PlayfulAudioEngine.Instance != null && PlayfulAudioEngine.Instance.IsReady());
                yield return PlayfulAudioEngine.Instance.LoadAllManagedAsyncBanks();
            }
        }

        /// <summary>
        /// Stops any pending load-completion coroutine and drops per-scene state: signals, the
        /// session id and registered particle systems.
        /// </summary>
        void OnSceneUnloaded(Scene unloadedScene)
        {
            if (_triggerAllScenesLoadedCoroutine != null)
            {
                StopCoroutine(_triggerAllScenesLoadedCoroutine);
                _triggerAllScenesLoadedCoroutine = null;
            }

            _globalSignalStates.Clear();
            _levelSessionGuid = string.Empty;
            _sceneParticleSystems = new HashSet<ParticleSystem>();

            Game.IsUnloadingLevel = false;
        }

        /// <summary>
        /// Ignores the pause menu hub table switch entirely. Otherwise it requests a fade and marks
        /// the scene not ready, stopping there for internal scenes. It then registers every
        /// particle system, applies quality settings, records the hub and restarts
        /// TriggerScenesLoadedAfterFade.
        /// </summary>
        void OnSceneActivated(Scene current, Scene next)
        {
            if (UiHubTable.IsSceneThePauseMenuHubTable(current, next))
            {
                return;
            }

            bool isBootStraperHeavyLifting = SceneManager.GetSceneByName("BootstrapperHeavyLifting").IsValid();
            if (!isBootStraperHeavyLifting)
            {
                GlobalFadeController.RequestFadeOut(this);
            }

            IsSceneActiveAndReady = false;

            if (Instance == null || Game.IsInternalScene(next.name))
            {
                return;
            }
            _lastSceneWasLoaded = Time.unscaledTime;

            CheckpointManager.PerformStartupDeleteSavedProgressCheck();

            // Returns before clearing _loadingLevel, so the game still counts as loading.
            if (Game.CheckUserChangedDuringLoading())
            {
                return;
            }

            _loadingLevel = false;

            GlobalEvents.Node.RegisterEventHandler<AudioReplacementEvent>(OnAudioReplacementEvent);

            ResourceLoader.CacheLoadedAssets();

            // FindObjectsOfTypeAll also returns inactive objects, so disabled particle systems are
            // registered too.
            ParticleSystem[] particleSystems = Resources.FindObjectsOfTypeAll<ParticleSystem>();
            for (int i = 0; i < particleSystems.Length; ++i)
            {
                RegisterParticle(particleSystems[i]);
            }

            ApplyParticleSystemSettings();
            UpdateProfileHub();

            if (_triggerAllScenesLoadedCoroutine != null)
            {
                DebugPlayful.LogError("_triggerAllScenesLoadedCoroutine is not null, which means a previous scene load never completed successfully. Attempting to restart coroutine");
                StopCoroutine(_triggerAllScenesLoadedCoroutine);
            }
            _triggerAllScenesLoadedCoroutine = StartCoroutine(TriggerScenesLoadedAfterFade());
        }

        /// <summary>
        /// Saves the active scene as the last visited hub when it is one of the hub scenes.
        /// </summary>
        private void UpdateProfileHub()
        {
            if (SuperLuckyRecordManager.Instance == null)
            {
                return;
            }

            string sceneName = SceneManager.GetActiveScene().name;
            if (IsHubScene(sceneName))
            {
                SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.SetValue(sceneName);
            }
        }

        /// <summary>
        /// Replaces a sound with its "_flatscreen" variant only when that event exists; otherwise
        /// the name is left as it is.
        /// </summary>
        void OnAudioReplacementEvent(Playful.Unity.Audio.AudioReplacementEvent e)
        {
            if (!_inVrCameraMode)
            {
                string flatscreenSoundName = e.SoundName + FlatscreenAudioEventSuffix;
                if (PlayfulAudio.IsAudioEvent(flatscreenSoundName))
                {
                    e.Replacement = flatscreenSoundName;
                }
            }
        }

        /// <summary>
        /// Duplicates are allowed; Remove below drops only the first matching entry.
        /// </summary>
        public void RegisterLevelSettings(LevelSettings levelSettings)
        {
            _activeLevelSettingsList.Add(levelSettings);
        }

        public void UnregisterLevelSettings(LevelSettings levelSettings)
        {
            _activeLevelSettingsList.Remove(levelSettings);
        }

        /// <summary>
        /// Enables or disables renderers with any material using the "Playful/Grass" shader,
        /// matched exactly; FindObjectsOfType only sees active objects.
        /// </summary>
        public void ToggleGrass(bool enabled = false)
        {
            MeshRenderer[] meshRenders = FindObjectsOfType<MeshRenderer>();
            foreach (var renderer in meshRenders)
            {
                bool usesGrassShader = false;
                foreach (var mat in renderer.sharedMaterials)
                {
                    if (mat != null && String.Compare(mat.shader.name, "Playful/Grass") == 0)
                    {
                        usesGrassShader = true;
                        break;
                    }
                }
                if (usesGrassShader)
                {
                    renderer.enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Unlike ToggleGrass, searches inactive objects too and destroys the renderer components
        /// rather than hiding them.
        /// </summary>
        public void DestroyGrass()
        {
            MeshRenderer[] meshRenders = Resources.FindObjectsOfTypeAll<MeshRenderer>();
            foreach (var renderer in meshRenders)
            {
                bool usesGrassShader = false;
                foreach (var mat in renderer.sharedMaterials)
                {
                    if (mat != null && String.Compare(mat.shader.name, "Playful/Grass") == 0)
                    {
                        usesGrassShader = true;
                        break;
                    }
                }
                if (usesGrassShader)
                {
                    Destroy(renderer);
                }
            }
        }

        GameObject _timeModObj;

        /// <summary>
        /// Maps the vsync target to TargetFps and TargetFrameMs (the 120 Hz setting also gives 60
        /// fps) and the physics step to Time.fixedDeltaTime, e.g. ThirtyHz gives 0.0333 s. Unlisted
        /// settings keep the previous values; vSyncCount is then set to 1 and particle limits are
        /// reapplied.
        /// </summary>
        void OnGraphicsSettingsApplied()
        {
            if (GraphicsSettings.Instance.TargetVSyncFPSSetting == GraphicsSettings.TargetVSyncFPS.ThirtyHz)
            {
                TargetFps = 30.0f;
                TargetFrameMs = 1000.0f / TargetFps;
            }
            else if (GraphicsSettings.Instance.TargetVSyncFPSSetting == GraphicsSettings.TargetVSyncFPS.SixtyHz)
            {
                TargetFps = 60f;
                TargetFrameMs = 1000.0f / TargetFps;
            }
            else if (GraphicsSettings.Instance.TargetVSyncFPSSetting == GraphicsSettings.TargetVSyncFPS.OneHundredTwentyHz)
            {
                TargetFps = 60f;
                TargetFrameMs = 1000.0f / TargetFps;
            }

            if (GraphicsSettings.Instance.TargetPhysicsStepSetting == GraphicsSettings.TargetPhysicsStep.SixtyHz)
            {
                Time.fixedDeltaTime = 1.0f / 60.0f;
            }
            else if (GraphicsSettings.Instance.TargetPhysicsStepSetting == GraphicsSettings.TargetPhysicsStep.ThirtyHz)
            {
                Time.fixedDeltaTime = 1.0f / 30.0f;
            }
            else if (GraphicsSettings.Instance.TargetPhysicsStepSetting == GraphicsSettings.TargetPhysicsStep.FifteenHz)
            {
                Time.fixedDeltaTime = 1.0f / 15.0f;
            }

            QualitySettings.vSyncCount = 1;

            ApplyParticleSystemSettings();
        }

        /// <summary>
        /// Skips destroyed and tagged systems. Systems without a ParticleEmissionScaler get the max
        /// particle count from GraphicsSettings; those with one let the scaler apply its own
        /// settings.
        /// </summary>
        public void ApplyParticleSystemSettings()
        {
            if (_sceneParticleSystems != null)
            {
                foreach (var particleSystem in _sceneParticleSystems)
                {
                    if (particleSystem == null)
                    {
                        continue;
                    }

                    if (particleSystem.gameObject.CompareTag("IgnoreParticleSystemSettings"))
                    {
                        continue;
                    }

                    var emissionScaler = particleSystem.GetComponent<ParticleEmissionScaler>();
                    if (emissionScaler == null)
                    {
                        var main = particleSystem.main;
                        main.maxParticles = GraphicsSettings.Instance.GetMaxParticles();
                    }
                    else
                    {
                        emissionScaler.ApplyQualitySettings();
                    }
                }
            }


        }

        /// <summary>
        /// Tagged systems are never added. A scaler applies immediately; systems without one are
        /// only capped when ApplyParticleSystemSettings next runs.
        /// </summary>
        public void RegisterParticle(ParticleSystem particle)
        {
            if (particle == null)
            {
                return;
            }

            if (particle.gameObject.CompareTag("IgnoreParticleSystemSettings"))
            {
                return;
            }

            _sceneParticleSystems.Add(particle);

            var emissionScaler = particle.GetComponent<ParticleEmissionScaler>();
            if (emissionScaler != null)
            {
                emissionScaler.ApplyQualitySettings();
            }
        }

        public void UnregisterParticle(ParticleSystem particle)
        {
            if (particle == null)
            {
                return;
            }
            _sceneParticleSystems.Remove(particle);
        }

        /// <summary>
        /// Locks are keyed by object and checked by Update through CheckLocks each frame.
        /// </summary>
        public void AddVsyncLock(UnityEngine.Object lockObject)
        {
            _preventVsyncLock.AddLock(lockObject);
        }

        public void RemoveVsyncLock(UnityEngine.Object lockObject)
        {
            _preventVsyncLock.RemoveLock(lockObject);
        }

        /// <summary>
        /// Runs each frame: screen resize handling, pause change events, post-load telemetry and
        /// statistics, the vsync lock check, transform sync, heartbeat, the signal debugger and the
        /// audio fail-safe.
        /// </summary>
        void Update()
        {
            // Width and height are only recorded when a main camera exists, so the resize
            // callbacks keep firing every frame until one appears.
            if (Screen.width != _lastScreenWidth || Screen.height != _lastScreenHeight)
            {
                UnityEngine.Camera mainCam = UnityEngine.Camera.main;
                if (mainCam != null)
                {
                    UpdateCameraRect(mainCam);

                    if (FlatscreenHUDCamera.Instance != null && FlatscreenHUDCamera.Instance.Camera != null)
                    {
                        UpdateCameraRect(FlatscreenHUDCamera.Instance.Camera);
                    }

                    _lastScreenWidth = Screen.width;
                    _lastScreenHeight = Screen.height;
                }

                if (OnWindowResized != null)
                {
                    foreach (Delegate d in OnWindowResized.GetInvocationList())
                    {
                        try
                        {
                            d.DynamicInvoke();
                        }

                        catch (Exception e)
                        {
                            DebugPlayful.LogException(e);
                        }
                    }
                }
            }

            // Flipping the stored value keeps it equal to the current pause state after this
            // frame.
            if (_lastPauseState != TimeController.IsGamePaused())
            {
                _lastPauseState = !_lastPauseState;

                if (OnPauseStateChanged != null)
                {
                    foreach (Delegate d in OnPauseStateChanged.GetInvocationList())
                    {
                        try
                        {
                            d.DynamicInvoke(_lastPauseState);
                        }

                        catch (Exception e)
                        {
                            DebugPlayful.LogException(e);
                        }
                    }
                }
            }

            // First frame after TriggerScenesLoadedAfterFade: load time is now minus the
            // BeforeLoadLevel stamp, e.g. 112.5 s minus 100 s gives 12.5 s, then statistics
            // restart and the 60-frame wait begins.
            if (_sendSceneLoadedNextFrame)
            {
                _sendSceneLoadedNextFrame = false;
                _timeLastLevelLoadComplete = Time.unscaledTime;

                _lastBeforeLoadLevelTime = Time.unscaledTime - _lastBeforeLoadLevelTime;
                string activeLevel = CheckpointManager.HasInstance ? CheckpointManager.ActiveLevelName : "No_Active_Level";

                SendLevelStart(activeLevel, _lastBeforeLoadLevelTime, _previousSceneName);

                _currentFps = _minFps = TargetFps;
                _maxFrameTime = 1.0f / TargetFps;
                _sampleTimeAccumulator = 0f;
                _waitFramesAfterLoading = 60;
                _frameCounter = 0;
                _timeSinceLastHeartbeat = 0;
            }
            else if (_waitFramesAfterLoading >= 0)
            {
                // Counts down from 60 to -1, so sampling resumes on the 62nd frame after the load
                // frame.
                _waitFramesAfterLoading--;
            }
            else
            {
                float lastFrameTime = Time.unscaledDeltaTime * 1000.0f;

                // Once more than a second of frames has accumulated, the frame count becomes the
                // fps, e.g. 61 frames gives 61; the extra fraction of a second carries into the
                // next window.
                if (_sampleTimeAccumulator > FpsSampleTime)
                {
                    _currentFps = ((float)_frameCounter) / FpsSampleTime;
                    _currentMaxFrame = _maxFrameTime;

                    if (_currentFps < _minFps)
                    {
                        _minFps = _currentFps;
                    }

                    _sampleTimeAccumulator -= FpsSampleTime;
                    _frameCounter = 0;
                    _maxFrameTime = -1f;
                }
                else
                {
                    // Tracks the longest frame of the window in milliseconds.
                    if (_maxFrameTime < 0 || lastFrameTime > _maxFrameTime)
                    {
                        _maxFrameTime = lastFrameTime;
                    }

                    _sampleTimeAccumulator += Time.unscaledDeltaTime;
                    _frameCounter += 1;

                    long currentMemoryUsage = Profiler.GetTotalAllocatedMemoryLong();

                    if (_maxMemoryUsage < currentMemoryUsage)
                    {
                        _maxMemoryUsage = currentMemoryUsage;
                    }

                    // Running mean of allocated memory over the current window: avg += (sample -
                    // avg) / n with integer division. _frameCounter was just incremented, so n is
                    // at least 1, and the first frame of each window sets the average to its own
                    // sample.
                    _avgMemoryUsage = _avgMemoryUsage + ((Profiler.GetTotalAllocatedMemoryLong() - _avgMemoryUsage) / (long)_frameCounter);

                    _reservedMemory = Profiler.GetTotalReservedMemoryLong();
                }
            }

            _preventVsyncLock.CheckLocks();

            // Pushes Transform changes to the physics engine every frame.
            Physics.SyncTransforms();

            if (_waitFramesAfterLoading <= 0 && IsSceneActiveAndReady)
            {
                // Uses scaled time, so heartbeats only advance with game time.
                if (_timeSinceLastHeartbeat >= 3f)
                {
                    _timeSinceLastHeartbeat = 0;
                    SendHeartbeat();
                }
                else
                {
                    _timeSinceLastHeartbeat += Time.deltaTime;
                }
            }

            // Re-sends every stored signal with this object as sender, 1 for on and 0 for off,
            // then a progress changed event.
            if (_globalSignalDebuggerDirty)
            {
                for (int i = 0; i < _globalSignalStates.Count; i++)
                {
                    var signalState = _globalSignalStates[i];
                    SharedTrigger.SendSignal(signalState.Name, (signalState.State ? 1.0f : 0.0f), gameObject);
                }

                GlobalEvents.Node.SendEvent(new Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement.GameProgressChangedEvent());
            }

            if (IsSceneActiveAndReady && _activeAudioSuspendResumeRoutine == null) // At this point all scene transitions have passed, and we don't need to sample input device change ticks until the next scene load
            {
                InputDevice device = GlobalInputManager.GetCurrentDevice();
                ulong currentTick = InControl.InputManager.CurrentTick;

                // Time accumulates when there is no device or the input tick has moved past the
                // device's last change; a device change resets it.
                if (device == null || currentTick > device.LastChangeTick)
                {
                    _audioResetCounterFailSafe += Time.unscaledDeltaTime;
                }
                else
                {
                    _audioResetCounterFailSafe = 0f;
                }

                // After 300 s without a device change, starts a coroutine that waits for new input
                // before resetting audio; its handle blocks further checks until it finishes.
                if (_audioResetCounterFailSafe > AudioResetCounterThreshold)
                {
                    _audioResetCounterFailSafe = 0f;
                    _activeAudioSuspendResumeRoutine = StartCoroutine(WaitForInputThenSuspendResumeAudio()); // Emergency override if we have missed a context switch (otherwise we enter an infinite wait spiral)
                }
            }
        }

        Coroutine _activeAudioSuspendResumeRoutine;
        /// <summary>
        /// Restarts the audio suspend and resume, stopping one already in progress.
        /// </summary>
        public void DoAudioSuspendResume()
        {
            if (_activeAudioSuspendResumeRoutine != null)
            {
                StopCoroutine(_activeAudioSuspendResumeRoutine);
            }

            _activeAudioSuspendResumeRoutine = StartCoroutine(SuspendResumeAudio());
        }

        /// <summary>
        /// Waits until there is a current device whose last change is at or after the current input
        /// tick, then runs SuspendResumeAudio.
        /// </summary>
        IEnumerator WaitForInputThenSuspendResumeAudio()
        {
            while (GlobalInputManager.GetCurrentDevice() == null || InControl.InputManager.CurrentTick > GlobalInputManager.GetCurrentDevice().LastChangeTick)
            {
                yield return null;
            }
            yield return SuspendResumeAudio();
        }

        /// <summary>
        /// Suspends the audio engine, waits one frame and resumes it, clearing the handle when
        /// done; an engine that is already suspended is left alone.
        /// </summary>
        IEnumerator SuspendResumeAudio()
        {
            if (PlayfulAudioEngine.Instance != null)
            {
                if (PlayfulAudioEngine.Instance.IsSuspended)
                {
                    _activeAudioSuspendResumeRoutine = null; // Someone else must have triggered it
                    yield break;
                }

                PlayfulAudioEngine.Instance.SuspendEngine(false);
            }

            yield return null; //Wait 1 frame before resuming

            if (PlayfulAudioEngine.Instance != null)
            {
                PlayfulAudioEngine.Instance.ResumeEngine();
            }

            _activeAudioSuspendResumeRoutine = null; //Complete
        }

        /// <summary>
        /// Lets the standalone lifecycle manager run its quit handling, then clears Instance and
        /// shuts down Bink and Steam.
        /// </summary>
        void OnApplicationQuit()
        {
            var lifecycleManager = TypeRegistry.Resolve<ILifecycleManager>() as StandaloneLifecycleManager;
            if (lifecycleManager != null)
            {
                lifecycleManager.DoOnWantsToQuit();
            }

            Instance = null;
            BinkUnity.HandleApplicationQuit();
            ExitGame();
        }

        public void ExitGame()
        {
            SteamAPI.Shutdown();
        }

        public static void EnableCpuLoadingBoostMode(bool enable)
        {
        }

        static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
        {
            DebugPlayful.LogError("STEAM:" + pchDebugText);
        }
        
        /// <summary>
        /// Called from Awake before anything resolves these services. Each core manager is created
        /// inside a timed section, then the stat tracker gets its event processors. The save folder
        /// is created if missing, one FileStorageManager serves both storage interfaces, and one
        /// Steam achievement service serves both achievements and user stats.
        /// </summary>
        static void RegisterGlobalTypes()
        {
            using (new Playful.Unity.Debug.TimedSection("RegisterGlobalTypes() - EntityManager"))
            {
                TypeRegistry.Register<IEntityManager>(new EntityManager());
            }

            using (new Playful.Unity.Debug.TimedSection("RegisterGlobalTypes() - WorldMapManager"))
            {
                TypeRegistry.Register<IWorldMapManager>(new WorldMapManager());
            }

            StatTracker statTracker;
            using (new Playful.Unity.Debug.TimedSection("RegisterGlobalTypes() - StatTracker"))
            {
                statTracker = new StatTracker();
                TypeRegistry.Register<IStatTracker>(statTracker);
            }


            statTracker.RegisterImmediateProcessor<CollectiblePickedUpStatEvent>(new CollectiblePickedUpGameStatEventProcessor(statTracker));
            statTracker.RegisterImmediateProcessor<LevelCompleteStatEvent>(new LevelCompleteGameStatEventProcessor(statTracker));
            statTracker.RegisterImmediateProcessor<EnemyDefeatedStatEvent>(new EnemyDefeatedGameStatEventProcessor(statTracker));
            statTracker.RegisterImmediateProcessor<ScoreStatEvent>(new ScoreGameStatEventProcessor(statTracker));
            statTracker.RegisterImmediateProcessor<SequencedCollectibleStatEvent>(new SequencedCollectibleGameStatEventProcessor(statTracker));
            statTracker.RegisterImmediateProcessor<DistanceBurrowedStatEvent>(new DistanceBurrowedGameStatEventProcessor(statTracker));

            string path = CalculateStandaloneBaseFilePath();
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            FileStorageManager storageAccess = new FileStorageManager(path);
            TypeRegistry.Register<IStorageManager>(storageAccess);
            TypeRegistry.Register<ILocalStorageManager>(storageAccess);

            TypeRegistry.Register<IUserManager>(new Playful.SuperLucky.UserManagement.Steam.SteamUserManager());
            SteamAchievementService achievementService = new SteamAchievementService();
            TypeRegistry.Register<IAchievementHandler>(achievementService);
            TypeRegistry.Register<IUserStatsManager>(achievementService);
            TypeRegistry.Register<ILifecycleManager>(new StandaloneLifecycleManager());
            TypeRegistry.Register<IDownloadableContentManager>(new Playful.SuperLucky.DownloadableContent.Steam.SteamDownloadableContentManager());
            
        }

        /// <summary>
        /// Before the audio engine is ready, only the language is set from the
        /// "Sound_Bank_Language" term, falling back to the Wwise controller's language when the
        /// term is missing or empty; once ready, audio is relocalized directly.
        /// </summary>
        void OnLocalized()
        {
            if (PlayfulAudioEngine.Instance == null || !PlayfulAudioEngine.Instance.IsReady())
            {
                string language;
                LocalizationManager.TryGetTermTranslation("Sound_Bank_Language", out language);

                if (string.IsNullOrEmpty(language))
                {
                    language = AkSoundEngineController.s_Language;
                }

                Playful.Unity.Audio.Wwise.PlayfulAudioEngineWwise.SetCurrentLanguage(language);
            }
            else
            {
                PlayfulAudioEngine.Instance.LocalizeAudio();
            }
        }

        /// <summary>
        /// Last pause state announced through OnPauseStateChanged.
        /// </summary>
        bool _lastPauseState = false;

        /// <summary>
        /// -1 makes the first Update treat the screen as resized.
        /// </summary>
        int _lastScreenWidth = -1;
        int _lastScreenHeight = -1;

        /// <summary>
        /// Starts at the widest ratio in DesiredAspectRatios until UpdateCameraRect runs.
        /// </summary>
        public static float ViewportAspectRatio = 2.3888888f;
    }
}
