/*
 * Applies a depth-of-field image effect to the attached camera by running a chain of blur passes
 * of the DOF shader. OnEnable finds the shader, builds the material and decides whether the effect
 * may run at all. Each frame, OnRenderImage computes a smoothed focal depth and writes a
 * one-channel focus prepass with pass 0. It then ping-pongs two colour textures through pass 1,
 * halving a multiplier each time until it reaches 1. With downsampling the blur runs at half size
 * and pass 2 composites it over the source; otherwise the last blur pass writes straight to the
 * destination. All render textures are per-frame temporaries released at the end of the call.
 */
using System;
using UnityEngine;
using Playful.Unity.Utility;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;

namespace Playful.SuperLucky.PostProcess
{
    [ExecuteInEditMode]
    [RequireComponent (typeof (UnityEngine.Camera))]
    public class PostProcessDOF : MonoBehaviour
    {
        /// <summary>
        /// Shader the material is built from; when left empty, OnEnable looks it up by name.
        /// </summary>
        public Shader DOFShader;

        [Header("Depth of Field:")]
        public bool On = false;

        /// <summary>
        /// While playing, FocalDepth is replaced every frame with the distance from the camera to
        /// the player.
        /// </summary>
        public bool AutoFocus = true;
        /// <summary>
        /// Fraction of the remaining gap to FocalDepth closed on each rendered frame.
        /// </summary>
        [Range(0, 1)]
        public float FocusSpeed = 0.1f;

        /// <summary>
        /// Target focus distance, in the same units as the camera-to-player distance used by auto
        /// focus; the shader receives the smoothed copy in _currentFocalDepth.
        /// </summary>
        public float FocalDepth = 2f;
        public float FocalAmount = 1f;
        public float DOFMaxDistance = 10f;
        /// <summary>
        /// Blur strength before resolution scaling; after scaling it selects how many blur passes
        /// run, from one to five before the final pass.
        /// </summary>
        [Range(0, 32)]
        public float DOFMaxBlur = 4f;

        /// <summary>
        /// Smoothed focal depth actually sent to the shader; while playing it eases toward
        /// FocalDepth by FocusSpeed per frame.
        /// </summary>
        private float _currentFocalDepth = 2f;

        /// <summary>
        /// When true, the blur works on half-size 8-bit textures and is composited by pass 2;
        /// otherwise it runs at full size in HDR.
        /// </summary>
        [SerializeField]
        private bool _downsample = false;

        /// <summary>
        /// Per-frame temporaries: each is taken during OnRenderImage and released and nulled at its
        /// end, so they hold nothing between frames.
        /// </summary>
        private RenderTexture prepassDOFTexture;
        private RenderTexture prepassDOFHalfTexture;
        private RenderTexture screenDOFTexture;
        private RenderTexture screenDOFTextureAlt;

        private Material DOFMaterial;
        private UnityEngine.Camera thisCamera;

        /// <summary>
        /// Set by OnEnable; when false, OnRenderImage passes the image through untouched.
        /// </summary>
        private bool _use2DCamera;

        private bool _initialized;

        /// <summary>
        /// Reruns the same setup as OnEnable.
        /// </summary>
        void OnActivate()
        {
            OnEnable();
        }

        /// <summary>
        /// Each run of OnEnable creates a new Material from DOFShader and reapplies the level
        /// check.
        /// </summary>
        void Start()
        {
            OnEnable();
        }

        void OnEnable()
        {
            thisCamera = GetComponent<UnityEngine.Camera> ();
            thisCamera.depthTextureMode = GraphicsSettings.GetDepthTextureMode();

            // Outside play mode the 2D path is always used; while playing it is used only when not
            // in VR camera mode.
            if (Application.isPlaying)
            {
                if (GameConfiguration.InVrCameraMode() == false)
                {
                    _use2DCamera = true;
                }
                else
                {
                    _use2DCamera = false;
                }
            }
            else
            {
                _use2DCamera = true;
            }

            if (!DOFShader)
            {
                DOFShader = Shader.Find("Hidden/DOF");
            }   

            DOFMaterial = new Material(DOFShader);
            // HideAndDontSave keeps this runtime material out of the hierarchy and out of saved
            // scenes.
            DOFMaterial.hideFlags = HideFlags.HideAndDontSave;

            if (GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null)
            {
                // On Marble levels the blur becomes 0, so maxBlur falls to the last branch of
                // OnRenderImage, which runs only the multiplier 2 and 1 passes.
                if (GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Marble)
                {
                    DOFMaxBlur = 0f;
                }                
            }
        }

