/*
 * Camera component that draws queued renderers into an offscreen outline texture and composites it
 * over the camera image with adjustable opacity. LuckyOutliner components call DrawOutline during
 * Update. LateUpdate then rebuilds the camera's command buffer to clear the texture and draw each
 * queued renderer with its material, and empties the queue, so an object must be queued again
 * every frame to stay visible. The buffer runs after forward transparent rendering, and
 * OnRenderImage blends the result with pass 2 of the outline post material. The camera's depth
 * texture mode is overridden while enabled and restored on disable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Utility;

namespace Playful.SuperLucky.Outline
{
    [RequireComponent(typeof(UnityEngine.Camera))]
    public class LuckyOutlineRenderer : MonoBehaviour
    {
        /// <summary>
        /// Single shared instance looked up by LuckyOutliner; a second copy destroys this component
        /// in Start.
        /// </summary>
        public static LuckyOutlineRenderer Instance;

        private CommandBuffer _renderBuffer;
        private UnityEngine.Camera _cam;
        /// <summary>
        /// Offscreen target for the outline draws, with a 24-bit depth buffer so the drawn
        /// renderers depth-test against each other.
        /// </summary>
        private RenderTexture _outlineBuffer = null;
        private RenderTargetIdentifier _outlineBufferRTI;
        private int _outlineBufferID;
        private Material _postMat;
        private List<OutlineRenderer.OutlineObject> _outlinesToDraw;
        private DepthTextureMode _dtMode;

        private Color _colorClear = new Color(0f, 0f, 0f, 0f);
        private CameraEvent _queue = CameraEvent.AfterForwardAlpha;

        public float Opacity = 1.0f;

        private bool _firstFrame = true;

        void Start()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(this);
            }

            _outlinesToDraw = new List<OutlineRenderer.OutlineObject>();
            _postMat = new Material(Shader.Find("Hidden/Outline/Post"));
            _postMat.hideFlags = HideFlags.HideAndDontSave;
        }

        void OnEnable()
        {
            _renderBuffer = new CommandBuffer();
            _renderBuffer.name = "OutlineRenderer" ;

            _cam = GetComponent<UnityEngine.Camera>();
            // Saves the camera's own depth texture mode so OnDisable can put it back.
            _dtMode = _cam.depthTextureMode;
            _cam.depthTextureMode = Playful.Unity.Utility.GraphicsSettings.GetDepthTextureMode();
            _cam.AddCommandBuffer(_queue, _renderBuffer);

            // Sized from the camera here; the first OnRenderImage after each enable recreates it
            // at the real source size, since _firstFrame is reset below.
            CreateBuffer(_cam.pixelWidth, _cam.pixelHeight);
            _firstFrame = true;
        }

        private void CreateBuffer(int width, int height)
        {
            if (_outlineBuffer != null)
            {
                // Releases the previous texture's GPU memory before replacing it, so a resize does
                // not leave the old one allocated.
                _outlineBuffer.Release();
                _outlineBuffer = null;
            }

            _outlineBuffer = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            _outlineBuffer.antiAliasing = QualitySettings.antiAliasing; 
            _outlineBuffer.filterMode = FilterMode.Point;
            _outlineBuffer.useMipMap = false;
            _outlineBuffer.wrapMode = TextureWrapMode.Clamp;
            _outlineBuffer.Create();
            _outlineBufferRTI = new RenderTargetIdentifier(_outlineBuffer);
        }

        void OnDisable()
        {
            if (_renderBuffer != null)
            {
                _cam.RemoveCommandBuffer(_queue, _renderBuffer);
                _renderBuffer = null;
            }

            if (_outlineBuffer != null)
            {
                _outlineBuffer.Release();
                _outlineBuffer = null;
            }

            _cam.depthTextureMode = _dtMode;
        }

        public void DrawOutline(OutlineRenderer.OutlineObject outlineObject)
        {
            _outlinesToDraw.Add(outlineObject);
        }

        void Update()
        {
            
        }

        void LateUpdate()
        {
            RebuildCommandBuffer();
        }

        private void RebuildCommandBuffer()
        {
            _renderBuffer.Clear();

            // Color and depth both go to the outline texture; clearing to transparent black leaves
            // pixels with no outlined object empty.
            _renderBuffer.SetRenderTarget(_outlineBufferRTI, _outlineBufferRTI);
            _renderBuffer.ClearRenderTarget(true, true, _colorClear);

            for(int i = 0; i < _outlinesToDraw.Count; i++)
            {
                OutlineRenderer.OutlineObject outlineObject = _outlinesToDraw[i];

                // Entries whose renderer or material has been destroyed are skipped instead of
                // drawn.
                if(outlineObject._Material != null && outlineObject._Renderer != null)
                {
                    _renderBuffer.DrawRenderer(outlineObject._Renderer, outlineObject._Material);
                }
            }

            // Emptied after recording, so the next rebuild draws only objects queued since this
            // LateUpdate.
            _outlinesToDraw.Clear();
        }

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if(_firstFrame)
            {
                _firstFrame = false;
                CreateBuffer(source.width, source.height);
            }

            // The command buffer fills _outlineBuffer; here it is bound with Opacity, and pass 2
            // blends it over the frame.
            _postMat.SetTexture("_OutlineTex", _outlineBuffer);
            _postMat.SetFloat("_Opacity", Opacity);
            Graphics.Blit(source, destination, _postMat, 2);

        }
    }
}
