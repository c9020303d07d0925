using System;
using System.Collections;
using Cinemachine;
using Playful.Unity.Audio;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Config;
using Playful.Unity.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Playful.SuperLucky.Config
{
    /// <summary>
    /// Attach this component to the scene to dictate the level's settings.
    /// This component will regularly be accessed to determine things about the level.
    /// </summary>
    public class LevelSettings : MonoBehaviour
    {
        /// <summary>
        /// The inspector value can be replaced at runtime; read TypeOfLevel, not _levelType.
        /// </summary>
        public enum LevelType
        {
            Normal,
            Hub,
            Runner,
            SideScrolling,
            Underwater,
            Arena,
            Boss,
            Puzzle,
            Marble,
            HubTable
        }

        public enum LevelClipPlaneType : int
        {
            Fog = 0,
            Value = 1
        }

        public enum LevelFXType
        {
            Default,
            Tron,
            Juicy,
            Sand
        }

        public Camera.FlatScreenCameraSettings DefaultFlatScreenCameraSettings;
        public VrCameraSettings DefaultVrCameraSettings;

        [Tooltip("Disables score from enemies killed when enabled.")]
        public bool DisableScoring;

        public LevelClipPlaneType ClipPlaneType = LevelClipPlaneType.Fog;

        public float FarClipPlane = 250f;

        public float NearClipPlane = 0.3f;

        public bool DisableLevelStartHeadLook;

        public bool UseXzInputAxisLock = false;
        public Vector2 XzInputAxisLock = Vector2.zero;

        public bool UseAutomatedXzInput;
        public Vector2 AutomatedXzInput = Vector2.zero;

        public bool UseCinemachineCamera;
        public bool NoInputCinemachine;

        public float MinListenerFollowDistance = 2;
        public float MaxListenerFollowDistance = 30;
        [Range(0, 100)] public float ListenerFollowDistancePercentage = 100;
        public float ListenerOffsetDistanceRunner = 7f;

        public string PlayEffectOnPause;
        public string PlayEffectOnUnpause;

        [SerializeField] private float _deathY = -30.0f;

        [SerializeField] private bool _killPlayerOnDeathFall = false;

        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        [Tooltip("Trigger to send when the player death falls, but doens't die.")]
        private string _triggerToSendOnFall = "PlayerDeathFallTrigger";

        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, false)]
        [Tooltip("Initiate death fall sequence when this trigger is received.")]
        private string _initiateDeathFallSequence = "InitiateDeathFallSequence";

        [SerializeField] private float _ceilingY = 120f;

        [SerializeField] private LevelType _levelType;
        /// <summary>
        /// Set in Awake: a copy of _levelType, forced to Hub when the persistent level is a hub
        /// scene.
        /// </summary>
        private LevelType _correctedLevelType;

        [SerializeField] private Transform _overrideTargetTransform;

        [SerializeField] private GraphicsSettings.SSAOQuality _ssaoSetting = GraphicsSettings.SSAOQuality.High;

        [SerializeField] private int _projectilePoolDefaultSize = 10;
        [SerializeField] private int _projectilPoolGrowSize = 5;

        [SerializeField] private LevelFXType _levelFxType;
        [SerializeField] private string _waveAnimTriggerOverride;

        public bool ForceLegacyCamera;

        /// <summary>
        /// If true, level will use this camera restriction form.
        /// </summary>
        [Tooltip("Turn this OFF once the level has had a Fade Association pass")]
        public bool CameraCollidesWithDefault = true;

        /// <summary>
        /// true, if level will spatialize to the perspective of the camera.
        /// Use a per-component flag when necessary.
        /// </summary>
        public bool UseEnvironmentAwareAudio = true;

        public int NumDecalUpdatesPerFrame = -1;

        [SerializeField] [Tooltip("The custom blends used in this level.")]
        private CinemachineBlenderSettings _customBlends;

        private CinemachineBrain _brain;

        public LevelType TypeOfLevel => _correctedLevelType;

        public bool InSideScrollLevel => TypeOfLevel == LevelType.SideScrolling || TypeOfLevel == LevelType.Runner;

        public float DeathY
        {
            get { return _deathY; }
            set { _deathY = value; }
        }

        public bool KillPlayerOnDeathFall
        {
            get { return _killPlayerOnDeathFall; }
        }

        public string TriggerToSendOnDeathFall
        {
            get { return _triggerToSendOnFall; }
        }

        public string InitiateDeathFallSequence
        {
            get { return _initiateDeathFallSequence; }
        }

        public float CeilingY
        {
            get { return _ceilingY; }
        }

        /// <summary>
        /// Allows us to set an override player target transform for changing
        /// forms instead of having to manip the forms for anyone? We haven't
        /// necessarily needed this, but could be useful.
        /// </summary>
        public Transform OverrideTargetTransform
        {
            get { return _overrideTargetTransform; }
        }

        public GraphicsSettings.SSAOQuality SSAOQuality
        {
            get { return _ssaoSetting; }
        }

        public int ProjectilePoolDefaultSize
        {
            get { return _projectilePoolDefaultSize; }
        }

        public int ProjectilPoolGrowSize
        {
            get { return _projectilPoolGrowSize; }
        }

        public LevelFXType TypeOfLevelFX
        {
            get { return _levelFxType; }
        }

        public string WaveAnimTriggerOverride
        {
            get { return _waveAnimTriggerOverride; }
        }

        public CinemachineBlenderSettings CustomBlends
        {
            get { return _customBlends; }
        }

        [Header("AutoFollow Camera")]
        public bool AutoOrbitFollowsPlayerDirection;

        [Header("GlobalLod - Scene Overrides")]
        /// <summary>
        ///     This GlobalLodConfiguration will be acquired at the beginning
        ///     of the level and at the start of a CutsceneSequence (doesn't
        ///     include MiniCutscenes, ScriptMinis, or other synchronous cutscenes).
        ///     After your level capture, set this to the returned configuration.
        /// </summary>
        public GlobalLodConfiguration GlobalLodSceneOverride;

        /// <summary>
        ///     This GlobalLodConfiguration will be acquired at the beginning of
        ///     a CutsceneSequenege, but will also release a configuration at the
        ///     end of the scene. This config will then be set for all gameplay.
        /// </summary>
        public GlobalLodConfiguration GlobalLodSceneOverrideCutscene;

        /// <summary>
        /// This is a special case for 3d vcams. We'll default this to 'on' and
        /// turn it off where we need to.
        /// </summary>
        public bool Disable3dVcams;

        private void Awake()
        {
            // Setup has to run before the registration below uses GameConfiguration.Instance.
            Game.EnsureSetup();

            GameConfiguration.Instance.RegisterLevelSettings(this);
            GameConfiguration.OnPauseStateChanged += OnPauseStateChanged;

            _correctedLevelType = _levelType;
            // A hub scene is always treated as Hub whatever type the inspector sets.
            if (GameConfiguration.IsHubScene(GameScenesInterface.PersistentLevelName))
            {
                _correctedLevelType = LevelType.Hub;
            }
        }

        private void Start()
        {
            if(GameConfiguration.Instance != null)
            {
                if (GameConfiguration.Instance.IsBlacklistedSceneName(SceneManager.GetActiveScene().name))
                {
                    // Blacklisted scenes stay open for two seconds and then go back to the last
                    // hub.
                    StartCoroutine(DelayExitBlacklistedScene());
                }
            }
        }

        private IEnumerator DelayExitBlacklistedScene()
        {
            yield return new WaitForSeconds(2.0f);
            string lastHubSceneName = SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.GetValue();
            // With no recorded hub the player stays in the blacklisted scene.
            if (!string.IsNullOrEmpty(lastHubSceneName))
            {
                SuperLuckyRecordManager.LevelInfo levelInfo =
                    SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(CheckpointManager.ActiveLevelName);
                if (levelInfo != null)
                {
                    SuperLuckyLevelStats levelStats = levelInfo.LevelStats;
                    IStatTracker tracker = TypeRegistry.Resolve<IStatTracker>();

                    // Marks every shamrock key as collected for the active level before leaving
                    // the scene.
                    if (levelStats != null && tracker != null)
                    {
                        for (int i = 0; i < TrinketRewardManager.ShamrockKeys.Length; i++)
                        {
                            levelStats.CollectItem(TrinketRewardManager.ShamrockKeys[i]);
                        }
                    }
                }

                GameHook.Instance.LoadScene(lastHubSceneName, GameHook.LoadType.HubTransition);
            }
        }

        private void OnDestroy()
        {
            if (GameConfiguration.Instance != null)
            {
                // GameConfiguration may already be destroyed during teardown, hence the null
                // check.
                GameConfiguration.Instance.UnregisterLevelSettings(this);
            }

            GameConfiguration.OnPauseStateChanged -= OnPauseStateChanged;
            // Plays the unpause effect when the level is destroyed, so whatever the pause effect
            // changed is reversed even if the game is still paused.
            OnPauseStateChanged(false);
        }

        private void OnPauseStateChanged(bool isPaused)
        {
            if (isPaused)
            {
                if (!string.IsNullOrEmpty(PlayEffectOnPause))
                {
                    Effect.Play(PlayEffectOnPause);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(PlayEffectOnUnpause))
                {
                    Effect.Play(PlayEffectOnUnpause);
                }
            }
        }
    }
}
