/*
 * Runs one camera-shake and rumble effect for a fixed duration, active only while the player is
 * within range. A caller adds the component and must call SetInitParams before Start runs. Start
 * clones the profile's rumble at zero scale and launches UpdateRoutine through StaticCoroutine
 * rather than on this component. At the end of each frame the routine checks elapsed time and
 * drops any rumble or shake the player has turned off. Each time the player crosses the range
 * boundary, it starts or stops the shake and sets the rumble scale to 1 or 0. Destroying the
 * component, whether by timeout or from outside, cancels the routine and stops both effects.
 */
using Cinemachine;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
public class TraumaObject : MonoBehaviour
{
    private TraumaProfile _trauma;
    private float _duration;
    /// <summary>
    /// Squared range, compared against the squared player distance so no square root is needed.
    /// float.MaxValue effectively means unlimited range.
    /// </summary>
    private float _maxRangeSqr;
    /// <summary>
    /// Starts false, so the first frame the player is in range counts as entering and starts the
    /// effects.
    /// </summary>
    private bool _wasInRange;
    /// <summary>
    /// Makes StartCameraShake and StopCameraShake act once per range transition. It is set true
    /// even when CameraManager is missing or shake is disabled.
    /// </summary>
    private bool _cameraShaking;

    private RumbleProfile _rumble;
    private float _startTime;
    private Coroutine _updateRoutine;

    public void SetInitParams(TraumaProfile trauma, float duration, float maxRangeSqr)
    {
        _trauma = trauma;
        _duration = duration;
        _maxRangeSqr = maxRangeSqr;
    }

    private void Start()
    {
        // Destroy if the profiles are null or the scene is not loaded
        if (_trauma == null || GameConfiguration.Instance == null || !GameConfiguration.Instance.IsSceneActiveAndReady)
        {
            // Destroys only this component, not its GameObject.
            Destroy(this);
            return;
        }

        _startTime = Time.time;

        // Set up the rumble
        if (PersistentSettings.Instance.RumbleEnabled && _trauma.RumbleProfile != null)
        {
            // Works on a copy so that changing Duration, PlayOnce and scale leaves the shared
            // profile asset untouched. HideAndDontSave keeps the copy out of the hierarchy and out
            // of saved data.
            _rumble = Instantiate(_trauma.RumbleProfile);
            _rumble.hideFlags = HideFlags.HideAndDontSave;
            _rumble.Duration = _duration;
            _rumble.PlayOnce = true;

            // Start rumble at 0 scale
            _rumble.TransientScaleByAmount = 0f;
            // The rumble plays silently until UpdateRoutine raises its scale to 1 when the player
            // enters range.
            _rumble.TryPlay(true);
        }

        _updateRoutine = StaticCoroutine.Do(UpdateRoutine());
    }

    private void OnDestroy()
    {
        // Cleanup runs only if Start got as far as launching the routine; an early destroy in
        // Start has nothing to stop.
        if (_updateRoutine != null)
        {
            StaticCoroutine.Cancel(_updateRoutine);
            _updateRoutine = null;

            StopCameraShake();
            KillRumble();
        }
    }

    private void StartCameraShake()
    {
        if (_cameraShaking)
        {
            return;
        }

        if (CameraManager.Instance != null && PersistentSettings.Instance.ScreenShakeEnabled)
        {
            // Each time the player re-enters range, the shake restarts with the full duration, not
            // the time remaining.
            CameraManager.Instance.StartCameraShake(_trauma.ShakeProfile, _duration);
        }

        _cameraShaking = true;
    }

    private void StopCameraShake()
    {
        if (!_cameraShaking)
        {
            return;
        }

        if (CameraManager.Instance != null)
        {
            CameraManager.Instance.StopCameraShake();
        }

        _cameraShaking = false;
    }

    private void KillRumble()
    {
        if (_rumble != null)
        {
            _rumble.Stop();
            _rumble = null;
        }
    }

    private IEnumerator UpdateRoutine()
    {
        while (true)
        {
            // Checks run after the frame renders. Destroy leads to OnDestroy, which cancels this
            // routine and stops the effects.
            yield return new WaitForEndOfFrame();

            // Kill if the time is up
            if (Time.time - _startTime > _duration)
            {
                Destroy(this);
                yield break;
            }

            // Kill the rumble profile if the rumble is disabled
            if (_rumble != null && !PersistentSettings.Instance.RumbleEnabled)
            {
                KillRumble();
            }

            // Kill the camera shake if it is disabled
            if (_cameraShaking && !PersistentSettings.Instance.ScreenShakeEnabled)
            {
                StopCameraShake();
            }

            // Determine the distance flags
            bool isInRange = Vector3.SqrMagnitude(PlayerController.Instance.transform.position - transform.position) <= _maxRangeSqr;

            // Acts only on changes, so the shake is not restarted every frame.
            if (_wasInRange != isInRange)
            {
                _wasInRange = isInRange;

                if (isInRange)
                {
                    // Entered range, start the effects
                    StartCameraShake();

                    if (_rumble != null)
                    {
                        _rumble.TransientScaleByAmount = 1f;
                    }
                }
                else
                {
                    // Exited range, stop the effects
                    StopCameraShake();

                    if (_rumble != null)
                    {
                        _rumble.TransientScaleByAmount = 0f;
                    }
                }
            }
        }
    }
}
}
