/*
 * An asset that fires a configured batch of effects at one position. It plays named effects
 * unattached, posts sound events at the position, and instantiates prefabs with the given
 * rotation. Null or empty entries in any list are skipped.
 */
using System;
using System.Collections.Generic;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.Effects {
    [CreateAssetMenu(fileName = "EffectData", menuName = "Effects/EffectData", order = 2)]
    public class EffectData : ScriptableObject {

        [SerializeField] private List<string> _effectStrings;
        [SerializeField] private List<string> _soundEffects;
        [SerializeField] private List<GameObject> _effectPrefabs;

        /// <summary>
        /// playSounds turns off the sound events while the visual effects and prefabs still play.
        /// The created prefab instances are neither returned nor kept here.
        /// </summary>
        public void DoEffects(Vector3 position, Quaternion rotation, bool playSounds = true) {

            for(int i = 0; i < _effectStrings.Count; ++i) {
                string effectString = _effectStrings[i];
                if (String.IsNullOrEmpty(effectString)) {
                    continue;
                }
                Effect.PlayUnattached(effectString, position, rotation);
            }

            if(playSounds) {
                for(int i = 0; i < _soundEffects.Count; ++i) {
                    string soundString = _soundEffects[i];
                    if(String.IsNullOrEmpty(soundString)) {
                        continue;
                    }
                    PlayfulAudio.PostEventAt(soundString, position);
                }
            }

            for(int i = 0; i < _effectPrefabs.Count; ++i) {
                GameObject effectPrefab = _effectPrefabs[i];
                if(effectPrefab == null) {
                    continue;
                }
                Instantiate(effectPrefab, position, rotation);
            }
        }

        /// <summary>
        /// Overload that uses no rotation and always plays the sounds.
        /// </summary>
        public void DoEffects(Vector3 position) {
            DoEffects(position, Quaternion.identity);
        }
    }
}
