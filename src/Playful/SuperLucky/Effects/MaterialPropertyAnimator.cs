/*
 * Drives float shader properties on chosen renderers and UI images from AnimatedProperty values.
 * Start builds each entry's own material instances and routes the animator's value callback to
 * OnValueChanged, which writes the value to every material under the entry's property name.
 * PlayAnimations restarts every entry, on Start when enabled and on re-enable when requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Playful.Unity.Debug;
using Playful.SuperLucky.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Playful.Unity;

namespace Playful.SuperLucky.Effects
{
    public class MaterialPropertyAnimator : MonoBehaviour
    {
        [Serializable]
        struct AnimatedMaterial
        {
            public AnimatedProperty ValueAnimator;
            public string PropertyName;

            [SerializeField] Renderer[] _renderersAffected;
            [SerializeField] Image[] _imagesAffected;

            Material[] _materialsAffected;

            public Material[] MaterialsAffected
            {
                get { return _materialsAffected; }
            }

            /// <summary>
            /// Renderer materials come from MaterialInstanceController; each image gets a cloned
            /// material assigned back to it, so writes go to the clone. Renderers that return null
            /// add nothing.
            /// </summary>
            public void Initialize(MaterialPropertyAnimator source)
            {
                var materialsAffected = new List<Material>();
                for (var i = 0; i < _renderersAffected.Length; i++)
                {
                    var rendererMaterials = MaterialInstanceController.RequestInstancedMaterials(source, _renderersAffected[i]);
                    if (rendererMaterials == null) continue;
                    materialsAffected.AddRange(rendererMaterials);
                }

                for (var i = 0; i < _imagesAffected.Length; i++)
                {
                    _imagesAffected[i].material = Instantiate(_imagesAffected[i].material);
                    materialsAffected.Add(_imagesAffected[i].material);
                }
                _materialsAffected = materialsAffected.ToArray();
            }
        }
        [SerializeField] AnimatedMaterial[] _materialAnimations = new AnimatedMaterial[0];
        [SerializeField] bool _playOnStart = true;

        /// <summary>
        /// When this game object is enabled should we call <see cref="PlayAnimations"/>
        /// </summary>
        [SerializeField, Tooltip("When this game object is enabled should we call PlayAnimations")]
        bool _replayOnEnable = false;

        /// <summary>
        /// False until Start runs; Unity's first OnEnable comes before Start, so only later enables
        /// replay, while Start's own play covers the first.
        /// </summary>
        bool _isInitialized;

        void Start()
        {
            _isInitialized = true;
            for (var i = 0; i < _materialAnimations.Length; i++)
            {
                // currentAnimation is a struct copy; Initialize fills that copy and the lambda
                // captures the same per-iteration copy, so callbacks see the materials while the
                // array element's own list stays unset.
                var currentAnimation = _materialAnimations[i];
                currentAnimation.Initialize(this);
                currentAnimation.ValueAnimator.SetUpdateMode(AnimatedProperty.UpdateMode.Coroutine);
                currentAnimation.ValueAnimator.SetAction(this, x => OnValueChanged(currentAnimation, x), null, null);
            }

            if (_playOnStart)
            {
                PlayAnimations();
            }
        }

        void OnEnable()
        {
            if (_isInitialized && _replayOnEnable)
            {
                PlayAnimations();
            }
        }

        /// <summary>
        /// Play the animations from start
        /// </summary>
        public void PlayAnimations()
        {
            for (var i = 0; i < _materialAnimations.Length; i++)
            {
                var currentAnimation = _materialAnimations[i];
                // Reset comes before PlayForwards so each call starts over.
                currentAnimation.ValueAnimator.Reset();
                currentAnimation.ValueAnimator.PlayForwards();
            }
        }

        /// <summary>
        /// When we need to update teh propoerty value, this method is called
        /// </summary>
        void OnValueChanged(AnimatedMaterial anim, float f)
        {
            // An empty name skips the whole entry with an error each time the value changes; null
            // materials are skipped one by one.
            if (string.IsNullOrEmpty(anim.PropertyName))
            {
                DebugPlayful.LogError("PropertyName cannot be null or empty");
                return;
            }

            for (var i = 0; i < anim.MaterialsAffected.Length; i++)
            {
                var material = anim.MaterialsAffected[i];
                if (material == null)
                {
                    DebugPlayful.LogError("Material is null, skipping");
                    continue;
                }
                material.SetFloat(anim.PropertyName, f);
            }
        }
    }
}
