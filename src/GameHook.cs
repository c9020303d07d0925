/*
 * Runs the game's top-level loop and scene transitions from one MonoBehaviour singleton. Awake
 * registers the instance and initializes Game; the first all-scenes-loaded callback runs the
 * one-time Initialize coroutine, and later callbacks only call Game.AfterLoadLevel. Load requests
 * start their coroutines only when no load is running, and LoadNextScene handles fades, the death
 * screen, record saving and checkpoints before it loads the level asynchronously. Update applies
 * the cursor state, handles exit and pause input, advances the game and play time, and takes
 * screenshots. A controller disconnect freezes time, cinematics, video and audio until its
 * dialogue closes.
 */
using Playful.Unity.Debug;
using Playful.Unity.Config;
using Playful.Unity.Audio;
using Playful.Unity.Bink;
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using Playful.Unity.Utility;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Camera;
using UnityEngine.SceneManagement;
using Playful.SuperLucky.QuestSystem;
using Playful.SuperLucky.WorldMap;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.UserManagement;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Utilities;

public partial class GameHook : MonoBehaviour {
	/// <summary>
	/// Gives the reason for a load. LoadNextScene treats Reload and LifeLost as resets, and each
	/// value leads to its own save and checkpoint branch after the fade.
	/// </summary>
	public enum LoadType
	{
		Progress,
		Reload,
		LifeLost,
		HubTransition,
		Start
	}


	/// <summary>
	/// Awake sets this from the first GameHook, and any later duplicate destroys itself.
	/// </summary>
	public static GameHook Instance { get; protected set; }

	public const string MetaMapLevel = "HubLuckysHouse";
	public const string ScoreScreenLevel = "RewardSequence";

	public const string MetaMapSound = "Metamap_Transition";

	public const float DefaultDemoTime = 30;
	public static int StartSceneIndex { get; private set; }
	public bool IsStarted { get; private set; }
	public bool ShouldExit;
	public float ExtraWaitOnDemoReload;
	
	/// <summary>
	/// Static so callers need no Instance check; it reads false when no hook exists.
	/// </summary>
	public static bool ReloadingLevel
	{
		get
		{
			if (Instance != null) {
				return Instance._reloadingLevel;
			}
			return false;
		}
	}

	/// <summary>
	/// Set by NotifyTransitionToLevel and cleared only at the end of LoadNextScene, once the new
	/// scene reports ready. While it is set, the pause menu can't open.
	/// </summary>
	public bool TransitioningTolevel
	{
		get
		{
			if (Instance != null) {
				return Instance._transitioningToLevel;
			}
			return false;
		}
	}

	/// <summary>
	/// Creates the prefab lazily on first access. _triedForScreen keeps a failed attempt from being
	/// retried, so later reads return null. The two errors tell a prefab without the component
	/// apart from a prefab that couldn't be created.
	/// </summary>
	public UIDeathScreen DeathScreen {
		get {
			if (_deathScreen == null && !_triedForScreen) {
				_triedForScreen = true;
				var deathScreenGo = GameDB.CreatePrefab ("UI/UIDeathScreen", Vector3.zero);
				if (deathScreenGo != null) {
					_deathScreen = deathScreenGo.GetComponent<UIDeathScreen> ();
				}
				if (_deathScreen != null) {
					_deathScreen.StartIfNotStarted ();
				} 
				else {
					if (deathScreenGo != null) {
						DebugPlayful.LogError("UIDeathScreen component does not exist no UIDeathScreen prefab!");
					}
					else {
						DebugPlayful.LogError("UI/UIDeathScreen does not exist. Maybe trying to call before asset bundle is loaded?");
					}
				}
			}
			return _deathScreen;
		}
	}

	/// <summary>
	/// Play time added up in Update, only while neither the pause screen nor the controller-missing
	/// screen is held, with each frame's step capped at one second.
	/// </summary>
	public float CurrentTime { get; private set; }
    public LoadType LastLoadType { get { return _lastLoadType; } }

