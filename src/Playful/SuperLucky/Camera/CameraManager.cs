/*
 * Sets up and drives the game's single camera rig: Awake registers this as the static Instance,
 * disabling any duplicate, and reads the active level settings to decide whether the Cinemachine
 * brain runs. When no CameraMotor exists yet, it picks the VR or flat-screen camera, copies the
 * matching motor onto this GameObject and destroys the other camera. Each frame, Update places the
 * flat-screen audio listener between the camera and the player, and LateUpdate keeps an overlay
 * death camera aligned with the motor's camera while the player is drawn on top. Other systems
 * call in to start and stop shakes, which swap Cinemachine noise profiles and later restore them,
 * switch a high-priority dialogue virtual camera in and out, fade a pause blur, forward zone
 * simulation to the CameraSimulator, and route the flat-screen camera into a temporary render
 * texture.
 */
namespace Playful.SuperLucky.Camera
{
    using global::Cinemachine;
    using global::Cinemachine.Utility;
    using Gameplay.Player;
    using Playful.Events;
    using Playful.Unity.Audio;
    using Playful.Unity.Debug;
    using Playful.Unity.Utility;
    using Playful.SuperLucky.Camera.Cinemachine;
    using Playful.SuperLucky.Config;
    using Playful.SuperLucky.Global;
    using Playful.SuperLucky.Sequences;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityStandardAssets.ImageEffects;

    [RequireComponent(typeof(CameraSimulator))]
    public class CameraManager : MonoBehaviour
    {
        /// <summary>
        /// Awake deactivates this object first, and EnableCamera reactivates it only in VR mode;
        /// otherwise EnableCamera destroys it.
        /// </summary>
        [SerializeField]
        [Tooltip("Camera game object to use for VR.")]
        private GameObject _vrCamera;
        public GameObject VRCamera => _vrCamera;

        /// <summary>
        /// Outside VR mode, EnableCamera activates this object and binds it as the FramingCamera's
        /// MyCamera; in VR mode it is destroyed.
        /// </summary>
        [SerializeField]
        [Tooltip("Camera game object to use for flat screen.")]
        private GameObject _flatScreenCamera;
        public GameObject FlatScreenCamera => _flatScreenCamera;
        
        /// <summary>
        /// Outside VR mode, EnableCamera detaches this object from its parent so Update can place
        /// it in world space. It is destroyed in VR mode, or in OnDestroy because once unparented
        /// it no longer goes away with this hierarchy.
        /// </summary>
        [SerializeField]
        [Tooltip("Listener game object to use for flat screen.")]
        private GameObject _flatScreenListener;

        [SerializeField]
        private GameObject _hudCamera;
        public GameObject HudCamera => _hudCamera;

        /// <summary>
        /// Drops the vertical part and measures the signed angle from world forward around world
        /// up, giving a heading in degrees between -180 and 180. For example, a lookAt of (1, 5, 0)
        /// flattens to (1, 0, 0) and gives 90.
        /// </summary>
        public static float GetLookAtHeading(Vector3 lookAt)
        {
            lookAt.y = 0f;
            return Vector3.SignedAngle(Vector3.forward, lookAt, Vector3.up);
        }

        /// <summary>
        /// Wraps a non-negative angle into [-180, 180). C# % keeps the sign of the dividend, and
        /// the count of whole half turns picks the side. For 400, the remainder is 40 and the half
        /// turns are 2 (even), so it returns 40; for 190, the remainder is 10 and the half turns
        /// are 1 (odd), so it returns 10 - 180 = -170.
        /// </summary>
        public static float GetHeading(float degrees)
        {
            float remainder = degrees % 180f;
            int halfTurns = Mathf.FloorToInt(Mathf.Abs(degrees) / 180f);
            if (halfTurns % 2 == 0)
                return remainder;

            // An odd number of half turns lands on the opposite side.
            return remainder - 180f;
        }

        /// <summary>
        /// Positioned and given top priority by ActivateDialogueCamera, and dropped to priority -1
        /// by DisableDialogueCamera; OnAllScenesLoaded deactivates it when the level disables 3D
        /// virtual cameras.
        /// </summary>
        [SerializeField]
        private CinemachineVirtualCamera _dialogueVirtualCamera;

        /// <summary>
        /// Overlay camera that StartRenderingPlayerOnTop limits to the player layers; LateUpdate
        /// copies the motor camera's pose and lens onto it.
        /// </summary>
        [SerializeField]
        private Camera _deathCamera;
        /// <summary>
        /// Starts as the serialized reference; outside VR mode, EnableCamera replaces it with the
        /// FramingCamera found on this GameObject, so later calls use that component.
        /// </summary>
        [SerializeField]
        private FramingCamera _flatScreenCameraMotor;
        /// <summary>
        /// In VR mode, EnableCamera replaces it with the CurveTrackingCamera found on this
        /// GameObject.
        /// </summary>
        [SerializeField]
        private CurveTrackingCamera _vrCameraMotor;

