/*
 * Drives a full-screen overlay fade from a shared lock set: callers add a lock to request a
 * fade-out and remove it to release it. The ExistenceLock created in Awake is given
 * OnFadeStateChanged, which starts FadeOutRoutine or FadeInRoutine and stops the opposite one, and
 * Update polls the locks every frame. Fade state, routines, colors and death callbacks are static
 * and shared with the static API, which reaches the overlay through Instance, so Awake must have
 * run first. A Death fade hides the overlay and instead plays the death screen's circle effect
 * around the player's head on the camera fade controller.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System;
using Playful.SuperLucky.Utilities;
using UnityEngine.SceneManagement;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Global
{
    public class GlobalFadeController : MonoBehaviour
    {
        public static GlobalFadeController Instance { get; private set; }

        private static bool _isFadedOut = true;
        public static bool IsFadedOut => _isFadedOut;
        /// <summary>
        /// Also true while either fade routine is running, whereas IsFadeImageVisible counts only
        /// the fade-out routine.
        /// </summary>
        public static bool IsPartiallyFadedOut => _isFadedOut || _activeFadeInRoutine != null || _activeFadeOutRoutine != null;

        public enum DesiredFadeType
        {
            Normal,
            Death
        }

        private static DesiredFadeType _desiredFadeOutType = DesiredFadeType.Normal;
        private static DesiredFadeType _desiredFadeInType = DesiredFadeType.Normal;

        private static ExistenceLock _fadeManager;
        private static Coroutine _activeFadeInRoutine;
        /// <summary>
        /// Tracks the second fade-in routine, which finishes the fade after _activeFadeInRoutine
        /// has been cleared at the callback alpha.
        /// </summary>
        private static Coroutine _activeFadeInRoutineFinalization;
        private static Coroutine _activeFadeOutRoutine;
        
        private const bool UseCircleFadeIn = false;
        private const float DefaultFadeOutTime = .4f;
        private const float DefaultFadeInTime = .5f;
        private const float FudgeFadeInWaitTime = .1f;
        // NOTE: This is actually much longer than a frame, a better name would be "hitchDelta", or what Unity reports as "unscaleddeltatime" (the time between the last frame and now)
        private const double MinHitchDeltaTime = .1f;

        /// <summary>
        /// Fade-in waiters are released once alpha drops to this value. At 2 alpha per second from
        /// fully opaque, that is 0.375 s into the fade, before the overlay is fully clear.
        /// </summary>
        private const float AlphaRequiredBeforeTriggeringFadeInCallbacks = .25f;

        [FormerlySerializedAs("_blackOverlayImage")]
        [SerializeField]
        private Image _overlayImage = null;

        private static Color _currentFadeColor;
        [SerializeField]
        private Color _defaultFadeColor = Color.black;

        private static System.Action _onDeathCircleHalfClosed;
        private static System.Action _onDeathCircleClosed;

        /// <summary>
        /// Only the first controller registers, and later ones log and return. If the overlay is
        /// unassigned, no lock set is created. Bootstrapper scenes start fully transparent and not
        /// faded out; every other scene starts flagged as faded out.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                DebugPlayful.LogError("Instance not null, do multiple GlobalFadeControllers exist?");
                return;
            }
            Instance = this;

            if (_fadeManager != null)
            {
                DebugPlayful.LogError("_fadeManager not null, do multiple GlobalFadeControllers exist?");
                return;
            }

            if (_overlayImage == null)
            {
                DebugPlayful.LogError("_overlayImage undefined, fade not supported");
                return;
            }

            // Don't start faded out if on the bootstrapper.
            Scene scene = SceneManager.GetActiveScene();
            if (scene.name == "Bootstrapper" || scene.name == "BootstrapperHeavyLifting")
            {
                _isFadedOut = false;

                var alphaColor = _overlayImage.color;
                alphaColor.a = 0f;
                _overlayImage.color = alphaColor;
            }
            else
            {
                _isFadedOut = true;
            }

            // OnFadeStateChanged is bound to this instance, so the fade coroutines run on this
            // controller.
            _fadeManager = new ExistenceLock(OnFadeStateChanged);
            _fadeManager.AllowDuplicates = true;
        }

        [ContextMenu("Log Locks")]
        public void LogLocks()
        {
            _fadeManager.DebugLocks();
        }

        public static bool IsFadeImageVisible
        {
            get { return _isFadedOut || _activeFadeOutRoutine != null; }
        }

        /// <summary>
        /// The color is applied when the next fade-out starts and is reset to the default when a
        /// fade-in completes. If the overlay is already visible, the current locks are logged.
        /// </summary>
        public static void ApplyCustomFadeColor(Color colorToApply)
        {
            if (_currentFadeColor != Instance._defaultFadeColor)
                DebugPlayful.LogError("Multiple custom fade colors requested, only taking last");

            if(IsFadeImageVisible)
            {
                DebugPlayful.LogError("Custom fade color tryed to apply while fade was active, this custom color will be ignored, locks logged below");
                _fadeManager.DebugLocks();
            }

            _currentFadeColor = colorToApply;
        }

        /// <summary>
        /// Adds the lock without waiting. With instant set, the overlay alpha becomes 1 at once, so
        /// the fade-out routine reaches full opacity on its first step. Stored death callbacks are
        /// cleared here.
        /// </summary>
        public static void RequestFadeOutFireAndForget(UnityEngine.Object lockObject, DesiredFadeType fadeOutType = DesiredFadeType.Normal, bool instant = false)
        {
            if (instant)
            {
                var col = _currentFadeColor;
                col.a = 1;
                Instance._overlayImage.color = col;
            }

            _desiredFadeOutType = fadeOutType;
            _onDeathCircleHalfClosed = null;
            _onDeathCircleClosed = null;
            _fadeManager.AddLock(lockObject);
        }

        /// <summary>
        /// Waiting variant: for Death it stores the two callbacks, but if callbacks are already
        /// stored it logs and exits without adding a lock. After locking, it waits until no
        /// fade-out routine is running.
        /// </summary>
        public static IEnumerator RequestFadeOut(UnityEngine.Object lockObject, DesiredFadeType fadeOutType = DesiredFadeType.Normal, Action onDeathCircleHalfClosed = null, Action onDeathCircleClosed = null)
        {
            _desiredFadeOutType = fadeOutType;

            if (fadeOutType == DesiredFadeType.Death)
            {
                if ( _onDeathCircleHalfClosed != null|| _onDeathCircleClosed != null)
                {
                    DebugPlayful.LogError("Couldn't handle deathfade because callbacks already set somewhere else");
                    yield break;
                }
                else
                {
                    _onDeathCircleHalfClosed = onDeathCircleHalfClosed;
                    _onDeathCircleClosed = onDeathCircleClosed;
                }
            }
            
            _fadeManager.AddLock(lockObject);
            yield return new WaitUntil(() => { return _activeFadeOutRoutine == null; });
        }

        /// <summary>
        /// The fade-in type is recorded before the lock is removed, so the fade-in started from the
        /// lock change reads it.
        /// </summary>
        public static void ReleaseFadeOutFireAndForget(UnityEngine.Object lockObject, DesiredFadeType fadeInType = DesiredFadeType.Normal)
        {
            _desiredFadeInType = fadeInType;
            _fadeManager.RemoveLock(lockObject);
        }

        /// <summary>
        /// Waits until no lock remains from any holder, then until _activeFadeInRoutine is cleared.
        /// That happens when alpha reaches 0.25, not when the overlay is fully clear.
        /// </summary>
        public static IEnumerator ReleaseFadeOut(UnityEngine.Object lockObject, DesiredFadeType fadeInType = DesiredFadeType.Normal)
        {
            ReleaseFadeOutFireAndForget(lockObject, fadeInType);
            while (_fadeManager.IsLocked)
            {
                yield return null;
            }

            yield return new WaitUntil(() => { return _activeFadeInRoutine == null; });
        }

        /// <summary>
        /// Returns null when there is no CameraManager, and death fades then skip setting the
        /// camera intensity.
        /// </summary>
        private CameraFadeController GetDeathFadeController()
        {
            if (CameraManager.Instance != null)
                return CameraManager.Instance.GetTopLevelFadeController();
            else
                return null;
        }

        /// <summary>
        /// A true argument stops both fade-in routines, including the finishing one, and starts a
        /// fade-out from the current alpha. A false argument stops the fade-out and marks the
        /// screen as not faded out at once, before the fade-in has run.
        /// </summary>
        private void OnFadeStateChanged(bool faded)
        {
            if (faded)
            {
                if (_activeFadeInRoutine != null)
                {
                    StopCoroutine(_activeFadeInRoutine);
                    _activeFadeInRoutine = null;
                }
                if (_activeFadeInRoutineFinalization != null)
                {
                    StopCoroutine(_activeFadeInRoutineFinalization);
                    _activeFadeInRoutineFinalization = null;
                }
                _activeFadeOutRoutine = StartCoroutine(FadeOutRoutine());
            }
            else
            {
                if (_activeFadeOutRoutine != null)
                {
                    StopCoroutine(_activeFadeOutRoutine);
                    _activeFadeOutRoutine = null;
                }
                _isFadedOut = false;
                _activeFadeInRoutine = StartCoroutine(FadeInRoutine());
            }
        }

        /// <summary>
        /// A frame counts as a hitch when unscaled delta time is at least 0.1 s, which is below 10
        /// frames per second.
        /// </summary>
        private bool CheckForHitchFrame()
        {
            float deltaTime = UnityEngine.Time.unscaledDeltaTime;
            if (deltaTime >= MinHitchDeltaTime)
            {
                return true;
            }
            return false;
        }

        private IEnumerator FadeInRoutine()
        {
            // Sometimes we load things synchronously and this can result in different initial delta times
            // We've had problems with transitions that depend upon time going up to the right rate, so
            // delay another frame if we detect that we have a hitch frame.
            if (CheckForHitchFrame())
            {
                yield return null;
            }

            // After the optional hitch frame, waits 0.1 s of real time before alpha starts
            // dropping.
            yield return new WaitForSecondsRealtime(FudgeFadeInWaitTime);

            // Reset to normal after applying for the next time.
            while (true)
            {
                if (CheckForHitchFrame())
                {
                    yield return null; // We had a hitch, so we should pause another frame for our estimate of dt to be more correct.
                }

                if (_desiredFadeInType == DesiredFadeType.Death)
                {
                    _desiredFadeInType = DesiredFadeType.Normal;
                }

                bool shouldTriggerCallbacks = false;
                bool doneFade = false;
                if (_desiredFadeInType == DesiredFadeType.Normal)
                {
                    // At 2 alpha per second on unscaled time, a fully opaque overlay at 60 fps
                    // loses about 0.033 per frame and clears in about 0.5 s.
                    float fadeSpeed = 1.0f / DefaultFadeInTime;
                    Color fadeColor = _overlayImage.color;

                    fadeColor.a = Mathf.MoveTowards(fadeColor.a, 0.0f, UnityEngine.Time.unscaledDeltaTime * fadeSpeed);

                    _overlayImage.color = fadeColor;

                    shouldTriggerCallbacks = fadeColor.a <= AlphaRequiredBeforeTriggeringFadeInCallbacks;

                    if (fadeColor.a <= 0)
                    {
                        doneFade = true;
                    }
                }
                else if (_desiredFadeInType == DesiredFadeType.Death)
                {
                    _overlayImage.gameObject.SetActive(false);
                    CameraFadeController controller = GetDeathFadeController();
                    if (controller != null)
                        controller.SetCurrentIntensity(0f);

                    Vector3 headPosition = Vector3.zero;
                    if(PlayerController.Instance != null)
                        headPosition = PlayerController.Instance.GetHeadViewportPosition();

                    yield return GameHook.Instance.DeathScreen.PlayCircleFadeIn(headPosition, controller);

                    shouldTriggerCallbacks = doneFade = true;
                }

                // This is the handoff. The routine clears _activeFadeInRoutine, which releases
                // ReleaseFadeOut waiters and IsPartiallyFadedOut, and starts a fresh routine
                // recorded as the finalization. That fresh routine sees _activeFadeInRoutine as
                // null, so it runs on to zero alpha instead of handing off again, after repeating
                // the 0.1 s wait.
                if (shouldTriggerCallbacks && _activeFadeInRoutine != null)
                {
                    _activeFadeInRoutineFinalization = _activeFadeInRoutine;

                    _activeFadeInRoutine = null;
                    _activeFadeInRoutineFinalization = StartCoroutine(FadeInRoutine());

                    yield break;
                }

                // On completion the overlay is hidden and the fade type and color go back to their
                // defaults, so a custom color lasts for only one fade cycle.
                if (doneFade)
                {
                    _desiredFadeInType = DesiredFadeType.Normal;
                    _activeFadeInRoutineFinalization = null;
                    _overlayImage.gameObject.SetActive(false);
                    _activeFadeInRoutine = null;

                    _currentFadeColor = _defaultFadeColor;
                    yield break;
                }

                yield return null;
            }

        }

        /// <summary>
        /// Runs until the overlay is fully opaque, or until a Death circle has played, and only
        /// then marks the screen as faded out.
        /// </summary>
        private IEnumerator FadeOutRoutine()
        {
            if (CheckForHitchFrame())
            {
                yield return null;
            }

            // Takes the fade color's RGB but keeps the overlay's alpha, so a fade-out that
            // interrupts a fade-in continues from the current opacity.
            _overlayImage.color = new Color(_currentFadeColor.r, _currentFadeColor.g, _currentFadeColor.b, _overlayImage.color.a);

            // Reset to normal after applying for the next time.
            while (true)
            {
                if (CheckForHitchFrame())
                {
                    yield return null; // We had a hitch, so we should pause another frame for our estimate of dt to be more correct.
                }

                bool doneFade = false;
                if (_desiredFadeOutType == DesiredFadeType.Normal)
                {
                    if (!_overlayImage.gameObject.activeSelf)
                        _overlayImage.gameObject.SetActive(true);

                    // At 2.5 alpha per second, a clear overlay at 60 fps gains about 0.042 per
                    // frame and reaches 1 after about 0.4 s.
                    float fadeSpeed = 1.0f / DefaultFadeOutTime;
                    Color fadeColor = _overlayImage.color;

                    fadeColor.a = Mathf.MoveTowards(fadeColor.a, 1.0f, UnityEngine.Time.unscaledDeltaTime * fadeSpeed);

                    _overlayImage.color = fadeColor;

                    if (fadeColor.a >= 1.0f)
                    {
                        doneFade = true;
                    }
                }
                else if (_desiredFadeOutType == DesiredFadeType.Death)
                {
                    // The overlay is hidden and the camera fade intensity set to 1. Without a
                    // player the circle is skipped, but the fade still counts as done.
                    _overlayImage.gameObject.SetActive(false);

                    CameraFadeController controller = GetDeathFadeController();
                    if (controller != null)
                        controller.SetCurrentIntensity(1f);

                    if (GameHook.Instance.DeathScreen != null)
                    {
                        if (PlayerController.Instance != null)
                            yield return GameHook.Instance.DeathScreen.PlayCircleFadeOut(PlayerController.Instance.GetHeadViewportPosition(), GetDeathFadeController(), _onDeathCircleHalfClosed, _onDeathCircleClosed);
                    }

                    doneFade = true;
                }

                if (doneFade)
                {
                    // This is required to fix an issue where the controller was waiting for a death fade that never came.
                    yield return null;

                    // Clearing the death callbacks here lets the next Death request store its own
                    // callbacks instead of being refused.
                    _isFadedOut = true;
                    _desiredFadeInType = DesiredFadeType.Normal;
                    _onDeathCircleHalfClosed = null;
                    _onDeathCircleClosed = null;

                    _activeFadeOutRoutine = null;
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Polls the locks every frame, and does nothing until Awake has created the lock set.
        /// </summary>
        private void Update()
        {
            if (_fadeManager != null)
            {
                _fadeManager.CheckLocks();
            }
        }
    }
}