    public Vector2 CursorTopLeftOffset = Vector2.zero;

	Game _game;
	bool _lookingThroughTheEyes = false;
	bool _exitingGame = false;

    PerfLogger mPerfLogger;

	[SerializeField] private CameraZone _characterEyeZone;

	bool _reloadingLevel = false;
    bool _transitioningToLevel = false;
	GameObject _pauseScreen;
	GameObject _controllerMissingScreen;
	UIDeathScreen _deathScreen;
    bool _triedForScreen = false;
    LoadType _lastLoadType;
    public bool LastLoadWasReset;
	float _lastTimePaused;

	public PlayerSpawnPoint.SpawnPointDirection SpawnPointDirection { get; set; }
    bool _checkForControllerDisconnectAfterLoad = false;

	/// <summary>
	/// The cursor counts as visible while any component holds a lock through
	/// SetFullscreenCursorVisibility. The callback only records the wanted state, and Update
	/// applies it each frame.
	/// </summary>
	private static ExistenceLock _cursorVisibilityLock = new ExistenceLock(OnCursorVisibilityLockStateChanged);
	private static bool _desiredCursorVisible = false;
	private static CursorLockMode _desiredCursorLockMode = CursorLockMode.None;
	public Texture2D MouseCursorTexture;

	/// <summary>
	/// Returns the screen's coroutine so LoadNextScene can yield until the state change ends. With
	/// no screen it returns null, and yielding null only waits one frame.
	/// </summary>
	Coroutine SetDeathScreenState(DeathScreenState state) {
		if (DeathScreen != null) {
			return DeathScreen.SetState (state);
		}
		return null;
	}

    public void NotifyTransitionToLevel() {
        _transitioningToLevel = true;
    }

	public void ResetCurrentTime() {
		CurrentTime = 0f;
	}

	private void OnApplicationQuit() {
		// Ensure the cursor isn't hidden when we exit the game
		Cursor.visible = true;
	}

	/// <summary>
	/// StartSceneIndex is recorded before the duplicate check, so a duplicate hook also overwrites
	/// it before destroying itself.
	/// </summary>
	void Awake() {		
		GameConfiguration.OnAllScenesLoaded +=  OnAllScenesLoaded;
		StartSceneIndex = GameScenesInterface.LoadedLevelIndex;
		if (Instance != null) {
			DebugPlayful.LogError( "duplicate GameHook instance" );
			DestroyImmediate(gameObject);
			return;
		}
		Effect.EnsureInstance();
		Instance = this;
        if (PersistentSettings.Instance != null)
        {
            // Persisted settings are applied before Game.Init, so the game initializes with them
            // in effect.
            PersistentSettings.Instance.ApplySettings();
        }
		_game = Game.Instance;
		_game.Init ();
	}

	/// <summary>
	/// Unsubscribes so a destroyed hook no longer receives scene-load callbacks, then makes the
	/// game leave its level.
	/// </summary>
	void OnDestroy () {
		GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
		if (_game != null) {
			_game.ExitLevel();
		}
	}

