/*
 * Steers a Cinemachine free-look camera toward requested camera hints. OnCameraHintRequested
 * filters incoming CameraHintEvents and stores them in an ordered set. SyncStateToValidHintsSet
 * makes the set's first element the active hint and applies or removes that hint's rig settings
 * override. After each free-look update, PostUpdateCallback moves the X and Y axes toward the
 * active hint, records player input as an interruption, and prunes hints that fail their checks.
 * With no hint and no input, leftover Y smoothing velocity keeps drifting the axis while it decays
 * to zero.
 */
using System;
using Cinemachine;
using Playful.Events;
using UnityEngine;
using Wintellect.PowerCollections;
using Playful.Unity.Utility;
using Playful.SuperLucky.Events;
using System.Collections.Generic;


namespace Playful.SuperLucky.Camera.Cinemachine
{
    public class CameraHintController : Element
    {

        // camera hints are shuffled continually, active camera hint should be top of the stack
        private CameraHintEvent _activeCameraHint;
        // passed in camera hints are added here. This is a set so that by-value comparisons for duplicates can be performed
        private OrderedSet<CameraHintEvent> _validCameraHints;

        private CinemachineFreeLook _freeLook;

        /// <summary>
        /// Velocity ref that Mathf.SmoothDamp uses while easing the Y axis toward a hint. When no
        /// hint is active, it keeps moving the axis and is damped toward zero.
        /// </summary>
        private float _smoothSpeedY;
        private float _smoothSpeedX;
        /// <summary>
        /// Velocity refs for the SmoothDamp calls that decelerate the two speeds above to zero. All
        /// four values are zeroed when input arrives while no hint is active.
        /// </summary>
        private float _smoothSpeedYDecel;
        private float _smoothSpeedXDecel;
        private DefaultFreeLookCameraModifier _freeLookModifier;

        /// <summary>
        /// Seconds after player input during which a request cannot be admitted by its Y direction
        /// alone. For example, input at t=5.0 blocks that path until t=5.2.
        /// </summary>
        private float _cooldownBeforeTryingAnotherPitchAfterInterruption = 0.2f;
        /// <summary>
        /// Starts far in the past, so at startup there is no cooldown and no hint's StartTime falls
        /// before an interruption.
        /// </summary>
        private float _lastInputInterruptionTime = -100;

