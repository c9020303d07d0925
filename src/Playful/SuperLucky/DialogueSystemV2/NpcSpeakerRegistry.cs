/*
 * Holds the table that maps names to TextAnimation assets and the context button prefab. Other
 * dialogue code reaches it through a static Instance, which is taken from DialogueManager and
 * cached.
 */
using System.Collections.Generic;
using Playful.SuperLucky.DialogueSystem;
using UnityEngine;

namespace Playful.SuperLucky.DialogueSystemV2
{
    /// <summary>
    /// A centralized database for various components that are used during dialogue playback.
    /// E.G. text animations, text popups, etc
    /// </summary>
    public class NpcSpeakerRegistry : ScriptableObject
    {
        /// <summary>
        /// Serializable, so each name and animation pair can be edited as a list entry on the
        /// asset.
        /// </summary>
        [System.Serializable]
        public class AnimationTagAssociation
        {
            public string Name;
            public TextAnimation Animation;
        }
        
        private static NpcSpeakerRegistry _instance = null;

        public static NpcSpeakerRegistry Instance
        {
            get
            {
                // The registry is cached only once DialogueManager exists. Before that, Instance
                // returns null, and GetTextAnimation then cannot run.
                if (_instance == null && DialogueManager.Instance != null)
                {
                    _instance = DialogueManager.Instance.SpeakerRegistry;
                }

                return _instance;
            }
        }
        
        [SerializeField] private List<AnimationTagAssociation> _textAnimationAssociations;
        [SerializeField] private GameObject _contextButtonPrefab;

        public GameObject ContextButtonPrefab
        {
            get
            {
                return _contextButtonPrefab;
            }
        }
        
        public static TextAnimation GetTextAnimation(string name)
        {
            // A linear scan with a case-sensitive Equals. With duplicate names the first entry
            // wins, and a name that is not found returns null.
            foreach (var association in Instance._textAnimationAssociations)
            {
                if (association.Name.Equals(name))
                {
                    return association.Animation;
                }
            }

            return null;
        }
    }
}