    /// <summary>
    /// Renders the main camera into an offscreen screen-sized texture with a 24-bit depth buffer,
    /// reads it back, encodes it as PNG and writes it to the desktop under a timestamped name.
    /// </summary>
    public static void TakeScreenshot()
    {
        int w = Screen.width;
        int h = Screen.height;

        float aspect = (float)w / h;
        // The name is built from the local date and time. Slashes, backslashes and colons become
        // dots so the string is usable as a file name.
        string imageName = "LT2_Screenshot_" + DateTime.Now.ToShortDateString() + "." + DateTime.Now.ToLongTimeString() + ".png";
        imageName = imageName.Replace('/', '.');
        imageName = imageName.Replace('\\', '.');
        imageName = imageName.Replace(':', '.');

        // One unit above the player, or four units ahead of the camera when there is no player;
        // passed to Score.Show with the file name.
        Vector3 focusPoint = PlayerController.Instance != null ? PlayerController.Instance.transform.position + Vector3.up : CameraMotor.Instance.transform.position + CameraMotor.Instance.transform.forward * 4.0f;

        RenderTexture renderTexture = new RenderTexture(w, h, 24);
        UnityEngine.Camera camera = null;
        if (camera != null)
        {
            UnityEngine.Camera[] cameras = UnityEngine.Object.FindObjectsOfType<UnityEngine.Camera>();
            if (cameras.Length == 0)
            {
                return;
            }

            List<UnityEngine.Camera> depthSortedCameras = new List<UnityEngine.Camera>(cameras);
            depthSortedCameras.Sort(delegate(UnityEngine.Camera a, UnityEngine.Camera b)
            {
                return a.depth.CompareTo(b.depth);
            });

            camera.enabled = false;
            for (int i = 0; i < depthSortedCameras.Count; ++i)
            {
                UnityEngine.Camera screenshotSource = depthSortedCameras[i];
                if (!screenshotSource.enabled)
                {
                    continue;
                }

                if (screenshotSource.targetTexture != null)
                {
                    continue;
                }

                camera.CopyFrom(screenshotSource);
                camera.targetTexture = renderTexture;
                camera.transform.position = screenshotSource.transform.position;
                camera.transform.rotation = screenshotSource.transform.rotation;
                camera.aspect = aspect;
                camera.Render();
            }
        }
        else
        {
            // The main camera draws into the texture for this one render. Its target is reset to
            // null afterwards so it draws to the screen again.
            UnityEngine.Camera.main.targetTexture = renderTexture;
            UnityEngine.Camera.main.Render();
        }

        // ReadPixels reads from RenderTexture.active, so the capture texture is swapped in for the
        // read and the previous one is restored.
        RenderTexture previousRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;
        Texture2D screenShot = new Texture2D(renderTexture.width, renderTexture.height);
        screenShot.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        byte[] result = screenShot.EncodeToPNG();
        RenderTexture.active = previousRenderTexture;

        if (camera != null)
        {
            Destroy(camera.gameObject);
        }
        else {
            UnityEngine.Camera.main.targetTexture = null;
        }

        DestroyImmediate(renderTexture);

        Score.Show(imageName, focusPoint, true);
        string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + (@"/");
        System.IO.File.WriteAllBytes(desktopPath + imageName, result);
	}

	/// <summary>
	/// The first callback after startup runs the one-time setup, and every later one only finishes
	/// the level load.
	/// </summary>
	void OnAllScenesLoaded() {
		if(!IsStarted) { 
			StartCoroutine(Initialize()); 
		} else {
			Game.AfterLoadLevel();
		}
	}

	

	/// <summary>
	/// One-time setup: it finishes the first level load, listens for controller disconnects, and
	/// sets up the demo timer, the perf logger, the min-spec warning and the VR camera gain.
	/// </summary>
	IEnumerator Initialize() {
		Game.AfterLoadLevel();
		IsStarted = true;

		ApplicationEvents.Node.RegisterEventHandler<UserControllerDisconnected>(OnControllerDisconnected);

	    if (ConfigUtility.IsBoolSet("timedDemo")) {
	        float waitTime = DefaultDemoTime;
	        float fadeDuration = 0.75f;
	        ConfigUtility.GetValue<float>("timedDemoFadeDuration",ref fadeDuration);
	        ConfigUtility.GetValue<float>("demoTime",ref waitTime);

	        // The exit is scheduled one fade length early. With the defaults, 30 - 0.75 gives an
	        // exit call at 29.25 seconds. The realtime wait in ExitAfterDemoTime is not stretched
	        // by time scale.
	        StartCoroutine(ExitAfterDemoTime(waitTime-fadeDuration));
			
		}

		if (ConfigUtility.IsBoolSet("perfLogger")) {
			mPerfLogger = HelperFunctions.EnsureComponent<PerfLogger>(gameObject);
		}

        if (!GraphicsSettings.ValidateCurrentMachineMeetsMinSpec())
        {
            UIMessage.Show("Warning", "Your machine\ndoes not meet\nthe min spec\nfor running\nthis game.");
        }

		if (GameConfiguration.InVrCameraMode()) {
			// Waits frame by frame until the camera motor is ready and the VR camera has active
			// settings, then copies the saved gain proportion into them.
			while( CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo || CameraManager.Instance.GetVrCamera() == null || CameraManager.Instance.GetVrCamera().VrCameraActiveSettings == null) {
				yield return null;
			}
			CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.GainCameraProportion = PersistentSettings.Instance.CameraGainProportion;
		}
    }