        public CameraTrackingTargetPositioner TrackingTarget;
        public CinemachineBrain CinemachineBrain;
        public CinemachineFreeLook CinemachineFreeLook;
        public DefaultFreeLookCameraModifier FreeLookCameraModifier;

        private CameraSimulator _cameraSimulator;
        /// <summary>
        /// The camera object activated by EnableCamera; it stays null when Awake skipped
        /// EnableCamera because a CameraMotor already existed.
        /// </summary>
        private GameObject _cameraChild;

        private FlatScreenCameraSettings _previousFlatScreenSimulationSettings;
        private FlatScreenCameraSettings _nextFlatScreenSimulationSettings;
        public FlatScreenCameraSettings DefaultFlatScreenCameraSettings;
        public VrCameraSettings DefaultVrScreenCameraSettings;
        /// <summary>
        /// Holds the brain's blend as Awake found it. The dialogue camera methods overwrite the
        /// brain's default blend, and this value is not written back to the brain anywhere in this
        /// class.
        /// </summary>
        public CinemachineBlendDefinition BrainDefaultBlend;

        public delegate void CameraCallback();

        public CameraCallback OnSpawn;

        public bool IsCinemachineActive { get; private set; }
        public float MinListenerFollowDistance {get; private set;}
        public float MaxListenerFollowDistance {get; private set;}
        public float ListenerFollowDistancePercentage {get; private set;}
        public float ListenerOffsetDistanceRunner {get; private set;}

        public static CameraManager Instance { get; private set; }

        /// <summary>
        /// Returns the CameraFadeController on the HUD camera object, or null when there is no HUD
        /// camera or it has no such component.
        /// </summary>
        public CameraFadeController GetTopLevelFadeController()
        {
            if (HudCamera != null)
            {
                CameraFadeController fadeController = HudCamera.GetComponent<CameraFadeController>();
                if (fadeController != null)
                    return fadeController;
            }
            return null;
        }

        public static bool DebugManualControlOverride = false;

        /// <summary>
        /// Static, so it must be set before Awake runs. Awake then keeps this object across scene
        /// loads, and EnableCamera does the same for the detached listener.
        /// </summary>
        public static bool SetAsDoNotDestroy = false;

        public bool ShouldUseTempBlit => _bUseTempBlit;
        public Vector2Int TempBlitResolution { get; private set; }

        /// <summary>
        /// Builds a culling mask with one bit for each of the two player layers.
        /// StartRenderingPlayerOnTop gives these layers to the death camera and removes them from
        /// the main camera.
        /// </summary>
        private void Awake()
        {
            _playerLayerMask = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("PlayerPhased"));

            // A second manager logs both objects and deactivates itself before it subscribes to
            // any event, so only the first instance reacts to scene loads and graphics changes.
            if (Instance != null)
            {
                DebugPlayful.LogError("Tried to set new CameraManager.Instance when one already exists", this);
                DebugPlayful.LogError("This is the CameraManager.Instance", Instance);
                this.gameObject.SetActive(false);
                return;
            }

            // All three objects start inactive, so only the one EnableCamera selects becomes
            // active.
            VRCamera.SetActive(false);
            FlatScreenCamera.SetActive(false);
            _flatScreenListener.SetActive(false);

            Game.EnsureSetup();

            if (SetAsDoNotDestroy)
            {
                DontDestroyOnLoad(this.gameObject);
            }

            Instance = this;

            _cameraSimulator = GetComponent<CameraSimulator>();

            // Cinemachine runs when the level asks for it, is the hub table or an arena, or the
            // persistent scene is a hub, unless the level forces the legacy camera. For example,
            // an arena level with ForceLegacyCamera set still uses the legacy camera.
            IsCinemachineActive = (GameConfiguration.Instance.ActiveLevelSettings.UseCinemachineCamera
                                   || GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.HubTable
                                   || GameConfiguration.IsHubScene(GameScenesInterface.PersistentLevelName)
                                   || GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Arena)
                                  && !GameConfiguration.Instance.ActiveLevelSettings.ForceLegacyCamera;

            MinListenerFollowDistance = GameConfiguration.Instance.ActiveLevelSettings.MinListenerFollowDistance;
            MaxListenerFollowDistance = GameConfiguration.Instance.ActiveLevelSettings.MaxListenerFollowDistance;
            ListenerFollowDistancePercentage = GameConfiguration.Instance.ActiveLevelSettings.ListenerFollowDistancePercentage;
            ListenerOffsetDistanceRunner = GameConfiguration.Instance.ActiveLevelSettings.ListenerOffsetDistanceRunner;

            CinemachineBrain.enabled = IsCinemachineActive;

            BrainDefaultBlend = CinemachineBrain.m_DefaultBlend;

