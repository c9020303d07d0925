/*
 * Runs a cutscene held in a PlayableDirector on this object or a child, and wraps its playback
 * with fades, player locks, camera and HUD changes, custom character shadows and shared triggers.
 * A start comes from OnEnable, from the scene-loaded callback registered in Awake, or from a
 * manual call. StartSequence finds the director and pauses or deactivates it, then
 * InitializeRoutine applies each setting and plays it. Update polls the director's time each frame
 * and, at the end, either runs ShutdownRoutine, which undoes the setup, or only sends completion
 * events. The _initialized, _shuttingDown and _sentEvents flags keep the end check, the shutdown
 * and the completion events from running twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Playful.Events;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Sequences;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.Unity.Utility;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Timeline
{
    public class TimelineHelper : PlayerControlOverride
    {
        /// <summary>
        /// The settle sphere cast in InitializeRoutine starts this many units above the target
        /// position and moves up to PlayerSettleDownTraceDistance downward, so ground from about 1
        /// unit above to about 9 units below the target can be found.
        /// </summary>
        private const float PlayerSettleUpTraceDistance = 1.0f;
        private const float PlayerSettleDownTraceDistance = 10.0f;

        // PlayMode
        private enum StartPlayMode
        {
            /// <summary>
            /// Starts each time the component is enabled, through OnEnable.
            /// </summary>
            OnEnable,
            /// <summary>
            /// Starts on every GameConfiguration.OnAllScenesLoaded event.
            /// </summary>
            OnSceneLoadAlways,
            /// <summary>
            /// Starts on OnAllScenesLoaded only when GameConfiguration reports a fresh start;
            /// otherwise the cutscene drops out of the active cutscene list.
            /// </summary>
            OnSceneLoadOnce,
            /// <summary>
            /// Never starts on its own; ManualStartSequence switches to this mode.
            /// </summary>
            Manual
        }

        [Header("PlayMode")]
        [SerializeField] private StartPlayMode _startOnSceneActivationMode;

        /// <summary>
        /// Set on each StartSequence by FindPlayableDirector, which returns this cached value once
        /// it has been found; the director may sit on this object or on a child.
        /// </summary>
        private PlayableDirector _playableDirector;

        private DirectorUpdateMode _directorUpdateMode = DirectorUpdateMode.GameTime;

        // Triggers

        [Header("Triggers - OnStart")]
        [Tooltip("The trigger which is sent before the Timeline or any fades have started")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _triggerOnStartBeforeFade;

        [Tooltip("The trigger which is sent when the Timeline has started playing")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger), FormerlySerializedAs("_timelineStartedTrigger")] private string _triggerOnStartAfterFade;

        /// <summary>
        /// Each of the four triggers is skipped when left empty; the end-after-fade trigger goes
        /// through SendCompletionEvents, so it is sent at most once per run.
        /// </summary>
        [Header("Triggers - OnEnd")]
        [Tooltip("The trigger which is sent when the Timeline has finished playing")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _triggerOnEndBeforeFade;

        [Tooltip("The trigger which is sent when the Timeline has ended and any fades have completed")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger), FormerlySerializedAs("_timelineEndedTrigger")] private string _triggerOnEndAfterFade;

        [Header("Camera")]
        [SerializeField] private bool _disableMainCameraOnStart;

        /// <summary>
        /// When set, InitializeRoutine requests a global fade-out before setup and releases it
        /// after the director starts playing, so the setup steps happen behind the fade.
        /// </summary>
        [SerializeField] private bool _applyFadeInAtBeginning;
        /// <summary>
        /// When set, ShutdownRoutine requests a fade-out before restoring state, but only if
        /// initialization had completed; the fade is released near the end of ShutdownRoutine.
        /// </summary>
        [SerializeField] private bool _applyFadeOutAtEnd;

        /// <summary>
        /// Sent as a CameraHintEvent to the free-look camera modifier's transform in
        /// SendCompletionEvents.
        /// </summary>
        [SerializeField] private CameraHint _cameraHintAfterTimeline;

        [Header("Shadows")]
        [SerializeField] private ShadowSettings _shadowSettings;
        /// <summary>
        /// The serialized fields configure an override of CharShadowRenderer while the timeline
        /// plays; the two NonSerialized fields are runtime state that SetupShadows fills and that
        /// Update and ShutdownRoutine read.
        /// </summary>
        [Serializable]
        public struct ShadowSettings
        {
            public Transform ShadowTransform;
            public float ShadowWorldSize;
            public List<GameObject> ShadowCastingGameObject;
            public CharShadowRenderer.ShadowSize ShadowMapDimensions;
            public bool EnableHighQualityShadowMapDimensions;
            public CharShadowRenderer.ShadowSize HighQualityShadowMapDimensions;

            /// <summary>
            /// Renderers under ShadowCastingGameObject whose shadow casting mode is On; Update
            /// draws them each frame and ShutdownRoutine clears the list.
            /// </summary>
            [NonSerialized]
            public List<Renderer> ShadowCastingRenderers;
            /// <summary>
            /// The CharShadowRenderer map size captured before the override, which ShutdownRoutine
            /// restores.
            /// </summary>
            [NonSerialized]
            public CharShadowRenderer.ShadowSize PrevCharShadowDimensions;
        }

        [Header("Other")]
        [SerializeField] private bool _disableHUDOnStart = true;

        [SerializeField] private List<TimelineAnimEvents> _animEventsToPlayOnEnd;
        /// <summary>
        /// Each entry fires AnimEvent as a trigger on AnimatorObject when completion events are
        /// sent; entries with a null Animator are skipped.
        /// </summary>
        [Serializable]
        public struct TimelineAnimEvents
        {
            public Animator AnimatorObject;
            public string AnimEvent;
        }

        /// <summary>
        /// Hiding takes a position lock, a visual hide lock and control of the player for the whole
        /// timeline; ShutdownRoutine releases them through EnablePlayer(true).
        /// </summary>
        [SerializeField] private bool _hidePlayer;
        [SerializeField, Tooltip("Whether or not to lock the player during the timeline.\nWill always lock if Hide Player is true.")] private bool _lockPlayerPosition;
        /// <summary>
        /// Applies the teleport target's forward direction as the player's look direction at the
        /// start, and again at the end when an end target is set.
        /// </summary>
        [SerializeField] private bool _setPlayerRotationToTeleportTarget;

        /// <summary>
        /// Its position becomes the origin of the ground settle cast only when the player is locked
        /// but not hidden; its forward may also set the player's look direction.
        /// </summary>
        [SerializeField] private Transform _transformToTeleportPlayerToAtStart;
        /// <summary>
        /// At shutdown the player is warped straight to this position, with no ground cast.
        /// </summary>
        [SerializeField] private Transform _transformToTeleportPlayerToAtEnd;

        /// <summary>
        /// When true, extrapolation is forced to Hold and the end of playback runs ShutdownRoutine,
        /// which deactivates this object and the director; when false, the end only sends
        /// completion events and shutdown waits for OnDisable.
        /// </summary>
        [SerializeField,
         Tooltip("Allow timeline to disable itself, restore all game/camera state, and synchronize completion events with fade routine. Should only be false in very special cases")]
        [FormerlySerializedAs("_disableTimelineWhenFinished")]
        private bool _cleanupAndDisableWhenFinished = true;

        [SerializeField] private bool _disableCoinsDuringTimeline = false;
        /// <summary>
        /// Matched as substrings against the lowercased name of a trinket's EffectData, so any
        /// effect whose name contains either entry counts as a coin.
        /// </summary>
        private static readonly string[] CoinTrinketMatches = { "collectcoinsmall", "collectcoinlarge" };
        /// <summary>
        /// Coins deactivated at the start and reactivated and cleared at shutdown; entries
        /// destroyed in the meantime are skipped.
        /// </summary>
        private readonly List<Trinket> _trinketsToReenable = new();

        [SerializeField] private bool _hackForceCameraWaveOnEnd = false;
        /// <summary>
        /// When set, Update requests a fade-out once director time is within 4 of the duration;
        /// ShutdownRoutine or OnDisable releases it.
        /// </summary>
        [SerializeField] private bool _hackStartFadeBeforeTimelineEnds = false;
        [SerializeField] private bool _snapGameplayCameraToMatchTimelineCameraOrientation = true;

        /// <summary>
        /// Set only after InitializeRoutine has started the director; until then Update does
        /// nothing, and OnDisable uses this flag to tell an unstarted run from a finished one.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Guards SendCompletionEvents so that Update, which may call it on every frame after the
        /// end, and ShutdownRoutine send completion only once per run; StartSequence resets it.
        /// </summary>
        private bool _sentEvents;
        /// <summary>
        /// Stops Update from starting ShutdownRoutine again on later frames.
        /// </summary>
        private bool _shuttingDown;
        private bool _hasRequestedHackEarlyFade;

        [ContextMenu("Force Start Timeline")]
        private void ForceStartTimeline()
        {
            StartSequence();
        }

        /// <summary>
        /// Fires the animator triggers, the end-after-fade trigger and the after-timeline camera
        /// hint, in that order, at most once between starts.
        /// </summary>
        private void SendCompletionEvents()
        {
            if (_sentEvents) {
                return;
            }

            _sentEvents = true;

            for (var a = 0; a < _animEventsToPlayOnEnd.Count; a++) {
                if (_animEventsToPlayOnEnd[a].AnimatorObject != null) {
                    _animEventsToPlayOnEnd[a].AnimatorObject.SetTrigger(_animEventsToPlayOnEnd[a].AnimEvent);
                }
            }

            if (!string.IsNullOrEmpty(_triggerOnEndAfterFade)) {
                SharedTrigger.Send(_triggerOnEndAfterFade, gameObject, ClockworkTriggerType.Manual);
            }

            if (_cameraHintAfterTimeline != null) {
                CameraManager.Instance.FreeLookCameraModifier.transform.SendEvent(new CameraHintEvent(this, _cameraHintAfterTimeline));
            }
        }

        /// <summary>
        /// Only the two scene-load modes subscribe and register with CutsceneSequence here, so the
        /// cutscene counts as active before the load event fires; the OnEnable and Manual modes
        /// return early and register later in InitializeRoutine.
        /// </summary>
        private void Awake()
        {
            // register to sequence if using Sequential Cutscenes
            switch (_startOnSceneActivationMode) {
                case StartPlayMode.OnSceneLoadAlways:
                    GameConfiguration.OnAllScenesLoaded += StartSequence;
                    break;
                case StartPlayMode.OnSceneLoadOnce:
                    GameConfiguration.OnAllScenesLoaded += StartSequenceIfFreshStart;
                    break;
                default:
                    return;
            }

            CutsceneSequence.AddActiveCutscene(this);
        }

        void Start()
        {
            Player.PlayerCostumeSwapper.AutoApply(gameObject);
        }

        private void OnDestroy()
        {
            // Both handlers are removed whatever the mode; removing a delegate that was never
            // added has no effect.
            GameConfiguration.OnAllScenesLoaded -= StartSequence;
            GameConfiguration.OnAllScenesLoaded -= StartSequenceIfFreshStart;
        }

        public void ManualStartSequence()
        {
            // Switching to Manual also stops later OnEnable calls from starting the timeline on
            // their own.
            _startOnSceneActivationMode = StartPlayMode.Manual;
            StartSequence();
        }

        /// <summary>
        /// Writes the update and wrap modes to the director cached by an earlier
        /// FindPlayableDirector or StartSequence call before starting; a Hold wrap is still forced
        /// later when cleanup is enabled.
        /// </summary>
        public void ManualStartSequence(DirectorUpdateMode directorUpdateMode = DirectorUpdateMode.GameTime, DirectorWrapMode directorWrapMode = DirectorWrapMode.Hold)
        {
            _playableDirector.timeUpdateMode = directorUpdateMode;
            _playableDirector.extrapolationMode = directorWrapMode;

            ManualStartSequence();
        }

        /// <summary>
        /// Steps the director by hand: with time 2.0 and deltaTime 0.5 it evaluates the frame at
        /// 2.5. Nothing happens unless the director is enabled and playing.
        /// </summary>
        public void ManualUpdateDirector(double deltaTime)
        {
            if (_playableDirector != null && _playableDirector.enabled && _playableDirector.state == PlayState.Playing) {
                _playableDirector.time += deltaTime;
                _playableDirector.Evaluate();
            }
        }

        /// <summary>
        /// Awake already registered this cutscene, so on a non-fresh start it unregisters instead
        /// of playing.
        /// </summary>
        private void StartSequenceIfFreshStart()
        {
            if (!GameConfiguration.Instance.IsFreshStart) {
                CutsceneSequence.RemoveActiveCutscene(this);
                return;
            }

            StartSequence();
        }

        /// <summary>
        /// Entry point for all start modes. It bails out when the object is inactive in the
        /// hierarchy or the player is dead, resets the per-run flags, then readies the director and
        /// hands off to InitializeRoutine.
        /// </summary>
        private void StartSequence()
        {
            if (!gameObject.activeInHierarchy || PlayerController.IsPlayerDeadForReals()) {
                return;
            }

            _shuttingDown = false;
            _sentEvents = false;
            _hasRequestedHackEarlyFade = false;

            _playableDirector = FindPlayableDirector();
            if (_playableDirector == null) {
                DebugPlayful.LogErrorFormat("Can't play {0} because we don't have a playable director in our children!", name);
                return;
            }

            // since timelines are killed by destroying the game object
            // we have to manually make sure we are not concurrently running a timeline
            if (_playableDirector.gameObject != gameObject) {
                _playableDirector.gameObject.SetActive(false);
            }
            else {
                // Deactivating a director on this same object would also disable this component,
                // so the director is posed at its first frame and paused instead, until
                // InitializeRoutine calls Play.
                _playableDirector.Play();
                _playableDirector.Evaluate();
                _playableDirector.Pause();
            }

            StartCoroutine(InitializeRoutine());
        }

        /// <summary>
        /// Applies the start-up settings in a fixed order across frames: an optional wait for the
        /// demo wrapper, input lock, start trigger, fade, coin hiding, a wait for scene readiness,
        /// camera and HUD changes, player hide or lock, shadows, then Play. _initialized is set
        /// last, so Update only measures a director that is actually playing.
        /// </summary>
        private IEnumerator InitializeRoutine()
        {
            if (GameConfiguration.Instance.IsDemo) {
                yield return new WaitUntil(() => CutsceneSequence.DemoWrapperFinished);
            }

            // Registering here covers the OnEnable and Manual modes, which skip registration in
            // Awake.
            CutsceneSequence.AddActiveCutscene(this);

            // Input is locked only for the fade and setup stretch; the lock is removed below, just
            // before the hide or position lock is applied.
            if (_hidePlayer || _lockPlayerPosition) {
                if (PlayerController.Instance != null) {
                    PlayerController.Instance.AddInputLock(this);
                }
            }

            if (!string.IsNullOrEmpty(_triggerOnStartBeforeFade)) {
                SharedTrigger.Send(_triggerOnStartBeforeFade, gameObject, ClockworkTriggerType.Manual);
            }

            if (_applyFadeInAtBeginning) {
                yield return GlobalFadeController.RequestFadeOut(this);
            }

            if (_disableCoinsDuringTimeline) {
                Trinket[] allTrinkets = FindObjectsOfType<Trinket>();
                foreach (Trinket trinket in allTrinkets) {
                    if (trinket.EffectData != null && CoinTrinketMatches.Any(x => trinket.EffectData.name.ToLower().Contains(x))) {
                        _trinketsToReenable.Add(trinket);
                        trinket.gameObject.SetActive(false);
                    }
                }
            }

            // Polled each frame because the scene may not be ready yet; a player death during
            // these waits ends the run through ShutdownRoutine without playing.
            while (GameConfiguration.Instance == null || !GameConfiguration.Instance.IsSceneActiveAndReady) {
                yield return null;
            }

            if (PlayerController.IsPlayerDeadForReals()) {
                StartCoroutine(ShutdownRoutine());
                yield break;
            }

            PlayerHeadLookController.AddDisableMainCameraLock(this);

            // hack: flatscreen camera components on timeline instance were having different effects applied
            if (_disableMainCameraOnStart) {
                var cameraManager = CameraManager.Instance;
                if (cameraManager != null) {
                    cameraManager.DisableMainCamera();
                }

                if (cameraManager != null && cameraManager.FlatScreenCamera != null) {
                    // Each track output bound to a GameObject with a Camera gets the culling mask
                    // of the camera returned by GetCameraComponent; unbound tracks and non-camera
                    // bindings are skipped.
                    var correctCamera = cameraManager.GetCameraComponent();
                    var directorAsset = _playableDirector.playableAsset;
                    foreach (var output in directorAsset.outputs) {
                        var track = output.sourceObject as PlayableAsset;
                        if (track == null) {
                            continue;
                        }

                        var go = _playableDirector.GetGenericBinding(track) as GameObject;
                        if (go != null) {
                            var cam = go.GetComponent<UnityEngine.Camera>();
                            if (cam != null) {
                                cam.cullingMask = correctCamera.cullingMask;
                            }
                        }
                    }
                }
            }

            if (_disableHUDOnStart) {
                FlatscreenHUDCamera.Instance.AddHideHudLock(gameObject);
            }

            if (!string.IsNullOrEmpty(_triggerOnStartAfterFade)) {
                SharedTrigger.Send(_triggerOnStartAfterFade, gameObject, ClockworkTriggerType.Manual);
            }

            if (_hidePlayer || _lockPlayerPosition) {
                if (PlayerController.Instance != null) {
                    PlayerController.Instance.RemoveInputLock(this);
                }
            }

            if (_hidePlayer) {
                EnablePlayer(false);
            }
            else if (_lockPlayerPosition && PlayerController.Instance != null) {
                Vector3 pos = PlayerController.Instance.transform.position;

                // sphere cast down to get the ground below the player
                if (_transformToTeleportPlayerToAtStart != null) {
                    pos = _transformToTeleportPlayerToAtStart.position;
                }

                RaycastHit hit;
                float sphereRadius;
                if (PlayerController.Instance.Collider != null) {
                    sphereRadius = PlayerController.Instance.Collider.radius;
                }
                else {
                    sphereRadius = 1.0f;
                }

                // Drops the player onto ground found by a downward sphere cast from just above the
                // start position, using the collider radius or 1 when there is no collider,
                // ignoring triggers and hitting all layers. With pos.y 5 the centre sweeps from y
                // 6 down to y -4. On a miss the player stays put but is still position locked.
                if (Physics.SphereCast(pos + Vector3.up * PlayerSettleUpTraceDistance, sphereRadius, Vector3.down, out hit, PlayerSettleDownTraceDistance,
                        ~0, QueryTriggerInteraction.Ignore)) {
                    PlayerController.Instance.Warp(hit.point);
                }

                PlayerController.Instance.AddPositionLock(this);
            }

            if (_cleanupAndDisableWhenFinished) {
                // Hold keeps the director on its last frame rather than stopping it, so Update can
                // see the time reach the duration.
                _playableDirector.extrapolationMode = DirectorWrapMode.Hold;
            }

            SetupShadows();

            if (_setPlayerRotationToTeleportTarget && _transformToTeleportPlayerToAtStart != null && PlayerController.Instance != null) {
                PlayerController.Instance.VisualController.SetLookForward(_transformToTeleportPlayerToAtStart.forward);
            }

            // Reactivates a child director that StartSequence deactivated, then starts playback.
            _playableDirector.gameObject.SetActive(true);
            _playableDirector.Play();

            if (_applyFadeInAtBeginning) {
                yield return GlobalFadeController.ReleaseFadeOut(this);
            }

            _initialized = true;

            yield return null;
        }

        /// <summary>
        /// Undoes what InitializeRoutine set up, then sends completion and restores the player and
        /// shadows. It is also reached early from InitializeRoutine when the player is dead; in
        /// that case _initialized is false and no end fade is requested.
        /// </summary>
        private IEnumerator ShutdownRoutine()
        {
            if (!string.IsNullOrEmpty(_triggerOnEndBeforeFade)) {
                SharedTrigger.Send(_triggerOnEndBeforeFade, gameObject, ClockworkTriggerType.Manual);
            }

            if (_applyFadeOutAtEnd && _initialized) {
                yield return GlobalFadeController.RequestFadeOut(this);
            }

            // Releases the early fade that Update requested.
            if (_hasRequestedHackEarlyFade) {
                GlobalFadeController.ReleaseFadeOutFireAndForget(this);
            }

            if (_disableCoinsDuringTimeline) {
                foreach (Trinket t in _trinketsToReenable) {
                    if (t != null) {
                        t.gameObject.SetActive(true);
                    }
                }

                _trinketsToReenable.Clear();
            }

            // Cleared before this object is deactivated below, so the resulting OnDisable takes
            // its not-initialized branch instead of starting a second shutdown.
            _initialized = false;
            CutsceneSequence.RemoveActiveCutscene(this);

            PlayerHeadLookController.RemoveDisableMainCameraLock(this);

            if (_disableMainCameraOnStart) {
                var cameraManager = CameraManager.Instance;
                if (cameraManager != null) {
                    cameraManager.EnableMainCamera();
                }
            }

            if (_disableHUDOnStart) {
                FlatscreenHUDCamera.Instance.RemoveHideHudLock(gameObject);
            }

            // Guarded by _sentEvents, so a run that already sent completion from Update doesn't
            // send it again.
            SendCompletionEvents();

            if (_transformToTeleportPlayerToAtEnd != null && PlayerController.Instance != null) {
                PlayerController.Instance.Warp(_transformToTeleportPlayerToAtEnd.position);

                if (_setPlayerRotationToTeleportTarget) {
                    PlayerController.Instance.VisualController.SetLookForward(_transformToTeleportPlayerToAtEnd.forward);
                }
            }

            // Unhiding also releases the position lock taken in EnablePlayer(false); otherwise the
            // lock from the settle step is removed.
            if (_hidePlayer) {
                EnablePlayer(true);
            }
            else if (PlayerController.Instance != null) {
                PlayerController.Instance.RemovePositionLock(this);
            }

            // Reverts the CharShadowRenderer override and the player shadow hide lock applied in
            // SetupShadows.
            if (_shadowSettings.ShadowTransform != null) {
                CharShadowRenderer.Instance.UseOverriddenCameraInfo = false;
                CharShadowRenderer.Instance.SetShadowMapDimensions(_shadowSettings.PrevCharShadowDimensions);
                if (PlayerController.Instance != null && PlayerController.Instance.VisualController != null) {
                    PlayerController.Instance.VisualController.RemoveShadowHideLock(this);
                }
            }

            if (_shadowSettings.ShadowCastingRenderers != null) {
                _shadowSettings.ShadowCastingRenderers.Clear();
            }

            GlobalFadeController.ReleaseFadeOutFireAndForget(this);

            // Deactivating this object triggers OnDisable; the director's object is switched off
            // too, for the case where it is a child.
            if (_cleanupAndDisableWhenFinished) {
                gameObject.SetActive(false);
                _playableDirector.gameObject.SetActive(false);
            }
        }

        void OnEnable()
        {
            if (_startOnSceneActivationMode == StartPlayMode.OnEnable) {
                StartSequence();
            }
        }

        void OnDisable()
        {
            // it wasn't initialized yet, remove from cutscene sequence
            if (!_initialized) {
                CutsceneSequence.RemoveActiveCutscene(this);
            }
            // if we're disabling after the cutscene we have to run the shutdown routine
            else if (!_cleanupAndDisableWhenFinished) {
                _shuttingDown = true;
                // Shutdown is handed to StaticCoroutine.Do rather than StartCoroutine, because
                // coroutines started by this component stop once its GameObject is inactive.
                StaticCoroutine.Do(ShutdownRoutine());
            }

            // The early fade requested in Update is released even when shutdown doesn't run, so a
            // disabled cutscene doesn't keep holding it.
            if (_hasRequestedHackEarlyFade) {
                _hasRequestedHackEarlyFade = false;
                GlobalFadeController.ReleaseFadeOutFireAndForget(this);
            }
        }

        void Update()
        {
            if (!_initialized) {
                return;
            }

            // A dead player forces the duration to -1, so the end branch runs at once because any
            // time of 0 or more passes the check.
            float duration = (float) _playableDirector.duration;
            float time = (float) _playableDirector.time;

            if (PlayerController.IsPlayerDeadForReals()) {
                duration = -1;
            }

            // we can't evaluate the time here because if the timeline is using unscaled update time then it screws the animations
            if (time >= duration && !_shuttingDown) {
                // hack: snap the cinemachine camera back to the gameplay camera location
                if (_snapGameplayCameraToMatchTimelineCameraOrientation) {
                    var manager = CameraManager.Instance;
                    if (manager != null && manager.FreeLookCameraModifier != null) {
                        // The orbit snaps to the heading of Camera.main only while the free-look
                        // camera isn't live, so the gameplay camera resumes facing the way the
                        // timeline camera ended.
                        if (manager.CinemachineBrain != null && !manager.CinemachineBrain.IsLive(manager.CinemachineFreeLook) && UnityEngine.Camera.main != null) {
                            manager.FreeLookCameraModifier.SnapOrbitToHeading(CameraManager.GetHeading(UnityEngine.Camera.main.transform.eulerAngles.y));
                        }
                    }
                }

                // hack: rush time of day lighting conditions, play the headlook after the timeline sets the camera
                if (_hackForceCameraWaveOnEnd) {
                    CameraManager.Instance.GetFlatScreenCamera().LevelStartCinemachineHeadlook();
                }

                // With cleanup on, the return skips this frame's shadow drawing. Without cleanup
                // this branch runs on every later frame, and _sentEvents turns the repeated
                // SendCompletionEvents call into a no-op.
                if (_cleanupAndDisableWhenFinished) {
                    _shuttingDown = true;
                    StartCoroutine(ShutdownRoutine());
                    return;
                }
                else {
                    SendCompletionEvents();
                }
            }
            else if (!_hasRequestedHackEarlyFade && _hackStartFadeBeforeTimelineEnds) {
                // With a 20 second timeline the fade is requested once time reaches 16; a timeline
                // shorter than 4 seconds requests it on the first initialized frame.
                if (time >= duration - 4) {
                    _hasRequestedHackEarlyFade = true;
                    GlobalFadeController.RequestFadeOutFireAndForget(this, instant: false);
                }
            }

            // draw shadows while the timeline plays
            if (_shadowSettings.ShadowCastingRenderers != null) {
                for (int i = 0; i < _shadowSettings.ShadowCastingRenderers.Count; ++i) {
                    CharShadowRenderer.Instance.DrawShadow(_shadowSettings.ShadowCastingRenderers[i]);
                }
            }
        }

        /// <summary>
        /// Hides (false) or restores (true) the player. The position lock, control and visual hide
        /// lock are added or removed together, and horizontal velocity and its target are zeroed
        /// both ways so no momentum carries in or out. Hiding also forces the default state with no
        /// jump.
        /// </summary>
        private void EnablePlayer(bool enable)
        {
            PlayerController player = PlayerController.Instance;
            if (player == null) {
                return;
            }

            if (!enable) {
                player.AddPositionLock(this);
            }
            else {
                player.RemovePositionLock(this);
            }

            if (enable) {
                ReleaseControl();
                player.VisualController.RemoveVisualHideLock(this);
            }
            else {
                TakeControl();
                player.VisualController.AddVisualHideLock(this);
                player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            }

            player.SetXZVelocity(Vector3.zero);
            player.SetTargetXZVelocity(Vector3.zero);
        }

        /// <summary>
        /// Does nothing unless a shadow transform, at least one caster object and a positive world
        /// size are set. The high-quality size is picked only when the graphics shadow resolution
        /// is High or above and the flag is on; any size above x2048 is then lowered to x2048.
        /// </summary>
        private void SetupShadows()
        {
            if (_shadowSettings.ShadowTransform == null) {
                return;
            }

            if (_shadowSettings.ShadowCastingGameObject.Count == 0) {
                return;
            }

            if (_shadowSettings.ShadowWorldSize <= 0.0f) {
                return;
            }

            var dim = _shadowSettings.ShadowMapDimensions;
            if (GraphicsSettings.Instance.ShadowResolution >= GraphicsSettings.ResolutionType.High && _shadowSettings.EnableHighQualityShadowMapDimensions) {
                dim = _shadowSettings.HighQualityShadowMapDimensions;
            }

            if (dim > CharShadowRenderer.ShadowSize.x2048) {
                dim = CharShadowRenderer.ShadowSize.x2048;
            }

            if (PlayerController.Instance != null) {
                PlayerController.Instance.VisualController.AddShadowHideLock(this);
            }

            _shadowSettings.ShadowCastingRenderers = new List<Renderer>();
            _shadowSettings.PrevCharShadowDimensions = CharShadowRenderer.Instance.GetShadowMapDimensions();
            CharShadowRenderer.Instance.UseOverriddenCameraInfo = true;
            CharShadowRenderer.Instance.OverriddenCameraTransform = _shadowSettings.ShadowTransform;
            CharShadowRenderer.Instance.OverridenCameraSize = _shadowSettings.ShadowWorldSize;
            CharShadowRenderer.Instance.SetShadowMapDimensions(dim);

            for (int i = 0; i < _shadowSettings.ShadowCastingGameObject.Count; ++i) {
                // GetComponentsInChildren with no argument skips inactive renderers, and only
                // renderers whose casting mode is On are kept.
                Renderer[] renderers = _shadowSettings.ShadowCastingGameObject[i].GetComponentsInChildren<Renderer>();

                foreach (Renderer renderer in renderers) {
                    if (renderer.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.On) {
                        _shadowSettings.ShadowCastingRenderers.Add(renderer);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the shadow capture volume as a box hanging below the shadow transform, 50 units
        /// tall from its position downward and ShadowWorldSize*2 wide; a size of 5 gives a 10 x 50
        /// x 10 box.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (_shadowSettings.ShadowTransform != null) {
                Gizmos.color = Color.red;
                Gizmos.DrawWireCube(
                    _shadowSettings.ShadowTransform.position + new Vector3(0, -25, 0),
                    new Vector3(_shadowSettings.ShadowWorldSize * 2, 50, _shadowSettings.ShadowWorldSize * 2));
            }
        }

        /// <summary>
        /// Returns the cached director, or else the first PlayableDirector on this object or its
        /// children, inactive ones included, or null when there is none; the result is not cached
        /// here.
        /// </summary>
        public PlayableDirector FindPlayableDirector()
        {
            if (_playableDirector != null) {
                return _playableDirector;
            }

            // look for children
            return GetComponentInChildren<PlayableDirector>(true);
        }
    }
}