	private IEnumerator ExitAfterDemoTime(float delay) {
		yield return new WaitForSecondsRealtime(delay);
		ExitGame();
	}

	/// <summary>
	/// Loads the scene one build index later by name; from index 4 it loads the scene at build
	/// index 5.
	/// </summary>
	public void LoadNextLevel(LoadType loadType) {
		int sceneIndex = GameScenesInterface.LoadedLevelIndex;
		string nextSceneName = GameScenesInterface.GetSceneNameFromScenePath(GameScenesInterface.GetScenePathByBuildIndex(sceneIndex + 1));
		EventLog.Info( "Loading next level after index {0} ({1})", sceneIndex, nextSceneName );
		LoadScene( nextSceneName, loadType );
	}

	/// <summary>
	/// The quest reload flag is set even when a running load makes this request do nothing else.
	/// </summary>
	public void LoadScene(string newSceneName, LoadType loadType = LoadType.Progress) {

		if( loadType == LoadType.HubTransition ) {
			QuestManager.Instance.ShouldReloadQuests = true;    // Flag reload since inventory may have changed
		}

		if( !_reloadingLevel ) {
			StartCoroutine(LoadNextScene(newSceneName, loadType));
		}
	}

	public void LoadMetamap(bool fromGameOver = false) {
		if( !_reloadingLevel) {
			StartCoroutine(DoMetamapLevelLoad(fromGameOver));
		}
	}

	public void LoadScoreScreen(string nextLevel = null) {
		if( !_reloadingLevel ) {
			StartCoroutine(DoScoreScreenLoad(nextLevel));
		}
	}

	/// <summary>
	/// _exitingGame is never cleared, so the exit routine starts at most once.
	/// </summary>
	public void ExitGame() {
		if(_exitingGame) {
			return;
		}
		_exitingGame = true;
		StartCoroutine(ExitRoutine());
	}

	/// <summary>
	/// StopAllCoroutines stops every coroutine this hook started, not only the load, such as the
	/// demo timer or a pending FinishUnpausing.
	/// </summary>
	public void CancelLevelLoad() {
        if (_reloadingLevel)
        {
            _reloadingLevel = false;
            StopAllCoroutines();
            // The stopped load may hold the fade out; releasing it keeps the screen from staying dark.
            GlobalFadeController.ReleaseFadeOutFireAndForget(this);
            SetDeathScreenState(DeathScreenState.Hidden);
        }
    }

	public bool NeedsCheckpointHack { get; private set; }

