/*
 * Keeps one lazily created game object plus static state that drives level loading, game modes and
 * the simulation pause marker. The async path runs LoadLevelAsync, then LoadLevelAsyncInternal,
 * then LoadSceneAsync, which calls LoadLevelPreamble and BeforeLoadLevel, picks a minor-scene,
 * blank-scene or direct load, and activates through LoadSceneAndActivateAsync;
 * LoadLevelAsyncInternal then calls AfterLoadLevel. The synchronous LoadLevel runs the same
 * preamble and SceneManager.LoadScene but does not call AfterLoadLevel itself. Modes are
 * registered by ID and one becomes the static ActiveMode, which receives leave, enter, level-start
 * and scene-complete callbacks around each load. Per-scene flags such as
 * IsSceneForIntroCutsceneHack are recomputed on every activation so callers can read them without
 * repeated string checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Playful.SuperLucky.Debug;
using Playful.Unity.Audio;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.Unity.Storage;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.UserManagement;
using Playful.SuperLucky.WorldMap;
using Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Utility;


public class Game
{
	private const string _setupPrefabPath = "Assets/SuperLucky/Prefabs/Setup/Setup.prefab";

	public const string BeforeLoadLevelEvent = "before_load_level";

	public const string AfterLoadLevelEvent = "after_load_level";

	public const string BlankSceneName = "blankscene";

	public static readonly List<string> BootstrapperScenes = new List<string> {"assets/superlucky/scenes/bootstrapper.unity", "assets/superlucky/scenes/bootstrapperheavylifting.unity"};

	public static readonly string BlankScenePath = Path.Combine("assets/superLucky/scenes", "blankscene.unity");

	private static Game _instance;

	private float _lastRealTime;

	private string _lastCompletedLevel = string.Empty;

	/// <summary>
	/// IDs compare case-insensitively, so "Normal" and "normal" share one slot and a later
	/// registration replaces the earlier one.
	/// </summary>
	readonly Dictionary<string, GameModeController> _modesByID =
		new Dictionary<string, GameModeController>(StringComparer.OrdinalIgnoreCase);

	private float _realDeltaTime = 1.0f / 1000.0f;

	/// <summary>
	/// Every access, not just the first, calls EnsureSetup, which returns at once once a
	/// GameConfiguration exists.
	/// </summary>
	public static Game Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new Game();
			}

			EnsureSetup();

			return _instance;
		}
	}

	/// <summary>
	/// These scene flags are all rewritten by CheckForHackScenes each time
	/// LoadSceneAndActivateAsync runs.
	/// </summary>
	public static bool IsSceneForIntroCutsceneHack { get; private set; }

	public static bool IsSceneForNoProjectileTelegraphHack { get; private set; }

	public static bool IsSceneForLoadingScreenWaitHack { get; private set; }

	public static bool IsSceneForRemoveEggChildRigidbodyHack { get; private set; }

	public static bool IsSceneForMoveCheckpointPositionHack { get; private set; }

	public static bool IsSceneForQuestPermanenceHack { get; private set; }

	private static bool _isCurrentSceneMinor = false;

	private static readonly string _sceneForIntroCutsceneHack = "burrowchallenge";

	private static readonly string _noProjectileTelegraphScene = "fton_arena";

	private static readonly string[] _scenesForLoadingScreenWait = {"sc_arena_02", "vv_boss_01", "hc_boss_01", "gi_boss_01", "sp_boss_01"};

	private static readonly string _sceneForRemoveEggChildRigidbodyHack = "eggroll_d";

	private static readonly string _sceneForMoveCheckpointPositionHack = "c14b_looktilewalker";

	private static readonly string _sceneForQuestPermanenceHack = "e12_foldingfrenzy_01";

	private static readonly string[] _scenesForProjectileHack = {"sc_arena_02"};

	public static bool Teleporting = false;

	/// <summary>
	/// Matches by substring after lowercasing, so "Bootstrapper" becomes "bootstrapper", is found
	/// inside the first bootstrapper path, and returns true; any fragment of these paths also
	/// matches.
	/// </summary>
	public static bool IsInternalScene (string sceneName)
	{
		if (String.IsNullOrEmpty(sceneName))
		{
			return false;
		}

		var nameToLower = sceneName.ToLower();

		return BlankScenePath.Contains(nameToLower) ||
		       BootstrapperScenes.Exists(s => s.Contains(nameToLower));
	}

	public static bool CurrentSceneNeedsProjectileHacks { get; private set; }

	/// <summary>
	/// A stopped simulation is represented only by the existence of the marker object created in
	/// StopSimulation.
	/// </summary>
	public static bool IsSimulationStopped => _stoppedSimulation != null;

	public static float SystemDeltaTime => Time.unscaledDeltaTime;

	public static GameModeController ActiveMode { get; private set; }

	/// <summary>
	/// Compares the ID ordinally and case-sensitively, unlike the dictionary, so any active mode
	/// whose ID is not exactly "normal" counts as hard.
	/// </summary>
	public static bool IsHardMode => ActiveMode != null && ActiveMode.ID != "normal";

	public string LastCompletedLevel => _lastCompletedLevel;

	public static bool IsLoadingLevel { get; private set; }

	/// <summary>
	/// Exact, case-sensitive names: these levels always pass through the blank scene even when
	/// reloaded, and their own scene bundle is not kept when bundles are unloaded.
	/// </summary>
	private static readonly string[] _levelNamesToForceBlankSceneOnReload =
		{
		"FTON_Combat_Remix_Butons",
		"FTON_Arena",
		"FTON_Combat_Remix_Tess",
		"SC_Arena_02",
		"VV_Boss_01",
		"HC_Boss_01",
		"SP_Boss_01",
		"GI_Boss_01",
		"MG_Marble_A",
		"MG_Marble_B",
		"MG_Marble_C",
		"MG_Marble_D",
		"MG_Marble_E",
		"MG_Marble_F",
		"MG_Marble_G",
		"MG_Marble_H",
		"MG_Marble_I",
		"MG_Marble_J",
		"MG_SlidingBlock_Container"
		};

	public static bool IsUnloadingLevel
	{
		get { return _isUnloadingLevel || DoesItLookLikeAppIsExitingPlayMode; }
		set { _isUnloadingLevel = value; }
	}

	private static UnityEngine.GameObject _stoppedSimulation;

	private static bool _userChangedDuringLoading = false;

	private static bool _isUnloadingLevel = false;

	private static bool DoesItLookLikeAppIsExitingPlayMode => false;

	/// <summary>
	/// Idempotent; repeated calls keep a single marker. Because the marker is created in the active
	/// scene, a Single-mode scene load destroys it, and Unity's null comparison then makes
	/// IsSimulationStopped false.
	/// </summary>
	public static void StopSimulation () {
		if (_stoppedSimulation == null) {
			_stoppedSimulation = new UnityEngine.GameObject("_StoppedSimulation");
		}
	}

	public static void ResumeSimulation() {
		if (_stoppedSimulation != null) {
			UnityEngine.Object.Destroy(_stoppedSimulation);
			_stoppedSimulation = null;
		}
	}

	/// <summary>
	/// Keeps EnsureSetup from re-entering while the prefab is being instantiated, for example when
	/// a component's Awake reads Game.Instance.
	/// </summary>
	private static bool _settingUp;

	/// <summary>
	/// Makes the game's setup (the managers that outlive scenes) from its prefab, once, unless a
	/// GameConfiguration already exists.
	/// </summary>
	public static void EnsureSetup()
	{
		if (_settingUp || GameConfiguration.Instance != null)
		{
			return;
		}
		_settingUp = true;
		// Resources.Load takes a name relative to a Resources folder without extension, so only
		// the prefab's file name is used; the full path appears only in the error message.
		var setupPrefab = Resources.Load<GameObject>(Path.GetFileNameWithoutExtension(_setupPrefabPath));
		// On a missing prefab the flag is still cleared below, so the next Instance access tries
		// again and logs again.
		if (setupPrefab == null)
		{
			DebugPlayful.LogError("Game setup prefab is missing: " + _setupPrefabPath);
		}
		else
		{
			var setup = UnityEngine.Object.Instantiate(setupPrefab);
			setup.name = setupPrefab.name;
			// Keeps the setup managers alive across Single-mode scene loads.
			UnityEngine.Object.DontDestroyOnLoad(setup);
			EventLog.Info("Game setup created");
		}
		_settingUp = false;
	}

	/// <summary>
	/// Exceptions from the mode are logged and swallowed so that BeforeLoadLevel continues with the
	/// load.
	/// </summary>
	public static void NotifySceneComplete()
	{
		try
		{
			if (ActiveMode != null)
			{
				ActiveMode.OnSceneComplete();
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
		}
	}

	/// <summary>
	/// Null modes and modes with an empty ID are ignored without a message.
	/// </summary>
	public void RegisterMode(GameModeController modeInstance)
	{
		if (modeInstance == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(modeInstance.ID))
		{
			return;
		}

		_modesByID[modeInstance.ID] = modeInstance;
	}

	/// <summary>
	/// Returns null for an empty ID or one that was never registered.
	/// </summary>
	public GameModeController GetMode(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}

		GameModeController mode;

		_modesByID.TryGetValue(id, out mode);

		return mode;
	}

	/// <summary>
	/// The old mode is left before the lookup, so an unknown ID ends with ActiveMode null; passing
	/// the current ID calls leave and then enter on the same instance.
	/// </summary>
	public void SetActiveMode(string id)
	{
		if (ActiveMode)
		{
			ActiveMode.OnModeLeave();
		}

		ActiveMode = GetMode(id);

		if (ActiveMode)
		{
			ActiveMode.OnModeEnter();
		}
	}
	
	public bool Init()
	{
		return true;
	}

	/// <summary>
	/// Updates only when the real-time clock has moved, so a second call at the same timestamp does
	/// not reset the delta to zero.
	/// </summary>
	public void OnUpdate()
	{
		var t = Time.realtimeSinceStartup;

		if (t != _lastRealTime)
		{
			_realDeltaTime = t - _lastRealTime;
			_lastRealTime = t;
		}
	}

	/// <summary>
	/// Records the name set by LoadLevelPreamble through SetPersistentLevelName.
	/// </summary>
	public void CompleteLevel()
	{
		_lastCompletedLevel = GameScenesInterface.PersistentLevelName;
	}

	public void ClearCompletedLevel()
	{
		_lastCompletedLevel = string.Empty;
	}
	
	public void ExitLevel()
	{
	}

	/// <summary>
	/// Raises the loading flags first so everything notified below sees a load in progress.
	/// GameConfiguration.Instance is used without a check, so setup must already exist.
	/// </summary>
	private static void BeforeLoadLevel()
	{
		IsLoadingLevel = true;
		IsUnloadingLevel = true;

		EventLog.Info("Game.BeforeLoadLevel()");

		ResourceLoader.SetBackgroundLoadingPriority(BackgroundLoadingPriorityMode.LoadNextLevel);

		GameConfiguration.Instance.BeforeLoadLevel();

		if (CameraMotor.Instance != null)
		{
			CameraMotor.Instance.FreezeTime = 0;
			CameraMotor.Instance.TargetPositionFreezeTime = 0;
		}

		GameConfiguration.OnLevelLoadStarted();
		GameConfiguration.CameraIsMidSceneTransition = true;

		// The active mode hears that its scene is complete before listeners of before_load_level
		// are told.
		NotifySceneComplete();

		ApplicationEvents.Node.SendStringEvent(BeforeLoadLevelEvent);

		if (GlobalLod.Instance != null)
		{
			GlobalLod.Instance.CleanUp();
		}

		GlobalInputManager.ClearActiveRumble();
	}

	/// <summary>
	/// With forceMode set to an unregistered ID, SetActiveMode leaves ActiveMode null, the error is
	/// logged, and the block below falls back to "normal"; if "normal" is also unregistered the
	/// mode stays null.
	/// </summary>
	public static void CheckForForcedMode()
	{
		try
		{
			string versionValue = null;

			if (ConfigUtility.GetValue("forceMode", ref versionValue) && !String.IsNullOrEmpty(versionValue))
			{
				var mode = Instance.GetMode(versionValue);

				if (mode != ActiveMode)
				{
					Instance.SetActiveMode(versionValue);

					if (ActiveMode == null)
					{
						DebugPlayful.LogError("Failed for force game mode to " + versionValue);
					}
				}
			}

			if (ActiveMode == null)
			{
				Instance.SetActiveMode("normal");
			}
		}
		catch (Exception ex)
		{
			DebugPlayful.LogException(ex);
		}
	}

	/// <summary>
	/// Clears the loading and teleport flags, settles the mode, then notifies listeners; background
	/// loading priority returns to Default last.
	/// </summary>
	public static void AfterLoadLevel()
	{
		IsLoadingLevel = false;
		Teleporting = false;
		EventLog.Info("Game.AfterLoadLevel()");

		CheckForForcedMode();

		UnderwaterAudioReplacement.AfterLevelLoad();

		string callBackSongState = null;

		try
		{
			if (ActiveMode != null)
			{
				ActiveMode.OnLevelStart();

				if (!String.IsNullOrEmpty(ActiveMode.LevelLoadedAudioEvent))
				{
					callBackSongState = ActiveMode.LevelLoadedAudioEvent;
				}
			}
			else
			{
				DebugPlayful.LogError("No active mode");
			}
		}
		catch (Exception ex)
		{
			DebugPlayful.LogException(ex);
		}

		// The mode's level audio event is posted only when a camera motor exists.
		if (CameraMotor.Instance != null && !String.IsNullOrEmpty(callBackSongState))
		{
			PlayfulAudio.PostEvent(callBackSongState, null);
		}

		if (GameHook.Instance != null)
		{
			// Resumes the perf logging paused in LoadLevelPreamble.
			GameHook.Instance.PausePerfLogging(false);
		}

		ApplicationEvents.Node.SendStringEvent(AfterLoadLevelEvent);

		UpdateLevelNameInStats();

		ResourceLoader.SetBackgroundLoadingPriority(BackgroundLoadingPriorityMode.Default);
	}

	public static void UpdateLevelNameInStats()
	{
	}

	/// <summary>
	/// The scene name is resolved before the persistent level name changes, and BeforeLoadLevel
	/// runs last so it sees the new name.
	/// </summary>
	private static string LoadLevelPreamble (string levelName)
	{
		if (GameHook.Instance != null)
		{
			GameHook.Instance.PausePerfLogging(true);
		}

		// Get the scene name
		var sceneName = GameScenesInterface.GetSceneName(levelName);

		GameScenesInterface.SetPersistentLevelName(levelName);

		BeforeLoadLevel();

		return sceneName;
	}

	public static void LoadLevel(string levelName, LoadSceneMode loadMode = LoadSceneMode.Single)
	{
		var sw = new Stopwatch();
		sw.Start();

		var sceneName = LoadLevelPreamble(levelName);
		EventLog.Info("Loading level: {0}", sceneName);

		sceneName = ResourceLoader.LoadSceneBundle(sceneName) ?? sceneName;
		
		// A null bundle result falls back to the name returned from the preamble, and only then
		// to the raw level name.
		UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName ?? levelName, loadMode);

		sw.Stop();
	}

	private static bool _loadLevelAsyncInternalIsRunning = false;

	/// <summary>
	/// A call made while another load is running logs and ends without loading. The flag is cleared
	/// only after the scene is activated and one more frame passes, and AfterLoadLevel runs after
	/// that.
	/// </summary>
	private static IEnumerator LoadLevelAsyncInternal(string levelName, LoadSceneMode loadMode = LoadSceneMode.Single)
	{
		if (_loadLevelAsyncInternalIsRunning)
		{
			DebugPlayful.LogErrorFormat("Ignoring LoadLevelAsyncInternal({0}) since we're already loading a level", levelName);

			yield break;
		}

		_loadLevelAsyncInternalIsRunning = true;

		// The loading screen is shown before assets load; nothing here hides it.
		yield return UiLoadingScreen.Instance.Show();

		yield return GameConfiguration.Instance.LoadAssetsAsyncRoutine();

		yield return StaticCoroutine.Do(LoadSceneAsync(levelName, loadMode));

		yield return null;

		_loadLevelAsyncInternalIsRunning = false;

		AfterLoadLevel();
	}

	/// <summary>
	/// Decides whether the target is a minor scene, one that is only loaded additively on top of
	/// other scenes, then chooses how to clear the current scene before loading it.
	/// </summary>
	private static IEnumerator LoadSceneAsync(string levelName, LoadSceneMode loadMode = LoadSceneMode.Single)
	{
		var actualLevelName = LoadLevelPreamble(levelName);

		EventLog.Info("Loading level async, named: {0}", actualLevelName);

		var isNewSceneMinor = false;

		var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();

		if (worldMapManager != null)
		{
			LevelMeta levelMeta = worldMapManager.GetCachedMetaData(levelName);

			if (levelMeta == null)
			{
				// Without metadata for the requested level, the checkpoint manager's active level
				// is used instead.
				levelMeta = worldMapManager.GetCachedMetaData(CheckpointManager.ActiveLevelName);
			}

			if (levelMeta!=null && levelMeta.LevelInfo!=null && levelMeta.LevelInfo.OptimizationIsMinorScene)
			{
				isNewSceneMinor = true;
			}
		}

		if (isNewSceneMinor)
		{
			// When the minor scene is already active it is loaded with loadMode, Single by
			// default, and is no longer tracked as minor.
			if (SceneManager.GetActiveScene().name == actualLevelName)
			{
				//No need to unload
				yield return LoadSceneAndActivateAsync(actualLevelName, loadMode);
				_isCurrentSceneMinor = false;
			}
			else
			{
				//Minor scenes cant be loaded any other way since they're props from other scenes and dependent on them
				yield return LoadMinorSceneAdditiveAndActivateAsync(actualLevelName);
				_isCurrentSceneMinor = true;
			}
		}
		else
		{
			// The blank scene is loaded when the current scene is not minor and either the target
			// differs from the active scene or it is a listed level being reloaded. For example,
			// reloading "FTON_Arena" while it is active takes this branch because it is listed.
			if (!_isCurrentSceneMinor && (SceneManager.GetActiveScene().name != actualLevelName || (_levelNamesToForceBlankSceneOnReload.Contains(actualLevelName) && SceneManager.GetActiveScene().name == actualLevelName)))
			{
				//Load a blank scene as sort of a cache cleanup step
				var blankSceneLoadMode = SceneManager.GetActiveScene().name == actualLevelName && !_levelNamesToForceBlankSceneOnReload.Contains(actualLevelName) ? 
										  LoadSceneMode.Additive : LoadSceneMode.Single;
				yield return LoadSceneAndActivateAsync(BlankSceneName, blankSceneLoadMode, true);
			}
			else if (SceneManager.GetActiveScene().name == actualLevelName)
			{
				// We're reloading the same scene?  Wow, I hope we're not doing that!
				Scene activeScene = SceneManager.GetActiveScene();
				GameObject[] sceneRoots = activeScene.GetRootGameObjects();
				for (int i = 0; i < sceneRoots.Length; i++)
				{
					UnityEngine.Object.Destroy(sceneRoots[i]);
				}
				GC.Collect();
			}

			//Check if current scene needs hacks, we set the value here so we don't need to make a func call every update
			CurrentSceneNeedsProjectileHacks = false;
			for (var i = 0; i < _scenesForProjectileHack.Length; i++)
			{
				// Checks whether a listed name contains the lowercased target, so "SC_Arena_02"
				// becomes "sc_arena_02" and matches.
				if (_scenesForProjectileHack[i].Contains(actualLevelName.ToLower()))
				{
					CurrentSceneNeedsProjectileHacks = true;
				}
			}

			//Now load the actual scene
			yield return LoadSceneAndActivateAsync(actualLevelName, loadMode);
			_isCurrentSceneMinor = false;
		}
	}

	/// <summary>
	/// Each flag is a substring test on the lowercased level name; the loading-screen flag is set
	/// when any listed fragment appears.
	/// </summary>
	private static void CheckForHackScenes(string actualLevelName)
	{
		IsSceneForIntroCutsceneHack = actualLevelName.ToLowerInvariant().Contains(_sceneForIntroCutsceneHack);
		IsSceneForNoProjectileTelegraphHack = actualLevelName.ToLowerInvariant().Contains(_noProjectileTelegraphScene);
		IsSceneForRemoveEggChildRigidbodyHack = actualLevelName.ToLowerInvariant().Contains(_sceneForRemoveEggChildRigidbodyHack);
		IsSceneForMoveCheckpointPositionHack = actualLevelName.ToLowerInvariant().Contains(_sceneForMoveCheckpointPositionHack);
		IsSceneForQuestPermanenceHack = actualLevelName.ToLowerInvariant().Contains(_sceneForQuestPermanenceHack);
		IsSceneForLoadingScreenWaitHack = false;
		foreach (var sceneNamePart in _scenesForLoadingScreenWait)
		{
			if (actualLevelName.ToLowerInvariant().Contains(sceneNamePart))
			{
				IsSceneForLoadingScreenWaitHack = true;
				break;
			}
		}
	}

	/// <summary>
	/// Before a real load, scene bundles are unloaded except the blank scene and, for unlisted
	/// levels, the target itself, so a listed level reloads from a fresh bundle. The blank-scene
	/// step unloads nothing.
	/// </summary>
	private static IEnumerator LoadSceneAndActivateAsync(string actualLevelName, LoadSceneMode loadMode, bool forBlankSceneHack = false)
	{
		var totalStopwatch = new Stopwatch();
		totalStopwatch.Start();

		//Prepare by unloading unneeded asset bundles
		if (!forBlankSceneHack)
		{
			//don't unload some asset bundles if we're processing a cache cleanup scene switch
			List<string> doNotUnloadBundleNames;
			if (!_levelNamesToForceBlankSceneOnReload.Contains(actualLevelName))
			{
				doNotUnloadBundleNames = new List<string>() { BlankSceneName, actualLevelName };
			}
			else
			{
				doNotUnloadBundleNames = new List<string>() { BlankSceneName };
			}
			ResourceLoader.UnloadAllLoadedSceneAssetBundles(doNotUnloadBundleNames);
		}

		CheckForHackScenes(actualLevelName); //This is super cheap don't worry about it

		var sceneNameOrScenePath = ResourceLoader.LoadSceneBundle(actualLevelName) ?? actualLevelName;

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var op = SceneManager.LoadSceneAsync(sceneNameOrScenePath, loadMode);
		// With activation held back, Unity stops reporting progress at 0.9, which the loop below
		// waits for; audio resumes while the scene is still loading.
		op.allowSceneActivation = false;

		//Resume the audio processing
		if (!forBlankSceneHack && GameConfiguration.Instance != null)
		{
			GameConfiguration.Instance.DoAudioSuspendResume();
		}

		// has the level <= 90% loaded yet
		var loggedLastSeconds = 0;
		while (op.progress < 0.9f)
		{
			var secondsFloor = Mathf.FloorToInt(Time.unscaledTime);

			if (secondsFloor > loggedLastSeconds && secondsFloor % 3 == 0)
			{
				loggedLastSeconds = secondsFloor;
			}

			yield return new WaitForEndOfFrame();
		}

		stopwatch.Stop();

		// Letting activation proceed now completes the load, and isDone turns true once the scene
		// is active.
		op.allowSceneActivation = true;

		while (!op.isDone)
		{
			var secondsFloor = Mathf.FloorToInt(Time.unscaledTime);
			if (secondsFloor > loggedLastSeconds && secondsFloor % 3 == 0)
			{
				loggedLastSeconds = secondsFloor;
			}

			yield return null;
		}

		stopwatch.Stop();

		//if it's a load for blank scene hack, set loaded scene back to active
		if (forBlankSceneHack && loadMode == LoadSceneMode.Additive)
		{
			SceneManager.SetActiveScene(SceneManager.GetSceneByName(actualLevelName));
		}

		// After activation, garbage collection runs on both sides of UnloadUnusedAssets so that
		// objects from the previous scene can be released.
		GC.Collect();
		yield return Resources.UnloadUnusedAssets();
		GC.Collect();

		totalStopwatch.Stop();
	}

	/// <summary>
	/// Destroys the root objects of every loaded scene without unloading the scenes, then loads the
	/// minor scene additively and makes it the active scene.
	/// </summary>
	private static IEnumerator LoadMinorSceneAdditiveAndActivateAsync(string actualLevelName)
	{
		Stopwatch totalStopwatch = new Stopwatch();
		totalStopwatch.Start();
		Stopwatch unloadStopwatch = new Stopwatch();
		unloadStopwatch.Start();

		//destroy all the loaded scenes' root objects manually
		for (int i = SceneManager.sceneCount - 1; i >= 0; --i)
		{
			var scene = SceneManager.GetSceneAt(i);
			var objects = scene.GetRootGameObjects();
			for (int j = objects.Length - 1; j >= 0; --j)
			{
				UnityEngine.Object.Destroy(objects[j]);
			}
		}

		//I think this is just cleanup stuff from destroying all objects
		yield return null;

		List<AsyncOperation> unloadOps = new List<AsyncOperation>(2);

		unloadStopwatch.Stop();

		var sceneNameOrScenePath = ResourceLoader.LoadSceneBundle(actualLevelName) ?? actualLevelName;

		var op = SceneManager.LoadSceneAsync(sceneNameOrScenePath, LoadSceneMode.Additive);

		var loggedLastSeconds = 0;

		while (!op.isDone)
		{
			var secondsFloor = Mathf.FloorToInt(Time.unscaledTime);

			if (secondsFloor > loggedLastSeconds && secondsFloor % 3 == 0)
			{
				loggedLastSeconds = secondsFloor;
			}

			yield return null;
		}

		yield return new WaitForEndOfFrame();

		// The lookup is by scene name, so actualLevelName must match the loaded scene's name, not
		// its path.
		Scene sceneToActivate = SceneManager.GetSceneByName(actualLevelName);
		SceneManager.SetActiveScene(sceneToActivate);

		totalStopwatch.Stop();
	}

	/// <summary>
	/// Like the minor-scene load but leaves existing scenes untouched; the auxiliary scene still
	/// becomes the active scene.
	/// </summary>
	private static IEnumerator LoadAuxSceneAdditiveAndActivateAsync(string actualLevelName)
	{
		Stopwatch totalStopwatch = new Stopwatch();
		totalStopwatch.Start();

		var sceneNameOrScenePath = ResourceLoader.LoadSceneBundle(actualLevelName) ?? actualLevelName;

		var op = SceneManager.LoadSceneAsync(sceneNameOrScenePath, LoadSceneMode.Additive);

		var loggedLastSeconds = 0;
		while (!op.isDone)
		{
			var secondsFloor = Mathf.FloorToInt(Time.unscaledTime);
			if (secondsFloor > loggedLastSeconds && secondsFloor % 3 == 0)
			{
				loggedLastSeconds = secondsFloor;
			}

			yield return null;
		}
		yield return new WaitForEndOfFrame();

		Scene sceneToActivate = SceneManager.GetSceneByName(actualLevelName);
		SceneManager.SetActiveScene(sceneToActivate);

		totalStopwatch.Stop();
	}

	private static bool AreAllAsyncOperationsFinished(List<AsyncOperation> ops)
	{
		for (var i = ops.Count - 1; i >= 0; --i)
		{
			if (!ops[i].isDone)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the scene path for a build index, or null with a logged error when the index is at
	/// or beyond the build-settings count or the lookup finds no path.
	/// </summary>
	private static string LevelIndexToLevelName(int index)
	{
		// Check if the scene path is in the build settings

		if (index >= GameScenesInterface.SceneCountInBuildSettings)
		{
			DebugPlayful.LogErrorFormat("GameScenesInterface doesn't define a scene for buildIndex {0}", index);

			return null;
		}

		var scenePath = GameScenesInterface.GetScenePathByBuildIndex(index);

		if (scenePath == null)
		{
			DebugPlayful.LogErrorFormat("Failed to get scene path for buildIndex {0}", index);

			return null;
		}

		return scenePath;
	}

	/// <summary>
	/// Loads the build index after the current one; past the last index, LevelIndexToLevelName logs
	/// an error and nothing loads.
	/// </summary>
	public static IEnumerator LoadNextLevelAsync()
	{
		// Wait until all the loadable assets are in the cache,
		// since it makes little sense to load the assets for
		// the next level before the current one is finished.

		while (ResourceLoader.IsStillLoadingAllAssets)
		{
			yield return null;
		}

		var loadedLevel = GameScenesInterface.LoadedLevelIndex;

		EventLog.Info("Loading next level after index {0} ({1})", loadedLevel, GameScenesInterface.GetScenePathByBuildIndex(loadedLevel));
		yield return LoadLevelAsync(loadedLevel + 1);

	}

	/// <summary>
	/// Passes the scene path to LoadLevel as its level name.
	/// </summary>
	public static void LoadLevel(int index)
	{
		var scenePath = LevelIndexToLevelName(index);

		if (scenePath == null)
		{
			return;
		}

		// Load the scene from the path
		EventLog.Info("Loading level index {0} ({1})", index, scenePath);
		LoadLevel(scenePath);
	}

	public static IEnumerator LoadLevelAsync(int index)
	{
		var scenePath = LevelIndexToLevelName(index);

		if (scenePath == null)
		{
			yield break;
		}

		// Load the scene from the path
		yield return StaticCoroutine.Do(LoadLevelAsyncInternal(scenePath));
	}

	public static IEnumerator LoadLevelAsync(string sceneName)
	{
		yield return StaticCoroutine.Do(LoadLevelAsyncInternal(sceneName));
	}

	public static IEnumerator LoadAuxSceneAdditiveAsync(string sceneName)
	{
		yield return StaticCoroutine.Do(LoadAuxSceneAdditiveAndActivateAsync(sceneName));
	}

	public static IEnumerator UnloadAuxSceneAsync(string sceneName)
	{
		AsyncOperation op = SceneManager.UnloadSceneAsync(sceneName);
		while (!op.isDone)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Lives are never lost when the demo config flag is set; with no active mode they are lost.
	/// </summary>
	public static bool ShouldPlayerLoseLives()
	{
		return !ConfigUtility.IsBoolSet("demo")
		       && (ActiveMode == null || ActiveMode.CanLoseLifeOnPlayerDeath());
	}

	public static void UserChangedDuringLoading()
	{
		_userChangedDuringLoading = true;
	}

	public static bool CheckUserChangedDuringLoading()
	{
		var noCallBackOnLogout = false;

		if (noCallBackOnLogout)
		{
			return false;
		}

		// The && binds tighter, so this fires when the user changed during loading, or when nobody
		// is logged in while a player exists.
		if (_userChangedDuringLoading
		    || !UserStateManager.IsUserLoggedIn() && PlayerController.Instance != null)
		{
			_userChangedDuringLoading = false;

			DebugPlayful.LogError("Loading TitleScreen For User Changed");

			// Runs LoadSceneAsync directly, which skips the loading screen, the concurrent-load
			// guard and AfterLoadLevel.
			StaticCoroutine.Do(LoadSceneAsync("TitleScreen"));

			return true;
		}

		return false;
	}
}
