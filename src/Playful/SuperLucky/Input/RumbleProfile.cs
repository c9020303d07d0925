/*
 * Asset describing one controller vibration, with a mixing mode, looping choice, Switch HD rumble
 * data, duration, constant intensity and intensity curves. TryPlay and Stop pass the profile
 * itself to GlobalInputManager, which plays it on the active device.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Utilities;
using UnityEngine;

namespace Playful.SuperLucky.Input
{
    [CreateAssetMenu(fileName = "RumbleProfile", menuName = "Input/RumbleProfile", order = 0)]
    public class RumbleProfile : ScriptableObject
    {
        [Tooltip("Mixing mode for intensity values from more than one input source")]
        public MixMode MixerMode;

        [Tooltip("Play once or loop until stopped?")]
        public bool PlayOnce;

        [Header("Nintendo Switch")]
        [Tooltip("Should point to a bnvib profile that will be mixed with other active rumble")]
        public TextAsset HdRumbleProfile;

        [Tooltip("How long to play this vibration profile")]
        public float Duration = -1;

        [Tooltip("Intensity constant value to send to vibration motor while profile is active")]
        public float ConstantIntensity = -1;

        [Header("Animated")]
        [Tooltip("Curve defining Intensity values sent to motor over time")]
        public List<AnimatedProperty> IntensityAnimators = new List<AnimatedProperty>();
        [HideInInspector]
        public float TransientScaleByAmount = 1.0f;

        /// <summary>
        /// Returns false only when settings exist and rumble is disabled. With no settings instance
        /// it still starts playback, unlike PlayerInputManager.Rumble, which then does nothing.
        /// </summary>
        public bool TryPlay(bool cleanupInstanceOnStop = false)
        {
            if (PersistentSettings.Instance != null && !PersistentSettings.Instance.RumbleEnabled)
            {
                return false;
            }

            GlobalInputManager.StartRumbleActiveDevice(this, cleanupInstanceOnStop);
            return true;
        }

        public void Stop()
        {
            GlobalInputManager.StopRumbleActiveDevice(this);
        }

        /// <summary>
        /// MaxIntensity is the only mode defined.
        /// </summary>
        public enum MixMode
        {
            MaxIntensity,
        }
    }
}
