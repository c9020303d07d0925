/*
 * A ScriptableObject asset that maps emotions to sound event names through a list edited in the
 * inspector. A lookup returns the first entry matching the requested emotion. When there is no
 * match, it falls back to a Neutral entry and logs errors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Gameplay.Npc
{
    [CreateAssetMenu]
    public class VoiceProfile : ScriptableObject
    {
        [Serializable]
        private class EmotionSoundMapping
        {
            public Emotion _emotion;
            public string _soundEvent;
        }

        public enum Emotion
        {
            Neutral,
            Greet,
            Happy,
            Sad,
            Angry
        }

        [SerializeField] private List<EmotionSoundMapping> _emotionSoundMappings = new List<EmotionSoundMapping>();

        /// <summary>
        /// The scan stops at the first exact match, so the Neutral fallback is only recorded from
        /// entries before that point. For example, asking for Happy with [Happy, Neutral] returns
        /// the Happy event but still logs the missing-default error. Asking for Neutral matches and
        /// breaks on the first Neutral entry. If neither exists, null is returned.
        /// </summary>
        public string GetEventNameForEmotion(Emotion emotion)
        {
            string defaultEvent = null;
            string eventName = null;

            for (int i = 0; i < _emotionSoundMappings.Count; ++i)
            {
                EmotionSoundMapping mapping = _emotionSoundMappings[i];

                // Use the mapped default as fallback
                if (mapping._emotion == Emotion.Neutral)
                {
                    defaultEvent = mapping._soundEvent;
                }

                // Check for exact match
                if (mapping._emotion == emotion)
                {
                    eventName = mapping._soundEvent;
                    break;
                }
            }

            // No mapping for the target has been found. Use the default event instead
            if (eventName == null)
            {
                DebugPlayful.LogError($"Profile is missing a matching event for emotion {emotion.ToString()}");
                eventName = defaultEvent;
            }

            // This runs even when an exact match was found, because no Neutral entry may have been
            // seen before the break.
            if (defaultEvent == null)
            {
                DebugPlayful.LogError($"Profile is missing a default event");
            }

            return eventName;
        }
    }
}
