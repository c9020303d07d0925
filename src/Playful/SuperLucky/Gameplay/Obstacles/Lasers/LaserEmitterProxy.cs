/*
 * Stands in for an emitter spawned at runtime, which LaserEmitterSpawner hands over through
 * SetEmitter. Active and meta state calls are forwarded to that emitter. When
 * _useAnimationControls is set, Update pushes the Animation Controls fields into the emitter every
 * frame, and on a visibility change plays the appear or disappear effect and switches the
 * emitter's renderers on or off.
 */
using Playful.SuperLucky.Effects;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserEmitterProxy : BaseLaserEmitter
    {
        [SerializeField]
        private bool _useAnimationControls = false;

        [Header("Animation Controls")]
        // Animation Controls
        [SerializeField]
        private bool _beActive = false;

        [SerializeField]
        private bool _metaState = false;

        [SerializeField]
        private bool _useSmallProjectile = false;

        [SerializeField]
        private bool _beVisible = false;

        [SerializeField]
        private EffectData _appearEffect = null;

        [SerializeField]
        private EffectData _disappearEffect = null;

        // Visibles
        private Renderer[] _emitterVisuals = null;
        /// <summary>
        /// Starts false, so if _beVisible starts true the first controlled Update plays the appear
        /// effect.
        /// </summary>
        private bool _wasVisible = false;
        private BaseLaserEmitter _activeEmitter = null;

        public bool UseAnimationControls => _useAnimationControls;
        public bool BeActive
        {
            get { return _beActive; }
            set { _beActive = value; }
        }
        public bool MetaState => _metaState;
        public bool BeVisible => _beVisible;


        public void SetEmitter(BaseLaserEmitter emitter)
        {
            _activeEmitter = emitter;
            if (_activeEmitter != null)
            {
                // Renderers are collected once here; renderers added to the emitter later are not
                // switched.
                _emitterVisuals = _activeEmitter.GetComponentsInChildren<Renderer>();
                // Applies the current visibility at once rather than waiting for a change in
                // Update.
                RefreshVisuals();
            }
        }

        private void RefreshVisuals()
        {
            if (_emitterVisuals == null)
                return;

            for (int rendererIndex = 0; rendererIndex < _emitterVisuals.Length; ++rendererIndex)
            {
                var renderer = _emitterVisuals[rendererIndex];
                if (renderer == null)
                    continue;
                renderer.enabled = _beVisible;
            }
        }

        public override void SetLaserActive(bool state)
        {
            // The proxy's own base state is set as well as the forwarded emitter's.
            base.SetLaserActive(state);
            if (_activeEmitter != null)
                _activeEmitter.SetLaserActive(state);
        }

        public override void SetMetaState(bool state)
        {
            if (_activeEmitter != null)
                _activeEmitter.SetMetaState(state);
        }

        private void Update()
        {
            // Without animation controls, the emitter is driven only by forwarded calls.
            if (!_useAnimationControls || _activeEmitter == null)
                return;

            _activeEmitter.SetUseSmallVariant(_useSmallProjectile);
            _activeEmitter.SetMetaState(_metaState);
            // With animation controls on, this overwrites any SetLaserActive state every frame.
            _activeEmitter.SetLaserActive(_beActive);

            if (_wasVisible != _beVisible)
            {
                _wasVisible = _beVisible;
                var effect = _beVisible ? _appearEffect : _disappearEffect;
                if (effect != null)
                    effect.DoEffects(transform.position, transform.rotation);

                RefreshVisuals();
            }
        }
    }
}
