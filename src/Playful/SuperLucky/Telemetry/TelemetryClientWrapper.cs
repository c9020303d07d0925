/*
 * Builds telemetry payloads and posts them as JSON. Each event class is filled through its
 * SetValues, and every SetValues first calls ResetBaseValues. That snapshots build and device
 * identity and, for gameplay events, the active level and player state; the subclass then writes
 * its own fields. The filled object goes to FireEvent, which serializes it with Json.NET and posts
 * the string unless GameConfiguration forbids telemetry. Constructors set nothing, so an event
 * must have SetValues called before it is fired, and calling SetValues again refills the same
 * instance.
 */
using Newtonsoft.Json;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Telemetry;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Audio;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace Playful.SuperLucky.Telemetry
{
    public static class TelemetryClientWrapper
    {
        /// <summary>
        /// Returns early when GameConfiguration disallows telemetry; otherwise the payload goes to
        /// the telemetry endpoint as JSON.
        /// </summary>
        public static void FireEvent( object payload )
        {
            // Reads GameConfiguration.Instance without a null check, so a configuration instance
            // must exist whenever an event is fired.
            if( !GameConfiguration.Instance.CanSendTelemetry )
            {
                return;
            }

            // SerializeObject works on the payload's runtime type. Because the event classes use
            // MemberSerialization.Fields, every field, private ones included, is written under its
            // field name, for example "_levelId".
            global::Telemetry.TelemetryEndpoint.Post( JsonConvert.SerializeObject( payload ) );
        }

        #region Base BaseEvent
        /// <summary>
        /// Holds the identity fields shared by all events; subclasses reach them only through
        /// ResetBaseValues, since the fields are private.
        /// </summary>
        [JsonObject( MemberSerialization.Fields )]
        public abstract class BaseEvent
        {
            // BaseEvent
            private string _buildId;

            private string _deviceId;

            private string _clientId;

            private string _sandboxId;

            private string _playerSessionId;

            private string _appVersionId;

            private string _userId;

            /// <summary>
            /// Protected so TechSpecificationEvent can read the VR flag after ResetBaseValues has
            /// set it.
            /// </summary>
            protected bool _vrSession;

            protected BaseEvent()
            {
            }

            /// <summary>
            /// GameplayBaseEvent's override calls this first and then adds level and player fields
            /// on top.
            /// </summary>
            protected virtual void ResetBaseValues()
            {
                // With no configuration instance, a placeholder build id is stored and the session
                // is treated as non-VR, so a base event can still be built.
                if( GameConfiguration.Instance != null )
                {
                    _buildId = GameConfiguration.Instance.BuildId;
                    _vrSession = GameConfiguration.InVrCameraMode();
                }
                else
                {
                    _buildId = "No ID; No GameConfig Instance";
                    _vrSession = false;
                }

                _deviceId = SystemInfo.deviceName;
                // The same SystemInfo.deviceUniqueIdentifier value is stored again by
                // TechSpecificationEvent in _hardwareID.
                _clientId = SystemInfo.deviceUniqueIdentifier;
            }
        }
        #endregion

        #region Base Gameplay BaseEvent
        /// <summary>
        /// Adds a snapshot of the active scene, level timing, input device and player state to the
        /// base identity fields.
        /// </summary>
        [JsonObject( MemberSerialization.Fields )]
        public abstract class GameplayBaseEvent : BaseEvent
        {
            // GameplayBaseEvent
            private string _levelId;

            private float _timeSinceLevelLoad;

            private string _levelSessionId;

            private float _playerPositionX;

            private float _playerPositionY;

            private float _playerPositionZ;

            private int _playerHealth;

            private int _playerLives;

            private int _playerCoins;

            private int _playerScore;

            private string _inputTypeId;

            protected GameplayBaseEvent()
            {
            }

            protected override void ResetBaseValues()
            {
                base.ResetBaseValues();

                // _levelId is the Unity scene name. _levelSessionId comes from CheckpointManager,
                // with a placeholder when no manager instance exists.
                _levelId = SceneManager.GetActiveScene().name;
                // Unlike the base method, this dereferences GameConfiguration.Instance directly,
                // so gameplay events require a configuration instance.
                _timeSinceLevelLoad = GameConfiguration.Instance.TimeSinceLastLevelLoad;
                _levelSessionId = CheckpointManager.HasInstance ? CheckpointManager.ActiveLevelName : "No Active Level";
                // Records the name of InControl's currently active input device.
                _inputTypeId = InControl.InputManager.ActiveDevice.Name;

                // Player fields are filled only when both the player and the record manager exist;
                // otherwise all seven read 0.
                if( PlayerController.Instance != null && SuperLuckyRecordManager.Instance != null )
                {
                    var playerPos = PlayerController.Instance.Position;

                    _playerPositionX = playerPos.x;
                    _playerPositionY = playerPos.y;
                    _playerPositionZ = playerPos.z;

                    // Health falls back to 0 when the player has no Health reference.
                    _playerHealth = PlayerController.Instance.Health == null ? 0 : PlayerController.Instance.Health.CurrentHealth;
                    // Coins and score use -1 when no level is loaded, which keeps that case apart
                    // from the 0 written when the player or record manager is missing. Lives come
                    // from profile stats and are read even when no level is loaded.
                    _playerCoins = SuperLuckyRecordManager.IsLevelLoaded ? SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.GetIntValue() : -1;
                    _playerScore = SuperLuckyRecordManager.IsLevelLoaded ? Score.CurrentScore : -1;
                    _playerLives = SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetIntValue();
                }
                else
                {
                    _playerPositionX = 0;
                    _playerPositionY = 0;
                    _playerPositionZ = 0;
                    _playerHealth = 0;
                    _playerLives = 0;
                    _playerCoins = 0;
                    _playerScore = 0;
                }
            }
        }
        #endregion

        #region Client Specification Event
        /// <summary>
        /// Captures hardware, OS, language and display details on top of the gameplay snapshot;
        /// HeartbeatEvent builds on it.
        /// </summary>
        [JsonObject( MemberSerialization.Fields )]
        public class TechSpecificationEvent : GameplayBaseEvent
        {
            // Tech Specification Event
            private string _clientDeviceTypeID;

            private string _clientDeviceOSVersion;

            private string _hardwareID;

            private string _language;

            private string _cpuName;

            private int _cpuCores;

            private string _gfxName;

            private string _gfxVendor;

            private int _ram;

            private int _vram;

            private int _screenResolutionX;

            private int _screenResolutionY;

            public TechSpecificationEvent()
            {
            }

            public virtual void SetValues()
            {
                // Must run first: it sets _vrSession, which decides below whether the window size
                // or the eye texture size is reported.
                ResetBaseValues();

                _cpuName = SystemInfo.processorType;
                _cpuCores = SystemInfo.processorCount;
                _gfxName = SystemInfo.graphicsDeviceName;
                _gfxVendor = SystemInfo.graphicsDeviceVendor;

                // Stores a placeholder string when I2 Localization has not initialized yet.
                _language = I2.Loc.LocalizationManager.IsInitialized ? I2.Loc.LocalizationManager.CurrentLanguageCode : "No Language; Not Initialized";
                _clientDeviceTypeID = SystemInfo.deviceType.ToString();
                _clientDeviceOSVersion = SystemInfo.operatingSystem;
                _hardwareID = SystemInfo.deviceUniqueIdentifier;

                // Unity reports both sizes in megabytes.
                _ram = SystemInfo.systemMemorySize;
                _vram = SystemInfo.graphicsMemorySize;

                _screenResolutionX = Screen.width;
                _screenResolutionY = Screen.height;

                // Uses the eye texture size if launched in 
                // VR mode.
                if( _vrSession )
                {
                    _screenResolutionX = XRSettings.eyeTextureWidth;
                    _screenResolutionY = XRSettings.eyeTextureHeight;
                }
            }
        }
        #endregion

        #region Heartbeat
        /// <summary>
        /// Adds frame timing, memory and camera samples. Because SetValues calls the
        /// TechSpecificationEvent version first, every heartbeat also repeats the full hardware
        /// snapshot.
        /// </summary>
        [JsonObject( MemberSerialization.Fields )]
        public class HeartbeatEvent : TechSpecificationEvent
        {
            private float _avgFps;

            private float _minFps;

            private float _maxFrameTime;    // In milliseconds

            private float _avgGpuMs;


            private long _avgMemoryUsage;   // In megabytes

            private long _maxMemoryUsage;   // In megabytes

            private long _totalMemoryReserved;  // In megabytes

            private bool _docked;

            private int _activeFadedRenderers;

            /// <summary>
            /// -1 marks that no main camera was found. Nothing resets the camera fields, so a
            /// reused instance keeps its last camera values if Camera.main is null on a later call.
            /// </summary>
            private float _cameraFov = -1;

            private float _cameraHeading;

            public HeartbeatEvent()
            {
            }

            public override void SetValues()
            {
                base.SetValues();
                // Frame and GPU figures are copied as GameConfiguration already computed them;
                // this class does no averaging of its own.
                var GC = GameConfiguration.Instance;

                _avgFps = GC.CurrentFps;
                _minFps = GC.MinFps;
                _maxFrameTime = GC.CurrentMaxFrame;
                _avgGpuMs = GC.CurrentGpuAvgMs;

                // Integer division by 1048576 (2^20) gives whole megabytes and truncates:
                // 268,435,456 gives 256, and 1,048,575 gives 0.
                _avgMemoryUsage = GC.AvgMemoryUsage / 1048576L;
                _maxMemoryUsage = GC.MaxMemoryUsage / 1048576L;
                _totalMemoryReserved = GC.TotalMemoryReserved / 1048576L;

                // Reads a static count kept by CameraClippingMaterialController.
                _activeFadedRenderers = CameraClippingMaterialController.CurrentFadedRenderersCount;

                if( UnityEngine.Camera.main != null )
                {
                    _cameraFov = UnityEngine.Camera.main.fieldOfView;
                    // CameraManager derives the heading from the camera's yaw, its Euler Y angle
                    // in degrees.
                    _cameraHeading = CameraManager.GetHeading( UnityEngine.Camera.main.transform.rotation.eulerAngles.y );
                }
            }
        }
        #endregion
        #region Item Collected
        /// <summary>
        /// Gameplay snapshot plus the caller's item type and id; the uniqueId argument is stored as
        /// _itemId.
        /// </summary>
        [JsonObject( MemberSerialization.Fields )]
        public class ItemCollectedEvent : GameplayBaseEvent
        {
            // ItemCollectedEvent
            private string _itemType;

            private string _itemId;

            public ItemCollectedEvent()
            {
            }

            public virtual void SetValues( string itemType, string uniqueId )
            {
                ResetBaseValues();
                _itemType = itemType;
                _itemId = uniqueId;
            }
        }
        #endregion

        #region Level Started Event
        [JsonObject( MemberSerialization.Fields )]
        public class LevelStartEvent : GameplayBaseEvent
        {
            // LevelStartEvent
            private string _activeLevel;

            private float _loadTime;

            private string _transitionFromScene;

            private int _levelPlayCount;

            private int _levelPlayIndex;

            public LevelStartEvent()
            {
            }

            /// <summary>
            /// playCount is stored in _levelPlayCount and totalPlayCount in _levelPlayIndex, and
            /// the JSON keys follow those field names.
            /// </summary>
            public virtual void SetValues( string activeLevel, float loadTime, string transitionFromScene, int playCount, int totalPlayCount )
            {
                ResetBaseValues();
                _activeLevel = activeLevel;
                _loadTime = loadTime;
                _transitionFromScene = transitionFromScene;
                _levelPlayCount = playCount;
                _levelPlayIndex = totalPlayCount;
            }
        }
        #endregion

        #region Level Complete Event
        /// <summary>
        /// Gameplay snapshot plus the caller's level totals and exit status, with shamrock,
        /// checkpoint and lucky-letter state read from the managers.
        /// </summary>
        [JsonObject( MemberSerialization.Fields )]
        public class LevelEndEvent : GameplayBaseEvent
        {
            // LevelEndEvent
            private int _totalDeaths;

            private float _totalTime;

            private string _exitStatus;

            private bool _pauseHappened;

            private int _totalCoinsInLevel;

            private int _totalScoreInLevel;

            private bool _shamrockCoinCollected;

            private string _checkpointID;

            private string _luckyLetters;

            public LevelEndEvent()
            {
            }

            public virtual void SetValues( int totalDeaths, float totalTime, string exitStatus,
                bool pauseHappened, int totalCoinsInLevel, int totalScoreInLevel )
            {
                ResetBaseValues();
                _totalDeaths = totalDeaths;
                _totalTime = totalTime;
                _exitStatus = exitStatus;
                _pauseHappened = pauseHappened;
                _totalCoinsInLevel = totalCoinsInLevel;
                _totalScoreInLevel = totalScoreInLevel;

                // Reads the record manager's level stats without a null check, so
                // SuperLuckyRecordManager.Instance must exist when a level end is recorded.
                _shamrockCoinCollected = SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem( "shamrock" );
                _checkpointID = CheckpointManager.CheckpointID;

                // Cleared on each call so that repeated SetValues calls do not append to an
                // earlier result.
                _luckyLetters = string.Empty;

                // Walks token indexes 0 to 4. A collected letter adds its upper-cased letter and a
                // missing one adds space, underscore, space. With only the first and last
                // collected the result has the shape "X _  _  _ Y", so its length depends on how
                // many letters are missing.
                for( int i=0; i < 5; i++ )
                {
                    string letter = TrinketRewardManager.GetTokenLetter( i );

                    // The record key uses the letter exactly as GetTokenLetter returned it, before
                    // upper-casing.
                    if( SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem( "lucky_letter_" + letter ) )
                    {
                        _luckyLetters += letter.ToUpper();
                    }
                    else
                    {
                        _luckyLetters += " _ ";
                    }
                }
            }
        }
        #endregion

        #region Player Died Event
        /// <summary>
        /// Gameplay snapshot plus the caller's damage type, cause of death and last enemy type.
        /// </summary>
        [JsonObject( MemberSerialization.Fields )]
        public class PlayerDeathEvent : GameplayBaseEvent
        {
            // PlayerDeathEvent
            private string _lastDamageType;

            private string _causeOfDeath;

            private string _lastEnemyType;

            public PlayerDeathEvent()
            {
            }

            public virtual void SetValues( string lastDamageType, string causeOfDeath, string lastEnemyType )
            {
                ResetBaseValues();
                _lastDamageType = lastDamageType;
                _causeOfDeath = causeOfDeath;
                _lastEnemyType = lastEnemyType;
            }
        }
        #endregion

        #region Enemy Killed Event
        /// <summary>
        /// Gameplay snapshot plus the caller's enemy type, damage type, cause and combo count.
        /// </summary>
        [JsonObject( MemberSerialization.Fields )]
        public class EnemyKilledEvent : GameplayBaseEvent
        {
            // EnemyKilledEvent
            private string _enemyType;

            private string _damageType;

            private string _causeOfDeath;

            private int _comboCount;

            public EnemyKilledEvent()
            {
            }

            public virtual void SetValues( string enemyType, string damageType, string causeOfDeath, int comboCount )
            {
                ResetBaseValues();
                _enemyType = enemyType;
                _damageType = damageType;
                _causeOfDeath = causeOfDeath;
                _comboCount = comboCount;
            }
        }
        #endregion

        #region Object Interaction Event
        /// <summary>
        /// Gameplay snapshot plus the caller's interaction type and object id.
        /// </summary>
        [JsonObject( MemberSerialization.Fields )]
        public class ObjectInteractionEvent : GameplayBaseEvent
        {
            // ObjectInteractionEvent
            private string _interactionType;

            private string _objectID; // The ID of the object being interacted with

            public ObjectInteractionEvent()
            { }

            public virtual void SetValues( string interactionType, string objectID )
            {
                ResetBaseValues();
                _interactionType = interactionType;
                _objectID = objectID;
            }
        }
        #endregion

        #region Build Info Event
        /// <summary>
        /// Derives from BaseEvent only, so it carries build and device identity but no level or
        /// player snapshot. The build details are read from the static BuildInfo.
        /// </summary>
        public class BuildInfoEvent : BaseEvent
        {
            // BuildInfoEvent
            private string _buildName;

            private string _buildBranch;

            private string _buildConfig;

            private string _binarySource;

            private string _changelistId;

            public BuildInfoEvent()
            {
            }

            public virtual void SetValues()
            {
                ResetBaseValues();
                _buildName = BuildInfo.BuildName;
                _buildBranch = BuildInfo.BuildBranch;
                _buildConfig = BuildInfo.BuildConfiguration;
                _binarySource = BuildInfo.BinarySource;
                _changelistId = BuildInfo.ChangelistId;
            }
        }
        #endregion

        #region Achievement Event
        /// <summary>
        /// Also derives from BaseEvent only: device and build identity plus the caller's
        /// achievement id.
        /// </summary>
        public class AchievementEvent : BaseEvent
        {
            private string _achievementId; // The ID of the achievement being interacted with

            public AchievementEvent()
            { }

            public virtual void SetValues( string achievementId )
            {
                ResetBaseValues();
                _achievementId = achievementId;
            }
        }
        #endregion
    }
}