	/// <summary>
	/// Runs a whole transition: camera and pool reset, fade or death screen, record and checkpoint
	/// updates, the per-type save, then the async load and a wait until the scene is ready.
	/// </summary>
	IEnumerator LoadNextScene(string newSceneName, LoadType loadType) {
		_reloadingLevel = true;

		_lastLoadType = loadType;
		bool isReset = loadType == LoadType.Reload || loadType == LoadType.LifeLost;
		LastLoadWasReset = isReset;
	    // The death screen is used only for a lost life when Game says lives are being lost. Every
	    // other load fades out at once.
	    bool showDeathScreen = loadType == LoadType.LifeLost && Game.ShouldPlayerLoseLives();

		if( CameraMotor.Instance != null ) {
			CameraMotor.Instance.Reset();
		}

		if(PrefabPooler.Instance != null) {
			PrefabPooler.Instance.CleanUpPools();
		}

		if( !showDeathScreen ) {
			PlayfulAudio.PostEvent("Level_Transition_Fade_Out");
			PlayfulAudio.PostEvent("Level_Transition");
		    // When the bootstrapper scene is loaded, this waits on no fade and goes straight on.
		    bool isBootstrapperLoad = SceneManager.GetSceneByName("BootstrapperHeavyLifting").IsValid();
            if(!isBootstrapperLoad) { 
                yield return GlobalFadeController.RequestFadeOut(this);
            }



			// Must set the map node information before the fade is complete because if it completes before that's set, the blue color basecoat is possibly wrong for a single frame
			var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>() as WorldMapManager;
			if (worldMapManager != null && loadType == LoadType.HubTransition && worldMapManager.GetCurrentLevelInfo().IsBoss) {
				UiLoadingScreen.Instance.CurrentHubTransitionLevelName = newSceneName;
			}
		}

		if( isReset ) {
            if (showDeathScreen) {
			    yield return SetDeathScreenState(loadType == LoadType.Reload ?  DeathScreenState.Reloading : DeathScreenState.Dying);
            }

			if(!GameConfiguration.IsInHub) {
				CheckpointManager.ClearTemporaryStates();
			}

            // A reset without the death screen waits one real second before continuing.
            if (!showDeathScreen) {
                yield return new WaitForSecondsRealtime(1.0f);

            }
		}


		// Progress loads record the level being left, count a play of the new level, save records,
		// store temporary checkpoint state and load the new level's save data.
		if( !isReset && loadType == LoadType.Progress ) {
			if( !string.Equals(newSceneName, GameScenesInterface.PersistentLevelName) ) {
				CheckpointManager.PreviousLevel = GameScenesInterface.PersistentLevelName;
			}

			SuperLuckyRecordManager.Instance.IncrementTimesPlayed(newSceneName);
			SuperLuckyRecordManager.Instance.SerializeModifiedElements();

			CheckpointManager.StoreTemporaryStatesAndClearInstances();
			CheckpointManager.LoadSaveData(newSceneName);
		}

		// Must be cleared after the record increment above
		if (isReset)
		{
			PlayerController.OverrideRespawnEvent = null;
			CheckpointManager.ClearExitPosition(newSceneName);	// clear exit position on reloads and deaths
		}

        // On the death path the fade comes only after the dying state finishes, and the screen is
        // hidden behind the fade.
        if (showDeathScreen)
        {
            PlayfulAudio.PostEvent("Level_Transition_Fade_Out");
            PlayfulAudio.PostEvent("Level_Transition");
            yield return GlobalFadeController.RequestFadeOut(this);
            yield return SetDeathScreenState(DeathScreenState.Hidden);
        }

        // Cleared before the async load starts, so new load requests are accepted again while the
        // scene itself is still loading.
        _reloadingLevel = false;

        if (SuperLuckyRecordManager.Instance != null) {
            SuperLuckyRecordManager.Instance.SerializeModifiedElements();
        }

		// Start counts a play for the level and the profile, saves, and clears the level's
		// checkpoints. HubTransition unlocks any level achievement, records the last hub visited,
		// saves and clears checkpoints. LifeLost outside a hub clears checkpoint permanence.
		// Reload saves only in a hub, then clears checkpoints.
		if( loadType == LoadType.Start ) {
			if (SuperLuckyRecordManager.Instance != null) {
				SuperLuckyRecordManager.Instance.IncrementTimesPlayed(newSceneName);
				SuperLuckyRecordManager.Instance.ProfileStats.TimesPlayed.Increment();
				SuperLuckyRecordManager.Instance.SerializeModifiedElements();
				SuperLuckyRecordManager.Instance.SaveEndOfLevel();
			}

			CheckpointManager.Clear(newSceneName);
		} else if( loadType == LoadType.HubTransition ) {
			TryUnlockAchievement();

			if (SuperLuckyRecordManager.Instance != null) {
				if (GameConfiguration.IsHubScene(newSceneName)) {
					SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.SetValue(newSceneName);
				}
				SuperLuckyRecordManager.Instance.SaveEndOfLevel();
			}
			
			CheckpointManager.Clear(newSceneName);
		} else if (loadType == LoadType.LifeLost) {
            if (SuperLuckyRecordManager.Instance != null && !GameConfiguration.IsInHub ) {
				SuperLuckyRecordManager.Instance.ClearCheckpointPermanence();
            }
		} else if (loadType == LoadType.Reload) {
			if(GameConfiguration.IsInHub) {
				SuperLuckyRecordManager.Instance.SaveEndOfLevel();
			}
			CheckpointManager.Clear(newSceneName);
		}


		// Dimming will reenable, so kill that

		GlobalFadeController.ReleaseFadeOutFireAndForget(this);

		// True during the load only for Progress and Start loads, and reset to false once the
		// scene is ready.
		NeedsCheckpointHack = !isReset && loadType != LoadType.HubTransition;

		yield return StartCoroutine( Game.LoadLevelAsync( newSceneName ) );
        
        // LoadLevelAsync can finish before the scene marks itself ready, so this polls each frame.
        while (!GameConfiguration.Instance.IsSceneActiveAndReady)	// Wait for the MarkIsSceneReady function, this might not be hit till later than the yield return above
        {
            yield return null;
        }

		NeedsCheckpointHack = false;

        _transitioningToLevel = false;

		Game.UpdateLevelNameInStats();
	}