        /// <summary>
        /// Hint sent out again when a pruned hint has ResetOnInvalidation set and failed its
        /// validity check.
        /// </summary>
        [SerializeField]
        private CameraHint _resetHint;
        private void Awake()
        {
            _validCameraHints = new OrderedSet<CameraHintEvent>();
        }
        private void Start()
        {
            Events.RegisterEventHandler<CameraHintEvent>(OnCameraHintRequested);
            _freeLook = GetComponent<CinemachineFreeLook>();
            _freeLookModifier = GetComponent<DefaultFreeLookCameraModifier>();

            // Runs PostUpdateCallback as part of the free-look's own update, so the axis values
            // written there land after Cinemachine's processing.
            _freeLook.m_PostUpdateHook = PostUpdateCallback;
        }
        public bool IsCameraHintActive()
        {
            // The set can be non-empty while _activeCameraHint is still null between syncs, so
            // both are checked.
            return _activeCameraHint != null || _validCameraHints.Count > 0;
        }
        public float GetMaxTargetTrackerZPos()
        {
            // Infinity means no limit, so a caller taking Mathf.Min against it leaves Z unchanged.
            return _activeCameraHint != null
                ? _activeCameraHint.CameraHint.MaxTargetTrackerZPos
                : float.PositiveInfinity;
        }
        private void PostUpdateCallback(CinemachineFreeLook vcam)
        {
            // During manual debug control, the active hint and its override are dropped every
            // frame but the set is kept. Hints take over again once debug control ends.
            if (CameraManager.DebugManualControlOverride)
            {
                if (_activeCameraHint != null)
                {
                    ClearActiveCameraHint();
                }
                return;
            }

            // Restores the active hint from the set after manual debug control has dropped it.
            SyncStateToValidHintsSet();

            // After the sync above, a true result guarantees _activeCameraHint is non-null.
            if (IsCameraHintActive())
            {
                CameraHint hint = _activeCameraHint.CameraHint;
                // A hint with no validity callback is always valid, and any hint passes during
                // FirstValidCheckDelay. For example, a hint started at 3.0 with a 0.5 delay cannot
                // fail before 3.5.
                bool isValid = _activeCameraHint.IsValid == null
                    || _activeCameraHint.IsValid.Invoke()
                    || Time.time < _activeCameraHint.StartTime + _activeCameraHint.CameraHint.FirstValidCheckDelay;
                bool ySplineNeedsPositioning = 
                    (hint.Spline == CameraHint.HintSpline.Y || hint.Spline == CameraHint.HintSpline.Both)
                       && Mathf.Abs(hint.YSplineValue - _freeLook.m_YAxis.Value) > 0.001f;
                // Compared as headings so equivalent angles count as reached. The 0.001 tolerance
                // stops endless tiny corrections.
                bool xAxisNeedsPositioning = 
                    (hint.Spline == CameraHint.HintSpline.X || hint.Spline == CameraHint.HintSpline.Both)
                       && Mathf.Abs(CameraManager.GetHeading(hint.XOrbitAngle) - CameraManager.GetHeading(_freeLook.m_XAxis.Value)) > 0.001f;
                bool hintNeedsPosition = xAxisNeedsPositioning || ySplineNeedsPositioning;

                // Orbit limits are written every frame even when no steering happens. Wrapping is
                // enabled only for the full -180..180 range.
                _freeLook.m_XAxis.m_MaxValue = hint.XOrbitAngleMax;
                _freeLook.m_XAxis.m_MinValue = hint.XOrbitAngleMin;
                _freeLook.m_XAxis.m_Wrap = Mathf.Approximately(hint.XOrbitAngleMin, -180) && Mathf.Approximately(hint.XOrbitAngleMax, 180);
                // A hint that started before the latest input is not steered again, so the
                // player's manual orbit stands.
                bool shouldIgnoreHint = _activeCameraHint.StartTime < _lastInputInterruptionTime;

                // either of the two axes of the free look are currently not at the hinted position
                if (!CinemachineTransposer.HasInput && isValid && hintNeedsPosition && !shouldIgnoreHint)
                {
                    // A zero duration snaps Y. Otherwise SmoothDamp eases it, capped at
                    // MaxYSplineSpeed, with _smoothSpeedY carrying velocity between frames.
                    if (MathUtility.IsZero(hint.YSplineTransitionDuration) && ySplineNeedsPositioning)
                    {
                        vcam.m_YAxis.Value = hint.YSplineValue;
                    }
                    else if (ySplineNeedsPositioning)
                    {
                        vcam.m_YAxis.Value = Mathf.SmoothDamp(vcam.m_YAxis.Value, hint.YSplineValue,
                            ref _smoothSpeedY, hint.YSplineTransitionDuration, hint.MaxYSplineSpeed);
                    }
                    if (xAxisNeedsPositioning)
                    {
                        // X is snapped rather than eased, and the heading bias is cleared so
                        // nothing offsets the hinted angle.
                        vcam.m_XAxis.Value = hint.XOrbitAngle;
                        vcam.m_Heading.m_Bias = 0;
                    }
                }
                else if (CinemachineTransposer.HasInput)
                {
                    // Input starts the request cooldown and marks every earlier hint as ignored.
                    // Hints that should clear on input are also removed right away.
                    _lastInputInterruptionTime = Time.time;
                    PruneValidHintsSet(ShouldClearHintOnInput);
                }

                // Validity and focus are rechecked every frame while a hint is active, whether or
                // not steering happened.
                PruneValidHintsSet(IsHintInvalidOrLostFocus);
            }
            else if (!CinemachineTransposer.HasInput)
            {
                // Lets the axes coast out of a finished transition, damped over each axis's decel
                // time, instead of stopping dead.
                if (Mathf.Abs(_smoothSpeedX) > 0.0001f)
                {
                    _smoothSpeedX = Mathf.SmoothDamp(_smoothSpeedX, 0, ref _smoothSpeedXDecel, vcam.m_XAxis.m_DecelTime);
                    vcam.m_XAxis.Value += _smoothSpeedX * Time.deltaTime;
                }
                if (Mathf.Abs(_smoothSpeedY) > 0.0001f)
                {
                    _smoothSpeedY = Mathf.SmoothDamp(_smoothSpeedY, 0, ref _smoothSpeedYDecel, vcam.m_YAxis.m_DecelTime);
                    vcam.m_YAxis.Value += _smoothSpeedY * Time.deltaTime;
                }
            }
            else
            {
                // Any input cancels leftover drift and its deceleration state.
                _smoothSpeedX = 0;
                _smoothSpeedY = 0;
                _smoothSpeedXDecel = 0;
                _smoothSpeedYDecel = 0;
            }
        }

