/*
 * Carries a camera hint together with its start time and a validity callback, and defines an
 * ordering that puts the most important hint first when sorted.
 */
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Interactions;
using System;
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    // A listener should use the CameraHint data inside along with 
    // the CinemachineFreeLookCameraModifier to apply the correct pitch
    public class CameraHintEvent : InteractionEvent, IComparable<CameraHintEvent>
    {
        public float StartTime;
        public CameraHint.HintYDirection ResetYDirection;
        public CameraHint CameraHint;

        public delegate bool IsAutoPitchValid();
        public IsAutoPitchValid IsValid;

        // Determines whether the hint should only be applied when the camera is this hint's priority
        public bool ClearHintIfLosesFocus;

        public CameraHintEvent(Component source, CameraHint cameraHint, IsAutoPitchValid isValid = null)
            : base(source)
        {
            StartTime = Time.time;

            // Without a validator, the hint is always cleared on losing focus, even if the hint
            // itself survives losing priority.
            ClearHintIfLosesFocus = !cameraHint.HintSurvivesLosingPriority || isValid == null;
            IsValid = isValid ?? DefaultValidator;
            CameraHint = cameraHint;

            if (CameraHint.UseHomeYSplineValue)
            {
                // Writes the camera's current home Y value into the shared CameraHint object,
                // which requires CameraManager.Instance to be set.
                CameraHint.YSplineValue = CameraManager.Instance.FreeLookCameraModifier.CurrentYAxisHome;
            }
        }

        private bool DefaultValidator()
        {
            return true;
        }

        /// <summary>
        /// Higher Priority sorts first (-1). Equal priority with the same hint gives 0. Otherwise
        /// the later StartTime sorts first, and an exact tie returns 1. For example, two different
        /// priority-2 hints started at 5 and 7 put the one from 7 first.
        /// </summary>
        public int CompareTo(CameraHintEvent hintEvent)
        {
            if (CameraHint.Priority > hintEvent.CameraHint.Priority)
            {
                return -1;
            }

            if (hintEvent.CameraHint.Priority > CameraHint.Priority)
            {
                return 1;
            }

            if (CameraHint == hintEvent.CameraHint)
            {
                return 0;
            }

            if (StartTime > hintEvent.StartTime)
            {
                return -1;
            }

            return 1;
        }
    }
}