	/// <summary>
	/// Looks up the level named by CheckpointManager.ActiveLevelName, read before the new scene
	/// loads. It unlocks only when both services resolve and the level's achievement differs from
	/// the enum's default value.
	/// </summary>
	private void TryUnlockAchievement() {
		IWorldMapManager worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
		IAchievementHandler achievementHandler = TypeRegistry.Resolve<IAchievementHandler>();

		if (worldMapManager != null && achievementHandler != null) {
			string levelName = CheckpointManager.ActiveLevelName;

			LevelInfo levelInfo = worldMapManager.GetLevelInfo(levelName);
			if (levelInfo != null && levelInfo.AchievementToUnlockOnCompletion != default(AchievementTable.Achievements)) {
				string achievementId = AchievementTable.AchievementIdToString(levelInfo.AchievementToUnlockOnCompletion);
				achievementHandler.UnlockAchievement(achievementId);
			}
		}

	}

    /// <summary>
    /// Synchronous single-mode load that bypasses the coroutine. It clears the reload flag and all
    /// checkpoints, then destroys the CheckpointManager object.
    /// </summary>
    public static void LoadNextScene( string targetLevel ) {		
		if(Instance != null) {
			Instance._reloadingLevel = false;
		}

		CheckpointManager.Clear(null);
		Game.LoadLevel(targetLevel, LoadSceneMode.Single);
		Destroy(CheckpointManager.Instance.gameObject);
	}

	/// <summary>
	/// Waits until the time modifier added on disconnect is no longer valid. It then restores
	/// Cinemachine to its IsCinemachineActive state, unpauses Bink videos and resumes audio.
	/// </summary>
	private IEnumerator FinishUnpausing(ITimeModifier timeModifier) {
		yield return new WaitUntil(() => {
			return !timeModifier.IsValid;
		});

		// Re-enable cinemachine if active and if we are not disabled for some other reason
		if( CameraManager.Instance != null && CameraManager.Instance.CinemachineBrain != null ) {
			CameraManager.Instance.CinemachineBrain.enabled = CameraManager.Instance.IsCinemachineActive;
		}


		BinkUnity.PauseAllBinks(false);

		if( PlayfulAudioEngine.Instance != null ) {
			PlayfulAudioEngine.Instance.ResumeEngine();
		}
	}