            // When a CameraMotor already exists, camera selection is skipped, and _cameraChild and
            // TempBlitResolution keep their defaults.
            if (CameraMotor.Instance == null)
            {
                EnableCamera();
            }

            GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
            GraphicsSettings.OnGraphicsSettingsApplied += ApplyCameraGraphicsSettings;
        }

        /// <summary>
        /// Runs as a coroutine. Settings are applied first, and the level's custom blends replace
        /// the brain's. The coroutine then waits until the main camera has a BlurOptimized and
        /// stores its blurSize as the target strength for the pause blur.
        /// </summary>
        private IEnumerator Start()
        {
            this.ApplyCameraPlayerSettings();
            this.ApplyCameraGraphicsSettings();
            LevelSettings settings = GameConfiguration.Instance.ActiveLevelSettings;
            if (settings != null)
            {
                CinemachineBrain.m_CustomBlends = settings.CustomBlends;
            }
            else
            {
                DebugPlayful.LogError("CAMERA MANAGER ERROR: Level settings not found!");
            }

            yield return new WaitUntil(() => Camera.main.GetComponent<BlurOptimized>() != null);

            _pausedBlurSize = Camera.main.GetComponent<BlurOptimized>().blurSize;
        }

        /// <summary>
        /// Moves the flat-screen audio listener every frame. During a cutscene, or when
        /// CameraEnabled is false, it simply sits on the brain camera.
        /// </summary>
        private void Update()
        {
            if (CameraEnabled && !CutsceneSequence.HasActiveCutscene)
            {
                // In runner levels, the listener sits at a fixed offset along world x from the
                // tracking target and faces world -x, whatever the camera is doing.
                if (GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Runner)
                {
                    _flatScreenListener.transform.position = TrackingTarget.transform.position + new Vector3(ListenerOffsetDistanceRunner, 0, 0);
                    _flatScreenListener.transform.rotation = Quaternion.LookRotation(Vector3.left, Vector3.up);
                    return;
                }

                // Puts the player's position at the tracking target's height, then takes the given
                // percentage of the vector from the camera to that point. The result is clamped to
                // the max length, and raised to the min length when it is shorter but not zero.
                // For example, with a camera 20 units away, 50 percent and a max of 8, the vector
                // becomes 10 and is then clamped to 8.
                Vector3 toLookAt = PlayerController.Instance.transform.position;
                toLookAt.y = TrackingTarget.transform.position.y;
                Vector3 camToPlayer = (toLookAt - CinemachineBrain.transform.position) * (ListenerFollowDistancePercentage / 100);

                camToPlayer = Vector3.ClampMagnitude(camToPlayer, MaxListenerFollowDistance);
                float distance = Vector3.Magnitude(camToPlayer);
                if (distance < MinListenerFollowDistance && distance > 0)
                {
                    camToPlayer = camToPlayer / distance * MinListenerFollowDistance;
                }

                // Places the listener that far back from the player toward the camera, using the
                // camera's rotation. When the clamped distance is zero, the listener lands on the
                // player.
                _flatScreenListener.transform.SetPositionAndRotation(toLookAt - camToPlayer, CinemachineBrain.transform.rotation);
            }
            else
            {
                _flatScreenListener.transform.SetPositionAndRotation(CinemachineBrain.transform.position, CinemachineBrain.transform.rotation);
            }
        }

