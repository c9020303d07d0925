/*
 * Drives the full-screen fade overlays found among this object's children through one intensity
 * value, where 0 hides them and 1 counts as fully faded out. FadeOut and FadeIn move the intensity
 * toward 1 or 0 at a constant rate in unscaled time, while FadeFromTo follows an animation curve
 * between two values in scaled time. Only one fade coroutine runs at a time: each start method
 * either stops the running fade through EndFade or, with overrideCurrentFade false, does nothing
 * while a fade runs. EndFade hides the overlays after a fade-in and swaps any override material
 * back to this component's copy of DefaultFadeMaterial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Playful.SuperLucky.Camera
{
    public class CameraFadeController : MonoBehaviour
    {
        public enum FadeDirection
        {
            None,
            In,
            Out,
        }

        /// <summary>
        /// True while a fade coroutine is driving the intensity.
        /// </summary>
        public bool IsFading { get; private set; }

        public float CurrentMinFade { get { return _minFadeAmount; } }
        public float CurrentFadeIntensity { get { return _currentFadeIntensity; } }

        public Color FadeColor = Color.black;
        public Material DefaultFadeMaterial;

        private float _currentFadeIntensity = 0;
        private Coroutine _currentFadeCoroutine;
        private PlayfulScreenOverlay[] _fadeOverlays;
        /// <summary>
        /// Linear 0 to 1 curve used when FadeFromTo gets no curve or one with no keys.
        /// </summary>
        private static readonly AnimationCurve DefaultFadeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        private FadeDirection _fadeDirection = FadeDirection.None;
        /// <summary>
        /// Copy of DefaultFadeMaterial made in Start and destroyed in OnDestroy; overlays return to
        /// it after an override.
        /// </summary>
        private Material _instancedFadeMaterial;
        /// <summary>
        /// Floor for every overlay's intensity; while it is above 0, EndFade leaves the overlays
        /// enabled after a fade-in.
        /// </summary>
        private float _minFadeAmount = 0;

        private Material _overrideMaterial;

        private void Start()
        {
            if (DefaultFadeMaterial != null)
            {
                _instancedFadeMaterial = new Material(DefaultFadeMaterial);
            }
            FindFadeOverlays();
        }

        private void OnDestroy()
        {
            if (_instancedFadeMaterial != null)
            {
                Destroy(_instancedFadeMaterial);
                _instancedFadeMaterial = null;
            }
        }

        /// <summary>
        /// Loading-screen overlays are disabled and dropped; only fade overlays are kept, and each
        /// gets the copied material, which is null if DefaultFadeMaterial was not set.
        /// </summary>
        private void FindFadeOverlays()
        {
            var localOverlays = new List<PlayfulScreenOverlay>();
            GetComponentsInChildren<PlayfulScreenOverlay>(true, localOverlays);

            for (int i = 0; i < localOverlays.Count; i++)
            {
                var overlay = localOverlays[i];
                if (overlay.TypeOfOverlay == PlayfulScreenOverlay.OverlayType.LoadingScreenOverlay)
                {
                    overlay.enabled = false;
                }
            }
            localOverlays.RemoveAll(overlay => overlay.TypeOfOverlay != PlayfulScreenOverlay.OverlayType.FadeOverlay);
            _fadeOverlays = localOverlays.ToArray();
            for (int i = 0; i < _fadeOverlays.Length; i++)
            {
                _fadeOverlays[i].SetOverlayMaterial(_instancedFadeMaterial);
            }
        }

        private void ApplyOverlayMaterial(Material material)
        {
            if (_fadeOverlays == null)
            {
                return;
            }

            for (int i = 0; i < _fadeOverlays.Length; i++)
            {
                PlayfulScreenOverlay overlay = _fadeOverlays[i];
                if (overlay == null)
                {
                    continue;
                }
                overlay.SetOverlayMaterial(material);
            }
        }

        /// <summary>
        /// A null material keeps the current one; a stored override tells EndFade that a restore is
        /// needed.
        /// </summary>
        private void SetOverrideMaterial(Material material)
        {
            if (material == null)
            {
                return;
            }
            _overrideMaterial = material;
            ApplyOverlayMaterial(material);
        }

        /// <summary>
        /// Example: with a floor of 0 and intensity 0.3 each overlay shows 0.3 and is enabled; at 0
        /// it is disabled, so a finished fade-in stops drawing.
        /// </summary>
        private void ApplyFadeIntensity()
        {
            if (_fadeOverlays == null)
            {
                return;
            }

            for (int i = 0; i < _fadeOverlays.Length; i++)
            {
                PlayfulScreenOverlay overlay = _fadeOverlays[i];
                if (overlay == null)
                {
                    continue;
                }
                overlay.OverlayIntensity = Mathf.Max(_minFadeAmount, _currentFadeIntensity);
                overlay.OverlayColor = FadeColor;
                overlay.enabled = overlay.OverlayIntensity > 0f;
            }
        }

        /// <summary>
        /// Sets the value at once without a coroutine and does not stop a running fade, which
        /// writes its own value on its next frame.
        /// </summary>
        public void SetCurrentIntensity(float newIntensity)
        {
            if (_fadeOverlays == null)
            {
                FindFadeOverlays();
            }
            _currentFadeIntensity = newIntensity;
            ApplyFadeIntensity();
        }

        public bool IsFadedOut()
        {
            return _currentFadeIntensity >= 1;
        }

        /// <summary>
        /// Fades from the current intensity, so a half-faded screen needs half the duration.
        /// Example: duration 0.25 gives a speed of 4 per second, so going from 0.5 to 1 takes 0.125
        /// s.
        /// </summary>
        public void FadeOut(float duration = 0.25f, float delay = 0, bool overrideCurrentFade = true)
        {
            if (_currentFadeCoroutine != null && overrideCurrentFade)
            {
                EndFade();
            }

            if (_currentFadeCoroutine == null)
            {
                _fadeDirection = FadeDirection.Out;
                _currentFadeCoroutine = StartCoroutine(FadeOverlay(duration, delay));
            }
        }

        /// <summary>
        /// Moves toward 0 like FadeOut; the override material is shown during the fade and swapped
        /// back by EndFade.
        /// </summary>
        public void FadeIn(float duration = 0.25f, float delay = 0, Material overrideMaterial = null, bool overrideCurrentFade = true)
        {
            if (_currentFadeCoroutine != null && overrideCurrentFade)
            {
                EndFade();
            }

            if (_currentFadeCoroutine == null)
            {
                _fadeDirection = FadeDirection.In;
                SetOverrideMaterial(overrideMaterial);
                
                _currentFadeCoroutine = StartCoroutine(FadeOverlay(duration, delay));
            }

        }

        public void FadeFromTo(float startValue, float endValue, float duration,
            AnimationCurve curve = null, Material overrideMaterial = null, bool overrideCurrentFade = true)
        {
            // Clearing the direction before EndFade means interrupting a fade-in does not disable
            // the overlays this routine is about to drive.
            if (_currentFadeCoroutine == null || overrideCurrentFade)
            {
                _fadeDirection = FadeDirection.None;
            }
            if (_currentFadeCoroutine != null && overrideCurrentFade)
            {
                EndFade();
            }

            if (_currentFadeCoroutine == null)
            {
                SetOverrideMaterial(overrideMaterial);
                _currentFadeCoroutine = StartCoroutine(FadeFromToRoutine(startValue, endValue, duration, curve));
            }
        }

        IEnumerator FadeFromToRoutine(float startValue, float endValue, float duration, AnimationCurve curve)
        {
            if (_fadeOverlays == null)
            {
                yield break;
            }

            IsFading = true;

            if (curve == null || curve.length < 1)
            {
                curve = DefaultFadeCurve;
            }

            // Progress is elapsed time over duration, capped at the curve's last key time.
            // Example: duration 2 s and 0.5 s elapsed give 0.25, and a linear curve from 0 to 1
            // yields intensity 0.25; a curve ending at 0.5 holds its last value for the second
            // half. LerpUnclamped lets curve values outside 0 to 1 overshoot the two ends.
            float curveMaxTime = curve[curve.length - 1].time;
            var timeRemaining = duration;
            while (timeRemaining > 0)
            {
                // Time.deltaTime is scaled, so this fade stalls while timeScale is 0, unlike
                // FadeOverlay.
                timeRemaining -= Time.deltaTime;
                _currentFadeIntensity = Mathf.LerpUnclamped(startValue, endValue,
                    curve.Evaluate(Mathf.Clamp((duration - timeRemaining) / duration, 0, curveMaxTime))
                );
                ApplyFadeIntensity();
                yield return null;
            }

            _currentFadeIntensity = endValue;
            IsFading = false;
            _currentFadeCoroutine = null;
        }

        IEnumerator FadeOverlay(float duration, float delay)
        {
            if (_fadeOverlays == null)
            {
                yield break;
            }
            IsFading = true;

            // Unscaled time keeps the delay and the fade running while the game is paused.
            float startTime = Time.unscaledTime;
            while (Time.unscaledTime < startTime + delay)
            {
                yield return null;
            }

            float fadeSpeed = 1f / duration;
            while (true)
            {
                if (_fadeDirection == FadeDirection.In)
                {
                    _currentFadeIntensity = Mathf.Max(0, _currentFadeIntensity - Time.unscaledDeltaTime * fadeSpeed);
                }
                else
                {
                    _currentFadeIntensity = Mathf.Min(1, _currentFadeIntensity + Time.unscaledDeltaTime * fadeSpeed);
                }

                ApplyFadeIntensity();
                if (_fadeDirection == FadeDirection.In && _currentFadeIntensity <= 0 ||
                    _fadeDirection == FadeDirection.Out && _currentFadeIntensity >= 1)
                {
                    // EndFade stops this coroutine, clears its handle and restores any override
                    // material; break leaves the loop.
                    EndFade();
                    break;
                }
                yield return null;
            }
        }

        public void EndFade()
        {
            // Overlays are disabled only after a fade-in with no floor; after a fade-out they stay
            // on and keep covering the screen.
            if (_fadeDirection == FadeDirection.In && _minFadeAmount <= 0)
            {
                for (int i = 0; i < _fadeOverlays.Length; i++)
                {
                    PlayfulScreenOverlay overlay = _fadeOverlays[i];
                    if (overlay == null)
                    {
                        continue;
                    }
                    overlay.enabled = false;
                }
            }

            IsFading = false;
            if (_currentFadeCoroutine != null)
            {
                StopCoroutine(_currentFadeCoroutine);
                _currentFadeCoroutine = null;
            }

            if (_overrideMaterial != null)
            {
                _overrideMaterial = null;
                // Goes back to the instanced copy of DefaultFadeMaterial from Start.
                ApplyOverlayMaterial(_instancedFadeMaterial);
            }
        }


    }
}