        // Called by camera to apply image effect
        [ImageEffectOpaque]
        void OnRenderImage (RenderTexture source, RenderTexture destination)
        {
            // Both early exits still copy source to destination so the frame is shown unchanged.
            if (!On)
            {
                Graphics.Blit(source, destination);
                return;
            }

            if (!_use2DCamera)
            {
                Graphics.Blit(source, destination);
                return;
            }

            int width = source.width;
            int height = source.height;
            int halfWidth = source.width / 2;
            int halfHeight = source.height / 2;
            int quarterWidth = source.width / 4;
            int quarterHeight = source.height / 4;

            float blurScale = 1.0f;

            // Blur scales with output height against 1080 lines, then is halved: at 1080 lines
            // blurScale is 0.5, so DOFMaxBlur 4 gives maxBlur 2 and the single-pass branch; at
            // 2160 lines blurScale is 1.0, maxBlur is 4 and the branch starting at multiplier 4
            // runs.
            blurScale = 0.5f * (source.height / 1080.0f);

            float maxBlur = DOFMaxBlur * blurScale;

            if (AutoFocus && Application.isPlaying)
            {
                // Needs PlayerController.Instance whenever AutoFocus is on in play mode.
                FocalDepth = Vector3.Magnitude(thisCamera.transform.position - PlayerController.Instance.transform.position);
            }

            if (Application.isPlaying)
            {
                // Lerp by FocusSpeed each frame: easing from 2 toward 12 with FocusSpeed 0.1 gives
                // 3 after one frame and 3.9 after two. In edit mode focus snaps straight to
                // FocalDepth.
                _currentFocalDepth = Mathf.Lerp(_currentFocalDepth, FocalDepth, FocusSpeed);
            }
            else
            {
                _currentFocalDepth = FocalDepth;
            }

            DOFMaterial.SetFloat("_FarClipPlane", thisCamera.farClipPlane);
            DOFMaterial.SetFloat("_ScreenX", width);
            DOFMaterial.SetFloat("_ScreenY", height);
            // Size of one source pixel in UV units, e.g. 1/1920 by 1/1080 for a 1920x1080 source.
            DOFMaterial.SetVector("_PixelSize", new Vector2(1f/width, 1f/height));               
            DOFMaterial.SetFloat("_FocalDepth", _currentFocalDepth);
            DOFMaterial.SetFloat("_FocalAmount", FocalAmount);                
            DOFMaterial.SetFloat("_DOFMaxDistance", DOFMaxDistance);                
            DOFMaterial.SetFloat("_DOFMaxBlur", maxBlur);  
            
            // Pass 0 turns the source into a one-channel R8 prepass, which is bound below as
            // _PrepassFocus.
            prepassDOFTexture = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.R8);
            Graphics.Blit(source, prepassDOFTexture, DOFMaterial, 0);

            // When downsampling, the prepass is also halved (1920x1080 becomes 960x540) to match
            // the half-size blur targets; the full-size prepass is bound again later for the
            // composite.
            if (_downsample)
            {            
                prepassDOFHalfTexture = RenderTexture.GetTemporary(halfWidth, halfHeight, 0, RenderTextureFormat.R8);
                Graphics.Blit(prepassDOFTexture, prepassDOFHalfTexture);

                DOFMaterial.SetTexture("_PrepassFocus", prepassDOFHalfTexture);

                screenDOFTexture = RenderTexture.GetTemporary(halfWidth, halfHeight, 0, RenderTextureFormat.ARGB32);
                screenDOFTextureAlt = RenderTexture.GetTemporary(halfWidth, halfHeight, 0, RenderTextureFormat.ARGB32);

                DOFMaterial.SetFloat("_NoiseAmount", 0.1f);
            }
            else
            {
                DOFMaterial.SetTexture("_PrepassFocus", prepassDOFTexture);

                screenDOFTexture = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.DefaultHDR);
                screenDOFTextureAlt = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.DefaultHDR);

