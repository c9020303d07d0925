/*
 * Flashes the materials of child renderers by tweening a flash color's alpha or hue, an optional
 * float property and an optional light, following the same steps as FlashColorController.
 * Initialize runs once, collecting a material instance controller for each child renderer whose
 * first shared material passes Filter, and all writes go through materials those controllers hand
 * to this component. Unlike FlashColorController, no path here calls ReleaseInstancedMaterials on
 * the trackers when a tween ends. Lock is held while a tween is running.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Audio;
using UnityEngine;

namespace PLayful.Superlucky.Gameplay.BossBattle
{
    public class FlashColorControllerMeowmaladeDanceFloor : MonoBehaviour
    {
        public const string DefaultColorProperty = "_Color";
        public float FlashColorDuration = 0.25f;
        public float AlphaScale = 1f;
        public string FlashColorProperty = "_FlashColor";
        public string FlashSecondaryColorProperty;
        public string FlashFloatProperty;
        public bool OnlyChangeMaterialsWithFlashColor = true;
        public Color OnColor = Color.white;
        public Color OffColor = Color.black;
        public float OnValue = 1f;
        public bool InstantOn;
        public string FlashSFX;
        public bool FadeColorInsteadOfAlpha;
        [SerializeField] private Light _lightToUpdate;
        public float OffValue;
        /// <summary>
        /// Filled once by Initialize; null means not initialized yet, and an empty list makes
        /// FlashColor return right after its sound.
        /// </summary>
        private List<MaterialInstanceController> _trackers;
        private GenericTween.TweenInstance _activeTween;
        private IObjectLock _lock;
        /// <summary>
        /// Locked while _activeTween exists and has not completed.
        /// </summary>
        public IObjectLock Lock => _lock;
    
        public FlashColorControllerMeowmaladeDanceFloor()
        {
            _lock = new ObjectLock.ConditionalLock(IsTweeningLock);
        }

        private bool IsTweeningLock()
        {
            return _activeTween != null && !_activeTween.IsComplete;
        }

        private void Initialize()
        {
            if (_trackers != null)
            {
                return;
            }
		
            _trackers = new List<MaterialInstanceController>();
            // Only each renderer's first shared material is tested, so a renderer whose later
            // materials qualify but first does not gets no controller.
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                Material sharedMaterial = renderers[i].sharedMaterial;
                if (!(sharedMaterial == null) && Filter(sharedMaterial))
                {
                    _trackers.Add(MaterialInstanceController.EnsureController(renderers[i]));
                }
            }
        }

        /// <summary>
        /// With OnlyChangeMaterialsWithFlashColor on, a material must carry the flash color or
        /// flash float property; with it off, every material passes.
        /// </summary>
        protected bool Filter(Material material)
        {
            if (OnlyChangeMaterialsWithFlashColor)
            {
                if (!material.HasProperty(FlashColorProperty))
                {
                    return material.HasProperty(FlashFloatProperty);
                }
                return true;
            }
            return true;
        }
	
        /// <summary>
        /// Requests instanced materials from each tracker for this component and yields the
        /// non-null ones lazily; destroyed trackers and null arrays are skipped.
        /// </summary>
        private IEnumerable<Material> GetInstancedMaterials()
        {
            if (_trackers == null)
            {
                Initialize();
            }
            for (int trackerIndex = 0; trackerIndex < _trackers.Count; trackerIndex++)
            {
                MaterialInstanceController currentTracker = _trackers[trackerIndex];
                if (currentTracker == null)
                {
                    continue;
                }
                Material[] mats = currentTracker.RequestInstancedMaterials(this);
                if (mats == null)
                {
                    continue;
                }
                for (int materialIndex = 0; materialIndex < mats.Length; materialIndex++)
                {
                    Material currentMaterial = mats[materialIndex];
                    if (currentMaterial == null)
                    {
                        continue;
                    }
                    yield return currentMaterial;
                }
            }
        }

        /// <summary>
        /// Writes one animation step at ratio. The flash color keeps its RGB and gets alpha ratio ×
        /// AlphaScale, unless FadeColorInsteadOfAlpha swaps in the OffColor to OnColor blend; ratio
        /// 0.5 between black and white gives mid gray. The same color goes to the secondary
        /// property and the light.
        /// </summary>
        public void SetValues(float ratio)
        {
            Initialize();
            foreach (Material instancedMaterial in GetInstancedMaterials())
            {
                if (!string.IsNullOrEmpty(FlashColorProperty) && instancedMaterial.HasProperty(FlashColorProperty))
                {
                    Color color = instancedMaterial.GetColor(FlashColorProperty);
                    if (FadeColorInsteadOfAlpha)
                    {
                        color = Color.Lerp(OffColor, OnColor, ratio);
                    }
                    else
                    {
                        color.a = ratio * AlphaScale;
                    }
                    instancedMaterial.SetColor(FlashColorProperty, color);
                    if (!string.IsNullOrEmpty(FlashSecondaryColorProperty) && instancedMaterial.HasProperty(FlashSecondaryColorProperty))
                    {
                        instancedMaterial.SetColor(FlashSecondaryColorProperty, color);
                    }
                    if (_lightToUpdate != null)
                    {
                        _lightToUpdate.color = color;
                    }
                }
                // Checked for every material whether or not it has the color property; OffValue 2,
                // OnValue 4 and ratio 0.5 write 3.
                if (!string.IsNullOrEmpty(FlashFloatProperty) && instancedMaterial.HasProperty(FlashFloatProperty))
                {
                    instancedMaterial.SetFloat(FlashFloatProperty, Mathf.Lerp(OffValue, OnValue, ratio));
                }
            }
        }

        /// <summary>
        /// Progress 0 gives 0, 0.5 gives 1 and 1 gives about 0, so the flash rises and falls once.
        /// </summary>
        private void SineOnOffColorCallback(float progress)
        {
            SetValues(Mathf.Sin(progress * (float)Math.PI));
        }

        /// <summary>
        /// Jumps to full at progress 0 and fades linearly to 0 at progress 1.
        /// </summary>
        private void InstantOnSineOffColorCallback(float progress)
        {
            SetValues(1f - progress);
        }

        /// <summary>
        /// Ramps linearly from off to on over the tween.
        /// </summary>
        private void FadeOnColorCallback(float progress)
        {
            SetValues(progress);
        }
	
        public void FlashColor(FlashColorType type)
        {
            Initialize();
            // The sound fires before the tracker check, so it plays even with nothing to flash.
            if (!string.IsNullOrEmpty(FlashSFX))
            {
                PlayfulAudio.PostEventAttached(FlashSFX, base.transform);
            }
            if (_trackers.Count == 0)
            {
                return;
            }
            GenericTween.TweenCallback tweenCallback = null;
            switch (type)
            {
                case FlashColorType.SineOnOff:
                default:
                    tweenCallback = SineOnOffColorCallback;
                    break;
                case FlashColorType.InstantOnSineOff:
                    tweenCallback = InstantOnSineOffColorCallback;
                    break;
                case FlashColorType.FadeOn:
                    tweenCallback = FadeOnColorCallback;
                    break;
            }
            if (tweenCallback != null)
            {
                // Cancels the previous tween so the new one alone writes the materials; no
                // completion handler is attached here.
                if (_activeTween != null)
                {
                    _activeTween.IsCanceled = true;
                    _activeTween = null;
                }
                _activeTween = GenericTween.Create(this, tweenCallback, FlashColorDuration);
            }
        }
	
        public void SetAlpha(string property, float alpha)
        {
            foreach (Material instancedMaterial in GetInstancedMaterials())
            {
                if (instancedMaterial.HasProperty(property))
                {
                    Color color = instancedMaterial.GetColor(property);
                    color.a = alpha;
                    instancedMaterial.SetColor(property, color);
                }
            }
        }
	
        /// <summary>
        /// Cancels any running tween and fades colorProperty's alpha between from and to; from 0 to
        /// 1 gives alpha 0.5 at progress 0.5.
        /// </summary>
        public void FadeAlpha(string colorProperty, float from, float to, float duration, bool useSystemTime = true)
        {
            if (_activeTween != null)
            {
                _activeTween.IsCanceled = true;
            }
            _activeTween = GenericTween.Create(this, delegate(float t)
            {
                SetAlpha(colorProperty, Mathf.Lerp(from, to, t));
            }, duration, useSystemTime);
        }
	
        public void FadeAlpha(float from, float to, float duration, bool useSystemTime = true)
        {
            FadeAlpha("_Color", from, to, duration, useSystemTime);
        }
	
        /// <summary>
        /// Writes color to FlashColorProperty on every instanced material that has it, alpha
        /// included.
        /// </summary>
        public void SetFlashColor(Color color)
        {
            Initialize();
            foreach (Material instancedMaterial in GetInstancedMaterials())
            {
                if (instancedMaterial.HasProperty(FlashColorProperty))
                {
                    instancedMaterial.SetColor(FlashColorProperty, color);
                }
            }
        }
	
        /// <summary>
        /// InstantOn picks the instant-on-then-fade curve, otherwise the sine pulse.
        /// </summary>
        public void FlashColor()
        {
            FlashColor(InstantOn ? FlashColorType.InstantOnSineOff : FlashColorType.SineOnOff);
        }
	
        /// <summary>
        /// The tween starts first, then the hue is set with alpha 0; later tween steps rewrite only
        /// alpha, so the hue holds unless FadeColorInsteadOfAlpha is on.
        /// </summary>
        public void FlashColor(Color targetColor)
        {
            FlashColor();
            targetColor.a = 0f;
            SetFlashColor(targetColor);
        }
	
        public void FlashColor(Color targetColor, FlashColorType type)
        {
            // Starts a flash of the given type toward targetColor, with alpha beginning at 0.
            FlashColor(type);
            targetColor.a = 0f;
            SetFlashColor(targetColor);
        }
    }
}