        /// <summary>
        /// If the currently active CameraHint was an RigSettings camera hint, AND the freelook rig is STILL in an override, remove the override
        /// only prune if the hint being pruned is the active hint that's overriding the camera
        /// </summary>
        private void ClearActiveCameraHint()
        {
            // Removes the modifier's override only if it still equals this hint's override, so an
            // override installed by something else stays.
            if (  _activeCameraHint != null && _activeCameraHint.CameraHint.RigSettingsOverride != null
               && _freeLookModifier.RigSettingsOverride != null
               && _freeLookModifier.RigSettingsOverride.Equals(_activeCameraHint.CameraHint.RigSettingsOverride))
            {
                _freeLookModifier.RemoveFreeLookOverride();
            }
            _activeCameraHint = null;
        }

        private void OnCameraHintRequested(CameraHintEvent cameraHintRequest)
        {
            // Requests are dropped, not queued, while debug control is on.
            if (CameraManager.DebugManualControlOverride)
            {
                return;
            }
            // If we're already within the cooldown period, and the new camera hint would cause a pitch adjustment
            // don't accept the incoming camera hint
            cameraHintRequest.Accept();
            bool cooldownPeriod = Time.time 
                < _lastInputInterruptionTime + _cooldownBeforeTryingAnotherPitchAfterInterruption;
            // With no active hint, the current Y axis value is the baseline.
            float activeHintYPitch = _activeCameraHint != null 
                ? _activeCameraHint.CameraHint.YSplineValue 
                : _freeLook.m_YAxis.Value;

            // Upwards counts only above the baseline, Downwards only below it, and Either always.
            // For example, with a baseline of 0.5, a Downwards hint at 0.3 counts but one at 0.7
            // does not.
            bool newHintWouldCauseYSplineAdjustment = ( activeHintYPitch > cameraHintRequest.CameraHint.YSplineValue 
                                                        && cameraHintRequest.CameraHint.YDirection == CameraHint.HintYDirection.Downwards)
                || (activeHintYPitch < cameraHintRequest.CameraHint.YSplineValue 
                                                        && cameraHintRequest.CameraHint.YDirection == CameraHint.HintYDirection.Upwards)
                || cameraHintRequest.CameraHint.YDirection == CameraHint.HintYDirection.Either;


            // If we're interrupting an RigSettings override, just... don't use the hint. Or else you'll get into another pitch in/out situation
            bool activeCameraHintIsRigSettingsOverride = _activeCameraHint != null && _activeCameraHint.CameraHint.RigSettingsOverride != null;
            // Any difference counts, including one side having an override and the other none.
            bool rigSettingsOverrideMismatch = cameraHintRequest.CameraHint.RigSettingsOverride == null
                ? activeCameraHintIsRigSettingsOverride
                : !cameraHintRequest.CameraHint.RigSettingsOverride.Equals(
                    activeCameraHintIsRigSettingsOverride ? _activeCameraHint.CameraHint.RigSettingsOverride : null);

            // Without an active hint, the comparison uses the full orbit range and no Z limit.
            float currentHintMinXOrbitAngle = _activeCameraHint == null ? -180 : _activeCameraHint.CameraHint.XOrbitAngleMin;
            float currentHintMaxXOrbitAngle = _activeCameraHint == null ? 180 : _activeCameraHint.CameraHint.XOrbitAngleMax;
            float currentHintZTargetTrackingThreshold = _activeCameraHint == null
                ? float.PositiveInfinity
                : _activeCameraHint.CameraHint.MaxTargetTrackerZPos;

            // The infinity test makes two "no limit" thresholds count as equal.
            bool hintZThresholdsMatch 
                = MathUtility.Approximately(currentHintZTargetTrackingThreshold, cameraHintRequest.CameraHint.MaxTargetTrackerZPos, 0.0000001f) 
                  || (float.IsInfinity(currentHintZTargetTrackingThreshold) && float.IsInfinity(cameraHintRequest.CameraHint.MaxTargetTrackerZPos));

            bool isCameraAdjustmentRequired = 
                    !MathUtility.Approximately(currentHintMinXOrbitAngle, cameraHintRequest.CameraHint.XOrbitAngleMin, 0.0000001f) 
                || !MathUtility.Approximately(currentHintMaxXOrbitAngle, cameraHintRequest.CameraHint.XOrbitAngleMax, 0.0000001f);

            bool hintOrbitLimitsMismatch = !hintZThresholdsMatch || isCameraAdjustmentRequired;

            // && binds tighter than ||, so a differing override, orbit limit or Z limit admits the
            // request even during the cooldown. Only the Y-direction path waits for the cooldown.
            if (!cooldownPeriod && newHintWouldCauseYSplineAdjustment || (rigSettingsOverrideMismatch || hintOrbitLimitsMismatch))
            {
                // Computed before insertion from the set's current first element, and used only
                // for the log message.
                bool wasTheActiveHint = _validCameraHints.Count == 0 || _validCameraHints.GetFirst().CompareTo(cameraHintRequest) == 0;
                bool alreadyPresent = false;
                // A removal followed by an add replaces a comparison-equal entry with this request
                // object, keeping a single entry.
                if (_validCameraHints.Contains(cameraHintRequest))
                {
                    alreadyPresent = true;
                    _validCameraHints.Remove(cameraHintRequest);
                }
                _validCameraHints.Add(cameraHintRequest);
                if (!alreadyPresent)
                {
                    UnityEngine.Debug.Log(
                        "Added camera hint" + cameraHintRequest.CameraHint.name
                                            + " from " + cameraHintRequest.SourceComponent + " to camera hint set,"
                                            + " which is now size " + _validCameraHints.Count 
                                            + (wasTheActiveHint ? " This hint is now active." : string.Empty));
                }


                // Syncs now so a request that sorts first becomes active immediately rather than
                // on the next update.
                SyncStateToValidHintsSet();
            }
        }
        private void PruneValidHintsSet(PruneIfTrue PruneFunc, bool shouldSyncState = true)
        {
            bool shouldForceReset = false;
            // Walks backward by index so removals never shift entries that have not yet been
            // visited.
            for (int i = _validCameraHints.Count - 1; i >= 0; i--)
            {
                CameraHintEvent hint = _validCameraHints[i];
                // You could call a callback here. For now, just prune the stack of the item and move on
                if (PruneFunc(hint))
                {
                    // A reset is requested only for hints whose validity check failed, not for
                    // those pruned for input or focus alone.
                    if (hint.CameraHint.ResetOnInvalidation && IsHintInvalid(hint))
                    {
                        shouldForceReset = true;
                    }
                    _validCameraHints.Remove(_validCameraHints[i]);
                }
            }
            if (shouldForceReset)
            {
                // Sent once per prune, however many hints qualified.
                _freeLook.transform.SendEvent(new CameraHintEvent(this, _resetHint));
            }
            SyncStateToValidHintsSet();
        }

