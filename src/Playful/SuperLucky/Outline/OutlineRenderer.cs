/*
 * Camera component that renders queued objects into an offscreen texture and turns them into
 * outlines over the final image. Outliner components call DrawOutline in Update. LateUpdate
 * records one draw per queued object into a command buffer that runs before opaque image effects,
 * then empties the queue, so objects must be queued again each frame. OnRenderImage runs pass 0 of
 * the post material twice, vertically then horizontally, into temporary textures. Pass 1 then
 * combines the camera image with the original and processed outline textures.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Outline
{
    [RequireComponent(typeof(UnityEngine.Camera))]
    public class OutlineRenderer : MonoBehaviour
    {
        /// <summary>
        /// Single shared instance found by Outliner; any later copy destroys this component in
        /// Start.
        /// </summary>
        public static OutlineRenderer Instance;

        private CommandBuffer _renderBuffer;
        private UnityEngine.Camera _cam;
        private RenderTexture _outlineBuffer = null;
        private RenderTargetIdentifier _outlineBufferRTI;
        private int _outlineBufferID;
        private Material _postMat;
        private List<OutlineObject> _outlinesToDraw;

        private Color _colorClear = new Color(0f, 0f, 0f, 0f);
        private string _renderBufferName = "OutlineRenderer";
        /// <summary>
        /// Records into the camera at BeforeImageEffectsOpaque, earlier in the frame than this
        /// component's OnRenderImage reads the result.
        /// </summary>
        private CameraEvent _queue = CameraEvent.BeforeImageEffectsOpaque;

        /// <summary>
        /// Not reset in OnEnable, unlike LuckyOutlineRenderer, so only the very first rendered
        /// frame resizes the texture to the source size.
        /// </summary>
        private bool _firstFrame = true;

        void Start()
        {
            if(Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(this);
            }

            _outlinesToDraw = new List<OutlineObject>();
            _postMat = new Material(Shader.Find("Hidden/Outline/Post"));
            _postMat.hideFlags = HideFlags.HideAndDontSave;
        }

        void OnEnable()
        {
            _renderBuffer = new CommandBuffer();
            _renderBuffer.name = _renderBufferName;

            _cam = GetComponent<UnityEngine.Camera>();
            _cam.AddCommandBuffer(_queue, _renderBuffer);

            // Uses the camera's pixel size until the first OnRenderImage replaces the texture with
            // one that matches the source image.
            CreateBuffer(_cam.pixelWidth, _cam.pixelHeight);
        }

        private void CreateBuffer(int width, int height)
        {
            if (_outlineBuffer != null)
            {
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

            if(_outlineBuffer != null)
            {
                _outlineBuffer.Release();
                _outlineBuffer = null;
            }
        }

        public void DrawOutline(OutlineObject outlineObject)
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

            RenderTargetIdentifier old = _outlineBufferRTI;

            // Publishes the outline texture globally so shaders can sample it as _OutlineTex.
            _renderBuffer.SetGlobalTexture("_OutlineTex", _outlineBuffer);
            // Color and depth both target the outline texture; old holds the same identifier.
            _renderBuffer.SetRenderTarget(_outlineBufferRTI, old);
            _renderBuffer.ClearRenderTarget(true, true, _colorClear);

            for(int i = 0; i < _outlinesToDraw.Count; i++)
            {
                OutlineObject outlineObject = _outlinesToDraw[i];
                _renderBuffer.DrawRenderer(outlineObject._Renderer, outlineObject._Material);
            }

            // Emptying the queue means an object not queued again before the next LateUpdate is
            // not drawn.
            _outlinesToDraw.Clear();
        }

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if(_firstFrame)
            {
                _firstFrame = false;
                CreateBuffer(source.width, source.height);
            }

            // Example: a 1920x1080 source gives (1920, 1080, about 0.00052, about 0.00093), the
            // size of one pixel in texture coordinates.
            _postMat.SetVector("_ScreenSize", new Vector4(source.width, source.height, 1.0f / source.width, 1.0f / source.height));

            RenderTexture temp = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            RenderTexture temp2 = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);

            // Pass 0 runs along (0,1) from the outline texture into temp, then along (1,0) from
            // temp into temp2, splitting the work into a vertical and a horizontal step.
            _postMat.SetVector("_BlurDir", new Vector4(0.0f, 1.0f, 0f, 0f));
            Graphics.Blit(_outlineBuffer, temp, _postMat, 0);

            _postMat.SetVector("_BlurDir", new Vector4(1.0f, 0.0f, 0f, 0f));
            Graphics.Blit(temp, temp2, _postMat, 0);

            _postMat.SetTexture("_OriginalTex", _outlineBuffer);
            _postMat.SetTexture("_OutlineBlurredTex", temp2);

            // Pass 1 reads the camera image plus the untouched outline texture and the two-step
            // result to produce the final frame.
            Graphics.Blit(source, destination, _postMat, 1);

            // Both temporary textures are returned every frame, so none are held between frames.
            RenderTexture.ReleaseTemporary(temp);
            temp = null;

            RenderTexture.ReleaseTemporary(temp2);
            temp2 = null;
        }

        /// <summary>
        /// A renderer paired with the material to draw it with; Outliner and LuckyOutliner queue
        /// it, and both renderers read it.
        /// </summary>
        public class OutlineObject
        {
            public Renderer _Renderer;
            public Material _Material;
        }
    }
}