        /// <summary>
        /// LateUpdate runs after every Update, so while the player is shown on top, the death
        /// camera picks up the motor camera's pose, field of view and aspect for this frame. If the
        /// motor or its camera is missing, the overlay is hidden.
        /// </summary>
        private void LateUpdate()
        {
            if (!_showingPlayerOnTop || _deathCamera == null)
                return;

            if (CameraMotor.Instance != null && CameraMotor.Instance.MyCamera != null)
            {
                _deathCamera.gameObject.SetActive(true);
                var camera = CameraMotor.Instance.MyCamera;
                _deathCamera.transform.SetPositionAndRotation(camera.transform.position, camera.transform.rotation);
                _deathCamera.fieldOfView = camera.fieldOfView;
                _deathCamera.aspect = camera.aspect;
            }
            else
            {
                _deathCamera.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the free-look camera's vertical axis value. Outside Cinemachine, or without a
        /// free-look camera, it returns 0.5 instead.
        /// </summary>
        public float GetCurrentCinemachinePitch()
        {
            if (!IsCinemachineActive)
                return 0.5f;
            if (CinemachineFreeLook == null)
                return 0.5f;

            return CinemachineFreeLook.m_YAxis.Value;
        }

        /// <summary>
        /// Flips Cinemachine on or off at runtime. Turning it off warps the framing camera to reset
        /// it.
        /// </summary>
        public void ToggleCinemachine()
        {
            IsCinemachineActive = !IsCinemachineActive;
            CinemachineBrain.enabled = IsCinemachineActive;
            // Clean up in case the framing camera invert was changed.
            if (!IsCinemachineActive)
                _flatScreenCameraMotor.Warp(true, true);
        }

        [SerializeField]
        [NoiseSettingsProperty]
        private NoiseSettings _defaultShake;

        [SerializeField]
        private float _defaultShakeDuration;

        /// <summary>
        /// Does nothing in VR camera mode or when the player has turned screen shake off. Otherwise
        /// it uses the default Cinemachine noise for the default duration, or the framing camera's
        /// own shake when Cinemachine is off.
        /// </summary>
        public void SetCameraShake()
        {
            if (!GameConfiguration.InVrCameraMode() && PersistentSettings.Instance.ScreenShakeEnabled)
            {
                if (IsCinemachineActive)
                {
                    StartCameraShake(_defaultShake, _defaultShakeDuration);
                }
                else
                {
                    _flatScreenCameraMotor.SetScreenShake();
                }
            }
        }

        /// <summary>
        /// Seconds taken by LerpBlur to fade between no blur and full blur, counted in unscaled
        /// time.
        /// </summary>
        [SerializeField]
        [Tooltip("How long it takes to apply the blur when pausing")]
        private float _pauseBlurTime = 0.5f;

        private float _pausedBlurSize;
        private Coroutine _applyBlurCoroutine;

        /// <summary>
        /// True from StartCameraShake until StopCameraShake restores the saved profiles, so a
        /// second stop does nothing.
        /// </summary>
        private bool _hasShake = false;
        private NoiseSettings _currentShake;

        private bool _showingPlayerOnTop = false;
        private int _playerLayerMask;

        /// <summary>
        /// Range in units for the dialogue camera's distance from the conversation midpoint when no
        /// custom offset is given.
        /// </summary>
        private const float _maxCamDistanceFromConversationMidPoint = 7f;
        private const float _minCamDistanceFromConversationMidPoint = 2f;
        private const float _dialogueCamTransitionInSmoothTime = 0.4f;
        private const float _dialogueCamTransitionOutSmoothTime = 0.3f;
        /// <summary>
        /// Set on the dialogue virtual camera to make the brain choose it over the other virtual
        /// cameras.
        /// </summary>
        private const int _dialogueCamActivePriority = 3000;

        /// <summary>
        /// When false, Update leaves the listener on the camera instead of placing it near the
        /// player.
        /// </summary>
        public bool CameraEnabled = true;
        /// <summary>
        /// Stops any running shake first, so the profiles it saves are the originals and not an
        /// earlier shake's. Then, for every virtual camera under the brain's active one, it adds a
        /// Perlin noise component if none exists, records the current noise profile (possibly null)
        /// and installs the shake profile.
        /// </summary>
        public void StartCameraShake(NoiseSettings noise)
        {
            StopCameraShake();

            _currentShake = noise;
            _hasShake = true;

            _virtualCameraNoises = new Dictionary<CinemachineVirtualCamera, NoiseSettings>();

            // Throws if the brain has no active virtual camera. Each component appears once in the
            // returned array, so Add never sees a duplicate key.
            foreach (var virtualCam in CinemachineBrain.ActiveVirtualCamera.VirtualCameraGameObject.GetComponentsInChildren<CinemachineVirtualCamera>())
            {
                var perlin = virtualCam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                if (perlin == null)
                    perlin = virtualCam.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();

                _virtualCameraNoises.Add(virtualCam, perlin.m_NoiseProfile);
                perlin.m_NoiseProfile = _currentShake;
            }
        }

        /// <summary>
        /// Starts the shake now and schedules StopCameraShake to run on this component after the
        /// given delay.
        /// </summary>
        public void StartCameraShake(NoiseSettings noise, float duration)
        {
            StartCameraShake(noise);
            HelperFunctions.DelayAction(this, () => StopCameraShake(), duration);
        }


        /// <summary>
        /// Puts back each recorded noise profile. Virtual cameras destroyed since the shake began
        /// compare equal to null and are skipped. Any Perlin components that StartCameraShake added
        /// are left in place.
        /// </summary>
        public void StopCameraShake()
        {
            if (!_hasShake)
                return;

            _hasShake = false;

            foreach (var entry in _virtualCameraNoises)
            {
                if (entry.Key == null)
                    continue;

                CinemachineBasicMultiChannelPerlin perlin = entry.Key.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                perlin.m_NoiseProfile = entry.Value;
            }
        }

        /// <summary>
        /// Pause-state changes start a blur fade only while this component is enabled.
        /// </summary>
        private void OnEnable()
        {
            GameConfiguration.OnPauseStateChanged += SetBlur;
        }

        private void OnDisable()
        {
            GameConfiguration.OnPauseStateChanged -= SetBlur;
        }

        /// <summary>
        /// With a custom offset longer than about 0.03 (squared length above 0.001), the dialogue
        /// camera sits at midPoint plus that offset. Otherwise it stays on the free-look camera's
        /// side of the midpoint, at a distance clamped to 2 to 7. For example, a free-look camera
        /// 12 units away puts it 7 units out, and one 1 unit away puts it 2 units out.
        /// </summary>
        public void ActivateDialogueCamera(Vector3 midPoint, Vector3 customMidPointOffset)
        {
            float distanceFromMid = Vector3.Distance(CinemachineFreeLook.transform.position, midPoint);
            Vector3 midPointAdjusted;
            if (customMidPointOffset.sqrMagnitude > 0.001f)
            {
                midPointAdjusted = customMidPointOffset;
            }
            else
            {
                Vector3 midPointToDrawnInCamera = CinemachineFreeLook.transform.position - midPoint;
                midPointAdjusted = midPointToDrawnInCamera.normalized * Mathf.Clamp(distanceFromMid, _minCamDistanceFromConversationMidPoint, _maxCamDistanceFromConversationMidPoint);
            }
            // Position and aim the camera
            _dialogueVirtualCamera.transform.position = midPoint + midPointAdjusted;
            // Aims at the midpoint, and then sends that rotation to the free-look modifier as a
            // LookAroundEvent.
            _dialogueVirtualCamera.transform.rotation = Quaternion.LookRotation(midPoint - _dialogueVirtualCamera.transform.position);

            FreeLookCameraModifier.SendEvent(new LookAroundEvent(_dialogueVirtualCamera.transform.rotation));

            // Copies the free-look field of view so the blend does not change zoom. Its LookAt
            // follows the tracking target, so the framing can move after the initial aim.
            _dialogueVirtualCamera.m_Lens.FieldOfView = CinemachineFreeLook.m_Lens.FieldOfView;
            _dialogueVirtualCamera.LookAt = CameraTrackingTargetPositioner.Instance.transform;

            // activate dialogue camera
            CinemachineBrain.m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, _dialogueCamTransitionInSmoothTime);
            // Sets a 0.4-second ease-in-out blend before raising the priority, so the brain uses
            // that blend for this switch.
            _dialogueVirtualCamera.Priority = _dialogueCamActivePriority;
        }

        /// <summary>
        /// Sends the modifier a LookAroundEvent built from false. Setting priority -1 lets the
        /// other cameras win again, and they blend back over 0.3 seconds.
        /// </summary>
        public void DisableDialogueCamera()
        {
            Instance.FreeLookCameraModifier.SendEvent(new LookAroundEvent(false));

            _dialogueVirtualCamera.Priority = -1;
            CinemachineBrain.m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, _dialogueCamTransitionOutSmoothTime);
        }

