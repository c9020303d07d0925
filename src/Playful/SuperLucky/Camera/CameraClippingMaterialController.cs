/*
 * Each LateUpdate finds the fade groups whose colliders lie inside a box near the camera and tells
 * them to fade, while groups that have left the box are told to unfade and are dropped once fully
 * opaque. It also publishes the player's screen position and the fade ranges as global shader
 * values. In addition, it records stencil draws into a command buffer, run after the G-buffer
 * pass, that recolor the interior pixels of the tracked groups. The buffer is created lazily,
 * attached on enable and released on disable, and the tracked list is emptied when all scenes
 * finish loading.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Utilities;

namespace Playful.SuperLucky.Camera
{
    public class CameraClippingMaterialController : MonoBehaviour
    {
        [SerializeField] private Shader _normalEnvironmentShader;
        [SerializeField] private BoxCollider _colliderDetector;

        /// <summary>
        /// Reused every frame; its length caps how many colliders one query can report.
        /// </summary>
        private Collider[] _clippingColliders = new Collider[CameraClippingFadeAssociations.MaxFadeRenderers];
        /// <summary>
        /// Groups touched recently; a group stays here after leaving the box until it is fully
        /// opaque, so its fade back keeps being driven.
        /// </summary>
        private List<CameraClippingFadeAssociations> _activeFadeAssociations = new List<CameraClippingFadeAssociations>();

        /// <summary>
        /// Fade start and end are screen-space distances at 1080 lines and are scaled to the real
        /// height; the two dist values below are passed without scaling.
        /// </summary>
        [SerializeField] private float _fadeStart = 100.0f;
        [SerializeField] private float _fadeEnd = 300.0f;
        [SerializeField] private float _fadeDistStart = 1.0f;
        [SerializeField] private float _FadeDistEnd = 3.0f;

        private const float _playerCapsuleHeight = 1.75f;
        /// <summary>
        /// Half the capsule height upward, so the screen position follows the player's middle
        /// rather than the feet.
        /// </summary>
        private Vector3 _playerHeightDitherRadiusOffset;

        private UnityEngine.Camera _camera;
        private PlayerController _player;

        private CommandBuffer _renderBuffer;
        private int _layerMask;

        [SerializeField] private Material _stencilVolumeMaterial;

        /// <summary>
        /// Refreshed at the end of every LateUpdate that gets past its early returns.
        /// </summary>
        public static int CurrentFadedRenderersCount = 0;
        public static bool DisableFadeAssociations;

        private void Start()
        {
            GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;

            _camera = GetComponent<UnityEngine.Camera>();
            _player = PlayerController.Instance;

            _playerHeightDitherRadiusOffset = Vector3.up * _playerCapsuleHeight * 0.5f;

            Shader.SetGlobalFloat("_FadeDistTolerance", 0.0f);

            AllocateRenderBuffer();
            // OnEnable runs before Start and has already attached the buffer, so this check keeps
            // a second copy from being added.
            if (System.Array.IndexOf(_camera.GetCommandBuffers(CameraEvent.AfterGBuffer), _renderBuffer) < 0)
                _camera.AddCommandBuffer(CameraEvent.AfterGBuffer, _renderBuffer);

            // Excludes both the CameraCollision and DefaultAndCamera layers.
            _layerMask = int.MaxValue ^ ((1 << LayerMask.NameToLayer("CameraCollision")) | (1 << LayerMask.NameToLayer("DefaultAndCamera")));
        }

        private void AllocateRenderBuffer()
        {
            if (_renderBuffer == null)
            {
                _renderBuffer = new CommandBuffer();
                _renderBuffer.name = "DitherDepthRenderer";
            }
        }

        /// <summary>
        /// Also clears _camera, so OnEnable must look the camera up again; the released buffer is
        /// replaced by a new one on the next enable.
        /// </summary>
        private void DeallocateRenderBuffer()
        {
            if (_renderBuffer != null)
            {
                if (_camera != null)
                {
                    _camera.RemoveCommandBuffer(CameraEvent.AfterGBuffer, _renderBuffer);
                    _camera = null;
                }
                _renderBuffer.Release();
                _renderBuffer = null;
            }
        }

        private void OnEnable()
        {
            AllocateRenderBuffer();

            _camera = GetComponent<UnityEngine.Camera>();
            if (_camera != null)
                _camera.AddCommandBuffer(CameraEvent.AfterGBuffer, _renderBuffer);
        }

        private void OnDisable()
        {
            DeallocateRenderBuffer();
        }

        private void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }

        private int GetFadedCount()
        {
            int count = 0;
            for (int i = _activeFadeAssociations.Count - 1; i >= 0; i--)
            {
                count += _activeFadeAssociations[i].GetFadedCount();
            }
            return count;
        }

        /// <summary>
        /// Drops every tracked group without calling SetFade(false) on it.
        /// </summary>
        private void OnAllScenesLoaded()
        {
            _activeFadeAssociations.Clear();
        }

        /// <summary>
        /// Example at 720 lines: the scalar is 0.667, fadeStart 100 becomes 66.7 and fadeEnd 300
        /// becomes 200, so _FadeEnd receives 1/(200-66.7), about 0.0075, and _FadeDistEnd receives
        /// 1/(3-1) = 0.5; the End globals hold reciprocals of range widths, not end values.
        /// </summary>
        private void SetGlobalDitherShaderParameters()
        {
            float resolutionScalar = UnityEngine.Screen.height / 1080.0f; //our art/shader assets assume 1080p, so resolution dependents (fade start/end) must be scaled to support other resolutions
            float fadeStart = _fadeStart * resolutionScalar;
            float fadeEnd = _fadeEnd * resolutionScalar;

            float invFadeEnd = 1.0f / (fadeEnd - fadeStart);
            float invFadeDistEnd = 1.0f / (_FadeDistEnd - _fadeDistStart);

            
            Vector3 playerScreenPos = _camera.WorldToScreenPoint(_player.transform.position + _playerHeightDitherRadiusOffset);

            Shader.SetGlobalVector("_PlayerScreenPos", playerScreenPos);

            Shader.SetGlobalFloat("_FadeStart", fadeStart);
            Shader.SetGlobalFloat("_FadeEnd", invFadeEnd);
            Shader.SetGlobalFloat("_FadeDistStart", _fadeDistStart);
            Shader.SetGlobalFloat("_FadeDistEnd", invFadeDistEnd);
        }

        private void LateUpdate()
        {
            if (DisableFadeAssociations)
                return;

            if (_player == null)
            {
                _player = PlayerController.Instance;
            }

            if (_colliderDetector == null)
                return;

            if (_player == null || _camera == null)
                return;

            // While paused, the frame ends before anything is marked, so each group keeps its
            // current fade state.
            if (Mathf.Approximately(Time.timeScale, 0.0f))
                return;

            SetGlobalDitherShaderParameters();

            // Handle objects not currently clipped
            for (int i = _activeFadeAssociations.Count - 1; i >= 0; i--)
            {
                // Destroyed groups are removed here; live ones are marked invalid and become valid
                // again only if the overlap below hits them.
                if (_activeFadeAssociations[i] == null)
                {
                    _activeFadeAssociations.Remove(_activeFadeAssociations[i]);
                }
                else
                {
                    _activeFadeAssociations[i].IsValid = false;
                }
            }

            // The box uses half the collider size as half extents and is turned to the camera's
            // forward direction; the layer mask leaves out the camera layers.
            int numClips = Physics.OverlapBoxNonAlloc(_colliderDetector.transform.position + _colliderDetector.center, _colliderDetector.size * 0.5f, _clippingColliders, UnityEngine.Quaternion.LookRotation(transform.forward), _layerMask);

            for (int i = 0; i < numClips; i++)
            {
                // A hit with no fade group on its GameObject returns null and is ignored.
                CameraClippingFadeAssociations associations = FindFadeAssociations(_clippingColliders[i]);
                if (associations != null)
                {
                    associations.IsValid = true;
                    if (_activeFadeAssociations.Contains(associations) == false)
                    {
                        _activeFadeAssociations.Add(associations);
                    }
                }
            }

            // Runs in reverse so RemoveAt(i) cannot shift entries that have not been visited yet.
            // A group that was not hit gets SetFade(false) but stays in the list until none of its
            // renderers reports a fade.
            for (int i = _activeFadeAssociations.Count - 1; i >= 0; i--)
            {
                _activeFadeAssociations[i].SetFade(_activeFadeAssociations[i].IsValid);

                if (_activeFadeAssociations[i].IsFullyOpaque)
                {
                    _activeFadeAssociations.RemoveAt(i);
                }
            }

            // Runs after the fade states are updated, so the stencil draws use this frame's list.
            ResolveInteriorPixels();
            CurrentFadedRenderersCount = GetFadedCount();
        }

        /// <summary>
        /// Returns the tracked instance whose GameObject matches the collider's; otherwise falls
        /// back to GetComponent on the collider's own GameObject, so a group is found only on the
        /// same object as its collider.
        /// </summary>
        private CameraClippingFadeAssociations FindFadeAssociations(Collider toFind)
        {
            if (toFind == null)
                return null;

            for (int i = 0; i < _activeFadeAssociations.Count; i++)
            {
                if (_activeFadeAssociations[i] == null)
                    continue;

                if (_activeFadeAssociations[i].gameObject.Equals(toFind.gameObject))
                {
                    return _activeFadeAssociations[i];
                }
            }

            return toFind.GetComponent<CameraClippingFadeAssociations>();
        }

        /// <summary>
        /// Rebuilds the buffer every frame in two passes, 0 and 1, each drawing the renderers of
        /// every group that colors interior pixels with material pass i. The first draw of the
        /// frame is preceded by setting the camera target and a full-screen blit of pass 3, which
        /// happens once because firstPass is never reset. A final blit of pass 2 follows only if
        /// something was drawn, so the buffer stays empty when no group wants interior coloring.
        /// </summary>
        private void ResolveInteriorPixels()
        {
            if (_renderBuffer == null)
                return;

            _renderBuffer.Clear();

            bool firstPass = false;
            bool drew = false;
            for (int i = 0; i < 2; i++)
            {
                for (int ii = 0; ii < _activeFadeAssociations.Count; ii++)
                {
                    if (_activeFadeAssociations[ii].ShouldColorInteriorPixels == false)
                        continue;

                    if (firstPass == false)
                    {
                        firstPass = true;
                        _renderBuffer.SetRenderTarget(BuiltinRenderTextureType.CameraTarget);
                        _renderBuffer.Blit(null, BuiltinRenderTextureType.CameraTarget, _stencilVolumeMaterial, 3);
                    }

                    Shader.SetGlobalColor("_InteriorPixelColorFactor", _activeFadeAssociations[ii].InteriorPixelColorMultiplier);

                    // Because of the locks, a renderer listed in several groups is drawn once per
                    // pass, by the first of those groups in list order.
                    drew |= _activeFadeAssociations[ii].AddRendererDrawsToCommandBuffer(_renderBuffer, _stencilVolumeMaterial, i);
                }

                // Clearing the locks between passes lets pass 1 draw the same renderers that pass
                // 0 did.
                for (int ii = 0; ii < _activeFadeAssociations.Count; ii++)
                {
                    _activeFadeAssociations[ii].ClearCameraClipLocks();
                }
            }

            if (drew)
                _renderBuffer.Blit(null, BuiltinRenderTextureType.CameraTarget, _stencilVolumeMaterial, 2);
        }
    }
}