        // Discover whether the active hint is taken care of from a different camera hint, or from a default camera controller state, 
        // either first person or external -- but garentee that maintanence operations consistently happen
        private void SyncStateToValidHintsSet()
        {
            // An empty set clears the active hint. Otherwise the active hint changes only when the
            // first element no longer compares equal, so a steady set never reapplies the
            // override.
            if (_validCameraHints.Count == 0 && _activeCameraHint != null)
            {
                ClearActiveCameraHint();
            }
            else if (_validCameraHints.Count > 0)
            {
                if (_activeCameraHint == null || _validCameraHints.GetFirst().CompareTo(_activeCameraHint) != 0)
                {
                    ClearActiveCameraHint();
                    // The old override was removed just above, so only the new hint's override is
                    // applied.
                    _activeCameraHint = _validCameraHints.GetFirst();
                    if (_activeCameraHint.CameraHint.RigSettingsOverride != null)
                    {
                        // Not an idle override, so nothing is reset and the pitch the hint is
                        // steering toward stays.
                        _freeLookModifier.OverrideFreeLookSettings(_activeCameraHint.CameraHint.RigSettingsOverride, isIdleOverride: false);
                    }
                }
            }
        }

        private delegate bool PruneIfTrue(CameraHintEvent hint);

        private bool ShouldClearHintOnInput(CameraHintEvent hint)
        {
            // Clears on input only if the hint's override, when present, does not survive input,
            // and the hint either resets on invalidation or its reset does not survive input.
            bool rigSettingsOverride = hint.CameraHint.RigSettingsOverride == null
                                       || !hint.CameraHint.RigSettingsSurviveInput;
            bool autoResetHintIsAtPitch = (hint.CameraHint.ResetOnInvalidation || !hint.CameraHint.ResetSurvivesInput);
            return rigSettingsOverride && autoResetHintIsAtPitch;
        }
        private bool IsHintInvalidOrLostFocus(CameraHintEvent hint)
        {
            bool isValid = hint.IsValid == null
                || hint.IsValid.Invoke()
                || Time.time < hint.StartTime + hint.CameraHint.FirstValidCheckDelay;
            // Also prunes a flagged hint whose CameraHint differs from the active one. Entries
            // sharing the active CameraHint are kept.
            return !isValid 
                || (!hint.CameraHint.Equals(_activeCameraHint.CameraHint) 
                    && hint.ClearHintIfLosesFocus);
        }
        private bool IsHintInvalid(CameraHintEvent hint)
        {
            bool isValid = hint.IsValid == null
                || hint.IsValid.Invoke()
                || Time.time < hint.StartTime + hint.CameraHint.FirstValidCheckDelay;
            return !isValid;
        }

        private void DebugPrintValidHints()
        {
            // Builds one line per entry in set order, starting with its index.
            string output = string.Empty;
            for (int i = 0; i < _validCameraHints.Count; i++)
            {
                CameraHintEvent hint = _validCameraHints[i];
                output += i + " " + hint.CameraHint.name
                    + " YAxisTarget " + hint.CameraHint.YSplineValue
                    + " XAxisTarget " + hint.CameraHint.XOrbitAngle
                    + " Priority " + hint.CameraHint.Priority
                    + " IsValid " + hint.IsValid.Method.Name
                    + " Direction " + hint.CameraHint.YDirection
                    + " YDuration " + hint.CameraHint.YSplineTransitionDuration
                    + " Reset? " + hint.CameraHint.ResetOnInvalidation 
                    + " " + hint.SourceComponent + " " + hint.StartTime + "\n";
            }
        }
    }
}