	/// <summary>
	/// Does nothing while a dialogue is already showing. During a level load, or with no player, it
	/// only sets a flag, and CheckForControllerDisconnectAfterLoad raises the event again later.
	/// </summary>
	private void OnControllerDisconnected(UserControllerDisconnected e) {
		if (UiDialogueBox.IsDialogueActive()) { return; }

		if (Game.IsLoadingLevel || PlayerController.Instance == null) {
			_checkForControllerDisconnectAfterLoad = true;
			return;
		}

        UiDialogueBox.ShowDialogue("controller_disconnect", "generic_confirm", OnControllerDisconnectConfirm);

		if( CameraManager.Instance != null && CameraManager.Instance.CinemachineBrain != null ) {
#pragma warning disable 618
			CameraManager.Instance.CinemachineBrain.Pause();
#pragma warning restore 618
		}

		BinkUnity.PauseAllBinks(true);

		if( PlayfulAudioEngine.Instance != null ) {
			PlayfulAudioEngine.Instance.SuspendEngine(false);
		}

		// Adds a time modifier returning zero, with UiDialogueBox.IsDialogueActive as its last
		// argument. FinishUnpausing waits on this modifier's validity.
		ITimeModifier timeModifier = TimeController.AddModifier(this, () => 0.0f, -1001, UiDialogueBox.IsDialogueActive);

		StartCoroutine(FinishUnpausing(timeModifier));


	}

	private void OnControllerDisconnectConfirm() {
		IUserManager userManager = TypeRegistry.Resolve<IUserManager>();
		userManager.DetermineCurrentDevice();
	}

	public void CheckForControllerDisconnectAfterLoad() {
		if (_checkForControllerDisconnectAfterLoad) {
			_checkForControllerDisconnectAfterLoad = false;
			// Raises the deferred disconnect event so OnControllerDisconnected handles it now that
			// the level is loaded.
			ApplicationEvents.SendEventThreadSafe(new UserControllerDisconnected());
		}
	}

