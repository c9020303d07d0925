/*
 * Fades an object in and out depending on whether any GhostLightSource currently covers it.
 * Sources call OnLightSourceEnter and OnLightSourceExit, which update _activeSources and start
 * DoFadeLogic if it is not already running. Each frame, that coroutine raises _opacity by
 * deltaTime while any source is active and lowers it otherwise. It writes colour, ramp and glow to
 * the child renderer's property block and sets CurrentVisibility. Once no source remains and
 * opacity reaches zero, it hides the renderer, optionally turns the collider into a trigger, and
 * ends. Start must finish finding the renderer before alpha changes are applied. _isFadeDirty lets
 * a fade interrupted by OnDisable restart in OnEnable.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.Unity;
using UnityEngine;

namespace SuperLucky.Gameplay.Platforms {

    public class GhostLightReceiver : MonoBehaviour {
        [SerializeField]
        private float _invisibleRadius; // Distance at which platforms are completely invisible
        [SerializeField]
        private float _beginAppearingRadius; //distance at which platforms start to become visible
        [SerializeField]
        private float _fullyVisibleRadius; //distance at which platforms are 100% visible
        private MeshRenderer _meshRenderer;
        private Collider _collider;
        [SerializeField]
        private bool _shouldToggleCollision;
        [HideInInspector]
        public Visibility CurrentVisibility = Visibility.Invisible;

        /// <summary>
        /// A plain list, so a source added twice stays until it is removed twice; Remove drops one
        /// occurrence per call.
        /// </summary>
        private List<GhostLightSource> _activeSources = new List<GhostLightSource>();

        private float _opacity;
        private MaterialPropertyBlock _mpb;
        private Color _color;
        [SerializeField]
        private bool _shouldChangeAlpha = true;
        [Space]
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        private string _sendTriggerOnBlasted;

        private Coroutine _fadeRoutine;
        private bool _isFadeDirty;

        private Transform _transform;
        /// <summary>
        /// Shader property IDs are looked up once, after the player exists, and reused for every
        /// property-block write.
        /// </summary>
        private int _colorId;
        private int _rampId;
        private int _glowId;


        public override bool Equals(object other) {
            return GetHashCode() == other.GetHashCode();
        }
        private IEnumerator Start() {
            _transform = transform;
            
            // Waits for the player before looking up renderer and collider. Until then, a fade
            // that changes alpha waits for the property block.
            while(PlayerController.Instance == null) {
                yield return null;
            }
            _colorId = Shader.PropertyToID("_Color");
            _rampId = Shader.PropertyToID("_Ramp");
            _glowId = Shader.PropertyToID("_GlowRamp");


            _meshRenderer = HelperFunctions.FindComponentInChildren<MeshRenderer>(this);
            if (_meshRenderer != null) {
                _mpb = new MaterialPropertyBlock();
                // The base colour comes from the shared material; its alpha is replaced by
                // _opacity during fading.
                _color = _meshRenderer.sharedMaterial.color;
                _mpb.SetColor(_colorId, _color);
                _mpb.SetFloat("_Seed", UnityEngine.Random.Range(0f, 10f));
                _mpb.SetFloat(_rampId, 0);
                _mpb.SetFloat(_glowId, 0f);
                _meshRenderer.SetPropertyBlock(_mpb);
                // The renderer stays enabled only if it already was and some source registered
                // while Start was waiting.
                _meshRenderer.enabled = (_meshRenderer.enabled & _activeSources.Count != 0);

            }

            _collider = HelperFunctions.FindComponentInChildren<Collider>(this);

        }

        public void OnLightSourceEnter(GhostLightSource source) {
            _activeSources.Add(source);
            _isFadeDirty = true;
            // Only one fade loop runs at a time. Later enter or exit calls just change
            // _activeSources, and the running loop sees the change on its next frame.
            if (_fadeRoutine == null) {
                _fadeRoutine = StartCoroutine(DoFadeLogic());
            }
        }
        public void OnLightSourceExit(GhostLightSource source) {
            _activeSources.Remove(source);
            _isFadeDirty = true;
            if (_fadeRoutine == null) {
                _fadeRoutine = StartCoroutine(DoFadeLogic());
            }
        }

        private bool AreLightsInRange() {
            return _activeSources.Count > 0;
        }

        private void OnDisable() {
            if(_fadeRoutine != null) {
                // Dropping the handle and marking the fade pending lets OnEnable, or the next
                // enter or exit call, start a new loop.
                _fadeRoutine = null;
                _isFadeDirty = true;
            }
        }
        private void OnEnable() {
            if(_isFadeDirty && _fadeRoutine == null) {
                _fadeRoutine = StartCoroutine(DoFadeLogic());
            }
        }

        private IEnumerator DoFadeLogic() {
            // Start assigns the renderer and property block once the player exists.
            while (_shouldChangeAlpha && _mpb == null) {
                yield return null;
            }
            while (true) {
                _isFadeDirty = false;
                Color currColor = _color;

                //CHECK IF WE SHOULD BAIL OUT
                if (!AreLightsInRange() && Mathf.Approximately(_opacity, 0f)) {
                    if (_shouldChangeAlpha) {
                        _meshRenderer.enabled = false;
                    }
                    if (_collider != null && _shouldToggleCollision) {
                        _collider.isTrigger = true;
                    }
                    CurrentVisibility = Visibility.Invisible;
                    _fadeRoutine = null;
                    yield break;

                }
               

                //DETERMINE OPACITY
                if (AreLightsInRange()) {
                    // Opacity moves one unit per second, so a full fade in or out takes about one
                    // second.
                    _opacity = Mathf.Clamp01(_opacity + Time.deltaTime);
                } else {
                    _opacity = Mathf.Clamp01(_opacity - Time.deltaTime);
                }

                //DETERMINE COLOR
                
                currColor.a = _opacity;
         
                CurrentVisibility = Visibility.Fading;
                if (currColor.a.Approximately(1.0f)) {
                    CurrentVisibility = Visibility.Visible;
                }
                
        
                if (_shouldChangeAlpha) {
                    // The start value of 10000 means that with no sources the glow becomes 1 −
                    // Clamp01(10000) = 0.
                    float closestDistSqr = 10000;
                    // Iterates backwards so RemoveAt on a destroyed source does not skip the next
                    // entry.
                    for (int i = _activeSources.Count - 1; i >= 0; i--) {
                        GhostLightSource source = _activeSources[i];
                        if(source == null) {
                            _activeSources.RemoveAt(i);
                            continue;
                        }

                        var d = (_transform.position - source.CachedTransform.position).sqrMagnitude;
                        var r = source.CurrentLightRadius;
                        var r2 = r * r;
                        // Ratio of squared distance to squared radius. At distance 2 from a source
                        // of radius 4, this is 4 / 16 = 0.25, giving a glow of 0.75. At the radius
                        // edge the ratio is 1 and the glow is 0.
                        var delta = d / r2;
                        if(delta < closestDistSqr) {
                            closestDistSqr = delta;
                        }
                    }
                    if (!_meshRenderer.enabled) {
                        _meshRenderer.enabled = true;
                    }
                    // Stores the faded colour so the next frame starts from it.
                    _color = currColor;
                    _mpb.SetColor(_colorId, currColor);
                    _mpb.SetFloat(_rampId, currColor.a);
                    _mpb.SetFloat(_glowId, 1f - Mathf.Clamp01(closestDistSqr));
                    _meshRenderer.SetPropertyBlock(_mpb);
                }

                if (_collider != null && _shouldToggleCollision) {
                    // The collider is made solid on every frame the loop continues, that is, while
                    // fading or visible.
                    _collider.isTrigger = false;
                }
                yield return null;

            }

        }

        public enum Visibility {
            Invisible, Fading, Visible
        }
    }
}