                DOFMaterial.SetFloat("_NoiseAmount", 0.5f);
            }

            // Point filtering is used during the blur chain so samples are not interpolated
            // between texels.
            prepassDOFTexture.filterMode = FilterMode.Point;
            screenDOFTexture.filterMode = FilterMode.Point;
            screenDOFTextureAlt.filterMode = FilterMode.Point;

            // The first blur pass reads _SourceAlphaContribute as 0; every later pass sets it to 1
            // before running.
            DOFMaterial.SetFloat("_SourceAlphaContribute", 0.0f);
            DOFMaterial.SetFloat("_DOFMaxMultiplier", 32.0f);

            // Each branch starts at twice its band's lower bound (32, 16, 8, 4 or 2), halves the
            // multiplier every pass down to 2, and keeps _DOFMultiplierHalf at half of it. The two
            // screen textures alternate, and each branch's first target is chosen so the chain
            // ends in screenDOFTexture. For maxBlur 20 the passes go to screenDOFTexture at 32,
            // then Alt at 16, screenDOFTexture at 8, Alt at 4 and screenDOFTexture at 2.
            if (maxBlur > 16.0f)
            {
                DOFMaterial.SetFloat("_DOFMultiplier", 32.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 16.0f);

                // In downsampled mode the full-size source is first copied into whichever
                // half-size texture pass 1 does not write, so the first blur reads half-size
                // input.
                if (_downsample)
                {
                    Graphics.Blit(source, screenDOFTextureAlt);
                    Graphics.Blit(screenDOFTextureAlt, screenDOFTexture, DOFMaterial, 1);
                }
                else
                {
                    Graphics.Blit(source, screenDOFTexture, DOFMaterial, 1);
                }

                DOFMaterial.SetFloat("_SourceAlphaContribute", 1.0f);

                DOFMaterial.SetFloat("_DOFMultiplier", 16.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 8.0f);
                Graphics.Blit(screenDOFTexture, screenDOFTextureAlt, DOFMaterial, 1);

                DOFMaterial.SetFloat("_DOFMultiplier", 8.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 4.0f);
                Graphics.Blit(screenDOFTextureAlt, screenDOFTexture, DOFMaterial, 1);

                DOFMaterial.SetFloat("_DOFMultiplier", 4.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 2.0f);
                Graphics.Blit(screenDOFTexture, screenDOFTextureAlt, DOFMaterial, 1);

                DOFMaterial.SetFloat("_DOFMultiplier", 2.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 1.0f);
                Graphics.Blit(screenDOFTextureAlt, screenDOFTexture, DOFMaterial, 1);
            }
            else if (maxBlur > 8.0f)
            {
                DOFMaterial.SetFloat("_DOFMultiplier", 16.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 8.0f);

                if (_downsample)
                {
                    Graphics.Blit(source, screenDOFTexture);
                    Graphics.Blit(screenDOFTexture, screenDOFTextureAlt, DOFMaterial, 1);
                }
                else
                {
                    Graphics.Blit(source, screenDOFTextureAlt, DOFMaterial, 1);
                }

                DOFMaterial.SetFloat("_SourceAlphaContribute", 1.0f);

                DOFMaterial.SetFloat("_DOFMultiplier", 8.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 4.0f);
                Graphics.Blit(screenDOFTextureAlt, screenDOFTexture, DOFMaterial, 1);

                DOFMaterial.SetFloat("_DOFMultiplier", 4.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 2.0f);
                Graphics.Blit(screenDOFTexture, screenDOFTextureAlt, DOFMaterial, 1);

                DOFMaterial.SetFloat("_DOFMultiplier", 2.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 1.0f);
                Graphics.Blit(screenDOFTextureAlt, screenDOFTexture, DOFMaterial, 1);
            }
            else if (maxBlur > 4.0f)
            {
                DOFMaterial.SetFloat("_DOFMultiplier", 8.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 4.0f);

                if (_downsample)
                {
                    Graphics.Blit(source, screenDOFTextureAlt);
                    Graphics.Blit(screenDOFTextureAlt, screenDOFTexture, DOFMaterial, 1);
                }
                else
                {
                    Graphics.Blit(source, screenDOFTexture, DOFMaterial, 1);
                }

                DOFMaterial.SetFloat("_SourceAlphaContribute", 1.0f);

                DOFMaterial.SetFloat("_DOFMultiplier", 4.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 2.0f);
                Graphics.Blit(screenDOFTexture, screenDOFTextureAlt, DOFMaterial, 1);

                DOFMaterial.SetFloat("_DOFMultiplier", 2.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 1.0f);
                Graphics.Blit(screenDOFTextureAlt, screenDOFTexture, DOFMaterial, 1);
            }
            else if (maxBlur > 2.0f)
            {
                DOFMaterial.SetFloat("_DOFMultiplier", 4.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 2.0f);

                if (_downsample)
                {
                    Graphics.Blit(source, screenDOFTexture);
                    Graphics.Blit(screenDOFTexture, screenDOFTextureAlt, DOFMaterial, 1);
                }
                else
                {
                    Graphics.Blit(source, screenDOFTextureAlt, DOFMaterial, 1);
                }

                DOFMaterial.SetFloat("_SourceAlphaContribute", 1.0f);

                DOFMaterial.SetFloat("_DOFMultiplier", 2.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 1.0f);
                Graphics.Blit(screenDOFTextureAlt, screenDOFTexture, DOFMaterial, 1);
            }
            else
            {
                DOFMaterial.SetFloat("_DOFMultiplier", 2.0f);
                DOFMaterial.SetFloat("_DOFMultiplierHalf", 1.0f);

                if (_downsample)
                {
                    Graphics.Blit(source, screenDOFTextureAlt);
                    Graphics.Blit(screenDOFTextureAlt, screenDOFTexture, DOFMaterial, 1);
                }
                else
                {
                    Graphics.Blit(source, screenDOFTexture, DOFMaterial, 1);
                }

                DOFMaterial.SetFloat("_SourceAlphaContribute", 1.0f);
            }

            // The final multiplier 1 pass reads screenDOFTexture, where every branch above leaves
            // its result.
            DOFMaterial.SetFloat("_DOFMultiplier", 1.0f);
            DOFMaterial.SetFloat("_DOFMultiplierHalf", 0.5f);
        
            if (_downsample)
            {
                // In downsampled mode the last blur lands in screenDOFTextureAlt. Bilinear
                // filtering is then turned on so pass 2 interpolates the half-size result while
                // compositing it with the full-size source and prepass.
                Graphics.Blit(screenDOFTexture, screenDOFTextureAlt, DOFMaterial, 1);

                screenDOFTexture.filterMode = FilterMode.Bilinear;
                screenDOFTextureAlt.filterMode = FilterMode.Bilinear;

                DOFMaterial.SetTexture("_PrepassFocus", prepassDOFTexture);
                DOFMaterial.SetTexture("_ScreenDOFTexture", screenDOFTextureAlt);

                Graphics.Blit(source, destination, DOFMaterial, 2);
            }
            else
            {
                // At full size, the multiplier 1 blur pass writes the result directly to the
                // destination.
                Graphics.Blit(screenDOFTexture, destination, DOFMaterial, 1);
            }

            // Releasing and nulling every temporary leaves the texture fields empty between
            // frames.
            RenderTexture.ReleaseTemporary(screenDOFTexture);

            screenDOFTexture = null;

            RenderTexture.ReleaseTemporary(screenDOFTextureAlt);

            screenDOFTextureAlt = null;

            RenderTexture.ReleaseTemporary(prepassDOFTexture);

            prepassDOFTexture = null;

            RenderTexture.ReleaseTemporary(prepassDOFHalfTexture);

            prepassDOFHalfTexture = null;
        }
    }
}