	void Update() {
		// Cursor and shader time updates come before the reload check, so they keep running during
		// loads. The cursor stays hidden whenever a gamepad was the last device used.
		_cursorVisibilityLock.CheckLocks();
		Cursor.lockState = _desiredCursorLockMode;
		Cursor.visible = !PlayerInputManager.WasGamepadLastDeviceUsed && _desiredCursorVisible;
		Shader.SetGlobalFloat("_UnscaledTime", Time.unscaledTime);

		if (_reloadingLevel) { return; }
        if (ConfigUtility.IsBoolSet ("demo") || ConfigUtility.IsBoolSet("exitOnEscape")) {
			if(Input.GetKeyDown(KeyCode.Escape)) {
				ShouldExit = true;
			}
		}

        // ShouldExit is public, so other code can request the exit. It is consumed once, and the
        // restartInsteadOfExit config loads the metamap instead of quitting.
        if (ShouldExit) {
            ShouldExit = false;
			if (ConfigUtility.IsBoolSet("restartInsteadOfExit"))
			{
				LoadMetamap();
			} else {
				ExitGame();
			}
        }

		if( UIInputManager.ShowMenu.WasPressed ) {
			if (_pauseScreen != null) {	// Menu is active
				// Recording the close time here, together with the half-second check below, keeps
				// the press that closes the menu from reopening it.
				_lastTimePaused = Time.time;	// We are about to exit the menu so we mark the last exit time for this frame
			}

			// The menu opens only for a living player at least one second after spawning, with the
			// simulation running, no level transition, no dialogue and no cutscene.
			if( PlayerController.Instance != null && !PlayerController.Instance.IsDead && Time.time > PlayerController.Instance.LastSpawn + 1.0f && !Game.IsSimulationStopped 
				&& Time.time > _lastTimePaused + 0.5f
				&& !_transitioningToLevel
				&& !UiDialogueBox.IsDialogueActive()

				//there are several places in the game that flat out do the same thing to determine whether the pause menu should be triggered
				//i believe this is the reason why we do the same check despite all these conditionals here
				&& !CutsceneSequence.HasActiveCutscene)
			{
				if( UIScreenCostume.Instance == null || !UIScreenCostume.Instance.gameObject.activeInHierarchy )
				{
					if( DialogueManager.Instance == null || !DialogueManager.Instance.DialogueShown )
					{
						if ( !GlobalFadeController.IsFadedOut && !GlobalFadeController.IsPartiallyFadedOut )	//This prevents the pause menu from starting when on the map
						{
							// A menu already open, or a UIPauseScreen found in the scene, prevents
							// a second one.
							if( _pauseScreen == null && FindObjectOfType<UIPauseScreen>() == null) {
								GlobalInputManager.StopManualVibrationActiveDevice();
								Vector3 spawnPosition;
								if( PlayerController.Instance != null ) {
									spawnPosition = PlayerController.Instance.transform.position;
								} else if( CameraMotor.Instance != null ) {
									spawnPosition = CameraMotor.Instance.transform.position + CameraMotor.Instance.transform.forward*10;
								} else {
									spawnPosition = Vector3.zero;
									DebugPlayful.LogError("SPAWN POSITION IS ZERO NO PLAYERCONTROLLER OR MOTOR");						
								}
								if( CameraMotor.Instance != null ) {
									spawnPosition.y = CameraMotor.Instance.transform.position.y;
								}

								if (GameConfiguration.Instance.IsDemo) {
									return;
								}

								_pauseScreen = GameDB.CreatePrefab("UI/UIPawsMenu", new Vector3(0,200,-100));
							}
						}
					}
				}
			}
		}

		// DelayedWork runs only while there is no UIPauseScreen and the simulation isn't stopped.
		bool paused = UIPauseScreen.Instance == null && !Game.IsSimulationStopped;

		DelayedWork.SetEnabled( paused ) ;

		_game.OnUpdate();

		if (_pauseScreen == null && _controllerMissingScreen == null)
		{
			// The one-second cap keeps a long hitch from adding more than a second to play time.
			CurrentTime += Mathf.Min(Game.SystemDeltaTime, 1.0f);
		}

		if (GameConfiguration.AllowScreenshots()) {
			if(GlobalInputManager.DPadRight.WasPressed || Input.GetKeyDown(KeyCode.F12)) {
				TakeScreenshot();
			}
		}

	} // Update
		
	public void PausePerfLogging(bool pause) {
		if(mPerfLogger == null) {
			return;
		}

		mPerfLogger.PauseLogging(pause);			
	}

	/// <summary>
	/// Each component adds or removes its own lock, and the cursor is visible while any lock is
	/// held.
	/// </summary>
	public static void SetFullscreenCursorVisibility(Component requestingComponent, bool visible) {
		if (visible) {
			_cursorVisibilityLock.AddLock(requestingComponent);
		} else {
			_cursorVisibilityLock.RemoveLock(requestingComponent);
		}
	}

	/// <summary>
	/// A visible cursor is unlocked and a hidden one is locked. In fullscreen the mode is always
	/// Confined, whatever the visibility.
	/// </summary>
	private static void OnCursorVisibilityLockStateChanged(bool isVisible) {
		_desiredCursorVisible = isVisible;
		_desiredCursorLockMode = _desiredCursorVisible ? CursorLockMode.None : CursorLockMode.Locked;
		if (Screen.fullScreen) {
			_desiredCursorLockMode = CursorLockMode.Confined;
		}
	}
}