        /// <summary>
        /// The guard stops a second call from running again and requires the motor camera and the
        /// death camera. The death camera draws only the player layers, while the main camera has
        /// those bits cleared, so the player is drawn on top. LateUpdate then activates the death
        /// camera and aligns it.
        /// </summary>
        public void StartRenderingPlayerOnTop()
        {
            if (_showingPlayerOnTop || CameraMotor.Instance == null || CameraMotor.Instance.MyCamera == null || _deathCamera == null)
                return;

            _showingPlayerOnTop = true;
            _deathCamera.cullingMask = _playerLayerMask;
            CameraMotor.Instance.MyCamera.cullingMask &= ~_playerLayerMask;
        }

        /// <summary>
        /// Hides the death camera and sets the player layer bits back on the main camera, if the
        /// camera still exists.
        /// </summary>
        public void StopRenderingPlayerOnTop()
        {
            if (!_showingPlayerOnTop)
                return;

            _showingPlayerOnTop = false;

            if (_deathCamera != null)
                _deathCamera.gameObject.SetActive(false);

            if (CameraMotor.Instance != null && CameraMotor.Instance.MyCamera != null)
                CameraMotor.Instance.MyCamera.cullingMask |= _playerLayerMask;
        }

        /// <summary>
        /// Only acts when the flat-screen camera object and its Camera still exist, which rules out
        /// VR mode because EnableCamera destroys that object there. It turns off the camera's
        /// PostProcessOpaque and deactivates this manager's own GameObject.
        /// </summary>
        public void DisableMainCamera(bool stopAll = false)
        {
            if (FlatScreenCamera != null)
            {
                var camera = FlatScreenCamera.GetComponent<Camera>();
                if (camera != null)
                {
                    PostProcessOpaque ambientOcclusion = camera.GetComponent<PostProcessOpaque>();
                    if (ambientOcclusion != null)
                    {
                        ambientOcclusion.enabled = false;
                    }
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Mirror of DisableMainCamera, with the same conditions: it re-enables PostProcessOpaque
        /// and reactivates this manager's GameObject.
        /// </summary>
        public void EnableMainCamera(bool startAll = false)
        {
            if (FlatScreenCamera != null)
            {
                var camera = FlatScreenCamera.GetComponent<Camera>();
                if (camera != null)
                {
                    PostProcessOpaque ambientOcclusion = camera.GetComponent<PostProcessOpaque>();
                    if (ambientOcclusion != null)
                    {
                        ambientOcclusion.enabled = true;
                    }
                    gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Stops any fade that is still running, so two coroutines never write blurSize at once.
        /// The new fade starts from the current size.
        /// </summary>
        public void SetBlur(bool shouldBlur)
        {
            if (_applyBlurCoroutine != null)
            {
                StopCoroutine(_applyBlurCoroutine);
            }

            _applyBlurCoroutine = StartCoroutine(LerpBlur(shouldBlur));
        }

        /// <summary>
        /// Blurring enables the effect and fades up to the size stored by Start. Unblurring fades
        /// to zero and then disables it. The fade uses unscaled time, so it still advances when
        /// Time.timeScale is 0. For example, with a 0.5-second fade, at 0.25 seconds the size is
        /// halfway between start and target.
        /// </summary>
        private IEnumerator LerpBlur(bool shouldBlur)
        {
            Camera camera = Camera.main;

            if (camera == null)
            {
                DebugPlayful.LogError("Could not find the main camera");
                yield break;
            }

            BlurOptimized blur = camera.GetComponent<BlurOptimized>();

            if (blur == null)
            {
                DebugPlayful.LogError("Could not find BlurOptimized on the main camera");
                yield break;
            }

            float currentBlurSize = blur.blurSize;
            float targetBlurSize;

            if (shouldBlur)
            {
                blur.enabled = true;
                targetBlurSize = _pausedBlurSize;
            }
            else
            {
                targetBlurSize = 0;
            }

            float startTime = Time.unscaledTime;

            while (Time.unscaledTime - startTime <= _pauseBlurTime)
            {
                blur.blurSize = Mathf.Lerp(currentBlurSize, targetBlurSize, (Time.unscaledTime - startTime) / _pauseBlurTime);
                yield return null;
            }

            if (!shouldBlur)
            {
                blur.enabled = false;
            }
        }

        /// <summary>
        /// Unsubscribes from the static events this instance added in Awake. Removing a handler
        /// that was never added does nothing.
        /// </summary>
        private void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
            GraphicsSettings.OnGraphicsSettingsApplied -= ApplyCameraGraphicsSettings;

            if (_flatScreenListener != null)
            {
                Destroy(_flatScreenListener);
                _flatScreenListener = null;
            }
        }

        /// <summary>
        /// Stores both zone settings and asks the simulator to simulate moving from the old zone's
        /// settings to the new ones.
        /// </summary>
        public void Simulate(FlatScreenCameraSettings oldZoneSettings, FlatScreenCameraSettings newZoneSettings)
        {
            _previousFlatScreenSimulationSettings = oldZoneSettings;
            _nextFlatScreenSimulationSettings = newZoneSettings;
            _cameraSimulator.BeginFlatScreenCameraSimulation(oldZoneSettings, newZoneSettings);
        }

        public void ForceCompleteBlend()
        {
            _cameraSimulator.ForceCompleteBlend();
        }

        /// <summary>
        /// Ends the simulation in the simulator first, then tells the flat-screen motor that it is
        /// over.
        /// </summary>
        public void EndSimulation()
        {
            _cameraSimulator.EndFlatScreenCameraSimulation();
            _flatScreenCameraMotor.SimulationEnded();
        }

        /// <summary>
        /// Looks up the motor on this GameObject, the same lookup EnableCamera makes after
        /// CopyComponent. It returns null outside VR mode unless such a component is present.
        /// </summary>
        public CurveTrackingCamera GetVrCamera()
        {
            return GetComponent<CurveTrackingCamera>();
        }

        public VrCameraSettings GetVrCameraActiveSettings()
        {
            return _vrCameraMotor.VrCameraActiveSettings;
        }

        public FramingCamera GetFlatScreenCamera()
        {
            return GetComponent<FramingCamera>();
        }

        public GameObject GetCameraGameObject()
        {
            return _cameraChild;
        }

        /// <summary>
        /// Requires EnableCamera to have run; otherwise _cameraChild is null and this throws.
        /// </summary>
        public Camera GetCameraComponent()
        {
            return _cameraChild.GetComponent<Camera>();
        }

        public FlatScreenCameraSettings GetFlatscreenCameraActiveSettings()
        {
            return _flatScreenCameraMotor.FlatScreenCameraActiveSettings;
        }

        /// <summary>
        /// Copies the horizontal and vertical invert preferences and the screen-shake preference
        /// onto the flat-screen motor. It is skipped in VR mode, or when no FramingCamera is on
        /// this object.
        /// </summary>
        public void ApplyCameraPlayerSettings()
        {
            if (!GameConfiguration.InVrCameraMode())
            {
                var flatScreenCamera = GetFlatScreenCamera();
                if (flatScreenCamera != null)
                {
                    flatScreenCamera.IsOrbitInverted = PersistentSettings.Instance.HorizontalCameraInputInverted;
                    flatScreenCamera.IsPitchInverted = PersistentSettings.Instance.VerticalCameraInputInverted;
                    flatScreenCamera.ScreenShakeEnabled = PersistentSettings.Instance.ScreenShakeEnabled;
                }
            }
        }

        public void ApplyCameraGraphicsSettings()
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return;
            }

            PostProcessOpaque ambientOcclusion = camera.GetComponent<PostProcessOpaque>();
            if (ambientOcclusion != null)
            {
                // Falls back to High when there is no GraphicsSettings instance. The level's SSAO
                // setting is used when its enum value is at or below the player's; otherwise the
                // player's is used. For example, a level value of 1 against a player value of 2
                // applies 1, and a missing level setting applies the player's.
                GraphicsSettings.SSAOQuality ssaoQualitySetting = GraphicsSettings.SSAOQuality.High;
                if (GraphicsSettings.Instance != null)
                {
                    ssaoQualitySetting = GraphicsSettings.Instance.AmbientOcclusionQuality;
                }

                if (GameConfiguration.Instance.ActiveLevelSettings != null
                    && (int)GameConfiguration.Instance.ActiveLevelSettings.SSAOQuality <= (int)ssaoQualitySetting)
                {
                    ambientOcclusion.SetSSAOSetting(GameConfiguration.Instance.ActiveLevelSettings.SSAOQuality);
                }
                else
                {
                    ambientOcclusion.SetSSAOSetting(ssaoQualitySetting);
                }
            }

            Antialiasing antiAliasing = camera.GetComponent<Antialiasing>();
            if (antiAliasing != null && GraphicsSettings.Instance != null)
            {
                // Antialiasing is enabled only when the graphics setting equals 0.
                antiAliasing.enabled = GraphicsSettings.Instance.Antialiasing == 0;
            }
            else if (GraphicsSettings.Instance == null)
            {
                // This is only here for if you are running a scene from the CameraScene.
            }

            ReportGraphicsSettings();
        }

        public void ReportGraphicsSettings()
        {
            // Don't report camera graphics settings because it isn't needed.
        }

        /// <summary>
        /// After every scene has loaded, graphics settings are applied again, since the main camera
        /// may have changed. Levels that disable 3D virtual cameras also have the dialogue and
        /// free-look cameras deactivated.
        /// </summary>
        private void OnAllScenesLoaded()
        {
            ApplyCameraGraphicsSettings();
            if (GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null
                                                   && GameConfiguration.Instance.ActiveLevelSettings.Disable3dVcams)
            {
                if (_dialogueVirtualCamera != null)
                {
                    _dialogueVirtualCamera.gameObject.SetActive(false);
                }

                if (CinemachineFreeLook != null)
                {
                    CinemachineFreeLook.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Runs only from Awake, and only when no CameraMotor exists. XR is turned off outside VR
        /// mode; in VR mode the eye texture resolution scale is set to 1.
        /// </summary>
        private void EnableCamera()
        {
            if (!GameConfiguration.InVrCameraMode())
            {
                UnityEngine.XR.XRSettings.enabled = false;
            }
            else
            {
                float resolutionScalePC = 1f;
                UnityEngine.XR.XRSettings.eyeTextureResolutionScale = resolutionScalePC;
            }

            // Manually set the new resolution and fullscreen.
            if (GameConfiguration.CheckForCommandLineArg("-MaxResolution"))
            {
                Screen.SetResolution(3840, 2160, true);
            }
            else if (GameConfiguration.CheckForCommandLineArg("-MinResolution"))
            {
                Screen.SetResolution(400, 300, false);
            }

            // Copies the mode's motor onto this GameObject. The later GetComponent calls for
            // FramingCamera or CurveTrackingCamera find it here.
            if (GameConfiguration.InVrCameraMode())
            {
                HelperFunctions.CopyComponent(_vrCameraMotor, this.gameObject);
            }
            else
            {
                HelperFunctions.CopyComponent(_flatScreenCameraMotor, this.gameObject);
            }

            var cameraGameObject = GameConfiguration.InVrCameraMode() ? _vrCamera : _flatScreenCamera;

            cameraGameObject.SetActive(true);
            _cameraChild = cameraGameObject;

            // Set the correct distance so the death camera can actually see the player correctly.
            float deathCameraDistance = 10;
            // The death camera distance is taken from the VR settings' target offset, falling back
            // to 10.
            if (_vrCameraMotor != null)
            {
                deathCameraDistance = Mathf.Abs(_vrCameraMotor.VrCameraActiveSettings.TargetOffset.z);
            }

            // Selects the camera of the other mode, so only the active mode's camera object
            // remains.
            GameObject deadCameraGameObject = !GameConfiguration.InVrCameraMode() ? _vrCamera : _flatScreenCamera;
            if (deadCameraGameObject != null)
            {
                Object.Destroy(deadCameraGameObject);
            }

            GameObject latestAudioListenerObject = null;

            if (!GameConfiguration.InVrCameraMode())
            {
                // Binds the motor to the flat-screen camera and listener. ReadyToGo is set last,
                // once the camera, listener and audio components are in place.
                _flatScreenCameraMotor = GetComponent<FramingCamera>();
                _flatScreenCameraMotor.enabled = true;
                _flatScreenCameraMotor.MyCamera = _flatScreenCamera.GetComponent<Camera>();
                _flatScreenCameraMotor.MyListener = _flatScreenListener;
                // Only unparent the camera listener if it is currently parented.
                if (_flatScreenListener.transform.parent != null)
                {
                    // Unity keeps only root objects across loads, so the listener has to be
                    // detached before it can be given DontDestroyOnLoad.
                    _flatScreenListener.transform.parent = null;

                    // Spawned enemies grab the transform of the AudioListener by detecting parent on the object.
                    // Make FlatScreenCameraListener persistent between levels if the AudioListener is unparenting.
                    // If we make the AudioListener persistent here but not the parent then it will be parented back to Practice camera scene which is destroying on level load.
                    // This was a bug where the AudioListener falls to a direction of nowhere when going between levels.
                    if (SetAsDoNotDestroy)
                    {
                        DontDestroyOnLoad(_flatScreenListener);
                    }

                    // Checked first so repeated setup never adds a second DoNotTrackMe or
                    // AkGameObj.
                    if (_flatScreenListener.GetComponent<DoNotTrackMe>() == null)
                    {
                        _flatScreenListener.AddComponent<DoNotTrackMe>();
                    }
                }

                AkGameObj gameObj = _flatScreenListener.GetComponent<AkGameObj>();
                if (gameObj == null)
                {
                    _flatScreenListener.AddComponent<AkGameObj>();
                }

                _flatScreenListener.SetActive(true);
                latestAudioListenerObject = _flatScreenListener;
                _flatScreenCameraMotor.ReadyToGo = true;
            }
            else
            {
                // VR mode will be ignored on build, while the camera scene is run through with VR.
                Object.Destroy(_flatScreenListener);

                // In VR mode, the VR camera object itself is registered as the audio listener
                // object, and the flat-screen listener is destroyed.
                _vrCameraMotor = GetComponent<CurveTrackingCamera>();
                _vrCameraMotor.MyCamera = _vrCamera.GetComponent<Camera>();
                latestAudioListenerObject = _vrCamera;
                _vrCameraMotor.ReadyToGo = true;
            }

            PlayfulAudio.RegisterListener(latestAudioListenerObject);

            // Preset settings (in case no screen data is provided)
            TempBlitResolution = new Vector2Int(1920, 1080);
        }

        /// <summary>
        /// Maps each virtual camera touched by StartCameraShake to the noise profile it had before,
        /// and is rebuilt on every start.
        /// </summary>
        private Dictionary<CinemachineVirtualCamera, NoiseSettings> _virtualCameraNoises;

        private bool _bUseTempBlit = false;
        /// <summary>
        /// Allocated on demand by SwapTempBuffer and reused while its size matches
        /// TempBlitResolution.
        /// </summary>
        private RenderTexture _tempBlitBuffer = null;
        
        /// <summary>
        /// Call before the flat-screen camera renders. If the buffer's size no longer matches
        /// TempBlitResolution, it is released and a new temporary texture is taken (24-bit depth,
        /// linear). The camera's output then goes into this buffer instead of the screen.
        /// </summary>
        public void SwapTempBuffer()
        {
            if (_tempBlitBuffer != null)
            {
                if (_tempBlitBuffer.width != TempBlitResolution.x || _tempBlitBuffer.height != TempBlitResolution.y)
                {
                    _tempBlitBuffer.Release();
                    _tempBlitBuffer = null;
                }
            }

            if (_tempBlitBuffer == null)
            {
                _tempBlitBuffer = RenderTexture.GetTemporary(TempBlitResolution.x, TempBlitResolution.y, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
                if (_tempBlitBuffer != null && !_tempBlitBuffer.IsCreated())
                {
                    _tempBlitBuffer.Create();
                }
            }

            _flatScreenCameraMotor.MyCamera.targetTexture = _tempBlitBuffer;
        }

        /// <summary>
        /// Call after rendering. It points the camera back at the screen and copies the buffer onto
        /// the screen; a null destination in Graphics.Blit means the screen.
        /// </summary>
        public void BlitTempBuffer()
        {
            _flatScreenCameraMotor.MyCamera.targetTexture = null;
            Graphics.Blit(_tempBlitBuffer, null);
        }
    }
}
