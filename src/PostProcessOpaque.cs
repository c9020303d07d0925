/*
 * Runs as a camera image effect after opaque geometry and before transparent geometry, publishing
 * screen copies for other shaders and optionally applying screen-space ambient occlusion. When the
 * camera renders no depth texture, it keeps a readable depth render texture and uses a native
 * plugin, fired from a camera command buffer, to copy the camera's depth buffer into it. Each
 * frame it copies the source into a persistent grab texture and builds a quarter-size downsample
 * and blur exposed as global textures. It may also run three half-size SSAO passes, and it
 * composites with pass 4. OnEnable must run first to set up the camera and material; OnDisable
 * frees what is kept across frames and detaches the command buffer.
 */
using System;
using System.IO;
using UnityEngine;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;
using Playful.Unity.Utility;
using GraphicsSettings = Playful.Unity.Utility.GraphicsSettings;

[ExecuteInEditMode]
[RequireComponent (typeof (Camera))]
[AddComponentMenu("Post Process/Opaque Post Process")]
public class PostProcessOpaque : MonoBehaviour
{
    public Shader OpaquePostProcessShader;
    
    /// <summary>
    /// Quarter-size blurred scene kept across frames, reallocated when the source size changes and
    /// published as _BlurredScene.
    /// </summary>
    public RenderTexture sceneTextureBlur;

    private Material OpaquePostProcessMaterial;
    
    /// <summary>
    /// Per-frame temporaries, released and nulled at the end of OnRenderImage; the SSAO ones stay
    /// null when SSAO is off.
    /// </summary>
    private RenderTexture sceneTexture;
    private RenderTexture worldPosTexture;
    private RenderTexture worldNormalTexture;
    private RenderTexture ssaoTexture;
    private RenderTexture ssaoTextureAlt;

    private Camera thisCamera;

    /// <summary>
    /// Source size the blur texture was made for; both start at 0, so the first frame always
    /// allocates it.
    /// </summary>
    private int lastSizeX;
    private int lastSizeY;

    /// <summary>
    /// When set, the matching intermediate overwrites the final image after compositing; a later
    /// flag's view replaces an earlier one.
    /// </summary>
    private bool _showWorldPos;
    private bool _showWorldNormal;
    private bool _showAmbientOcclusion;
    private bool _showDownsample;
    private bool _showBlur;

    [Header("Screen Space Ambient Occlusion:")]
    [SerializeField]
    private bool _useSSAO = true;

    [SerializeField]
    private GraphicsSettings.SSAOQuality _quality = GraphicsSettings.SSAOQuality.High;

    [Range(0f, 10f)]
    [SerializeField]
    private float _intensity = 2.0f;

    /// <summary>
    /// Readable depth copy kept across frames and exposed as _PlayfulDepthTexture; used only when
    /// the camera renders no depth texture.
    /// </summary>
    private RenderTexture _playfulDepthTexture;
    private IntPtr       _playfulDepthTexturePtr = new IntPtr();

    /// <summary>
    /// Last source texture seen; a different source forces its native depth pointer to be read
    /// again.
    /// </summary>
    private RenderTexture _defaultDepthTexture;
    private IntPtr       _defaultDepthBufferPtr = new IntPtr();

    /// <summary>
    /// Registered once at BeforeImageEffectsOpaque to fire the plugin's copy function.
    /// </summary>
    private CommandBuffer _renderCommandBuffer;

    /// <summary>
    /// Persistent full-size copy of each frame, exposed as _PlayfulGrabTexture.
    /// </summary>
    private RenderTexture _playfulGrabTexture;

    /// <summary>
    /// SetDepthTextures receives the destination and source native pointers and the size;
    /// GetCopyTextureFunc returns the callback that IssuePluginEvent queues.
    /// </summary>
    [DllImport("RenderingPlugin", EntryPoint = "SetDepthTextures", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr SetDepthTextures(IntPtr dst, IntPtr src, int width, int height);

    [DllImport("RenderingPlugin", EntryPoint = "GetCopyTextureFunc", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr GetCopyTextureFunc();

    public GraphicsSettings.SSAOQuality QualitySSAO
    {
        get { return _quality; }
    }

    /// <summary>
    /// Off turns SSAO off but is still stored, so QualitySSAO reports it; any other value turns
    /// SSAO on at that quality.
    /// </summary>
    public void SetSSAOSetting(GraphicsSettings.SSAOQuality quality)
    {
        _useSSAO = quality != GraphicsSettings.SSAOQuality.Off;
        _quality = quality;
    }

    void Start()
    {   
    }

    void OnEnable()
    {
        thisCamera = GetComponent<Camera>();
        thisCamera.depthTextureMode = GraphicsSettings.GetDepthTextureMode();
        
        // With no depth texture mode, DISABLE_DEPTH_PREPASS is enabled globally for all shaders,
        // and OnRenderImage supplies depth through its own copy instead.
        if (thisCamera.depthTextureMode == DepthTextureMode.None)
        {
            Shader.EnableKeyword("DISABLE_DEPTH_PREPASS");
        }

        if (OpaquePostProcessShader == null)
        {   
            OpaquePostProcessShader = Shader.Find("Hidden/PostProcessOpaque");
        }

        OpaquePostProcessMaterial = new Material(OpaquePostProcessShader);
        OpaquePostProcessMaterial.hideFlags = HideFlags.HideAndDontSave;
    }

    /// <summary>
    /// Frees only what lives across frames; removing the command buffer stops the plugin copy from
    /// firing on this camera.
    /// </summary>
    void OnDisable()
    {
        if (sceneTextureBlur != null)
        {
            RenderTexture.ReleaseTemporary(sceneTextureBlur);
            Destroy(sceneTextureBlur);
            sceneTextureBlur = null;
        }

        if (_renderCommandBuffer != null)
        {
            thisCamera.RemoveCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, _renderCommandBuffer);
            _renderCommandBuffer = null;
        }

        if (_playfulDepthTexture)
        {
            RenderTexture.ReleaseTemporary(_playfulDepthTexture);
            Destroy(_playfulDepthTexture);
            _playfulDepthTexture = null;
        }

        if (_playfulGrabTexture != null)
        {
            // The grab texture is a plain RenderTexture, not a temporary, so it is released and
            // destroyed directly.
            _playfulGrabTexture.Release();
            DestroyImmediate(_playfulGrabTexture);
            _playfulGrabTexture = null;
        }
        

    }

    // Called by camera to apply image effect
    [ImageEffectOpaque]
    void OnRenderImage (RenderTexture source, RenderTexture destination)
    {
        //Requires passthrough depth to apply SSAO.
        if (thisCamera.depthTextureMode == DepthTextureMode.None)
        {
            // A new source object invalidates the cached depth pointer.
            if (_defaultDepthTexture != source)
            {
                _defaultDepthTexture = source;
                _defaultDepthBufferPtr = IntPtr.Zero;
            }

            if (_playfulDepthTexture)
            {
                // On a resize, for example from 1920x1080 to 1280x720, the old depth copy is
                // returned so a matching one is made below.
                if (_playfulDepthTexture.width != source.width 
                    || _playfulDepthTexture.height != source.height)
                {
                    RenderTexture.ReleaseTemporary(_playfulDepthTexture);
                    _playfulDepthTexture = null;
                }
            }

            if (!_playfulDepthTexture)
            {
                // 24-bit depth format; Create makes the native resource exist so its pointer can
                // be read, and clearing the source pointer makes both pointers be read again.
                _playfulDepthTexture = RenderTexture.GetTemporary(source.width, source.height, 24, RenderTextureFormat.Depth);
                _playfulDepthTexture.Create();
                _defaultDepthBufferPtr = IntPtr.Zero;
            }

            //NOTE: Each render texture is based on a native bufffer allocated by opengl, these buffers are constantly
            //deleted and created over and over. The buffers can be reused by Unity so it make sense to only read the entries once per
            //render texture.
            if (_defaultDepthBufferPtr == IntPtr.Zero || _playfulDepthTexturePtr == IntPtr.Zero)
            {
                _defaultDepthBufferPtr = source.GetNativeDepthBufferPtr();
                _playfulDepthTexturePtr = _playfulDepthTexture.GetNativeTexturePtr();
            }

            // Both pointers must be nonzero; until they are, the frame still renders but the depth
            // global is not updated.
            if (_playfulDepthTexturePtr != IntPtr.Zero && _defaultDepthBufferPtr != IntPtr.Zero)
            {
                // Created once, so the plugin event is queued a single time; the camera then runs
                // the buffer at this event on each render.
                if (_renderCommandBuffer == null)
                {
                    _renderCommandBuffer = new CommandBuffer();
                    //Sets an event to execute in the render thread of unity.
                    _renderCommandBuffer.IssuePluginEvent(GetCopyTextureFunc(), 4);
                    thisCamera.AddCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, _renderCommandBuffer);
                }

                //The original unity depth are backed by a format that it is not readable by C#, but it is readable
                //in the render thread, each asset in unity is backed by opengl resource, since the asset that holds 
                //the info is not read by C#, the _playfulDepthTexture is used instead, and the content of the original texture are copied to the readable texture.
                SetDepthTextures(_playfulDepthTexturePtr, _defaultDepthBufferPtr, source.width, source.height);

                // The global is set again on every frame that requests the copy.
                Shader.SetGlobalTexture("_PlayfulDepthTexture", _playfulDepthTexture);
            }
        }

        int width = source.width;
        int height = source.height;

        //Grab pass can be keep created since it is going to have dynamic resock all the time.
        if (_playfulGrabTexture == null || 
            _playfulGrabTexture.width != width || _playfulGrabTexture.height != height)
        {
            // new RenderTexture(source) copies the source's descriptor. The global only needs
            // setting when the object changes, because it keeps pointing at the same texture while
            // its contents are overwritten each frame.
            if (_playfulGrabTexture != null)
            {
                DestroyImmediate(_playfulGrabTexture);
            }

            _playfulGrabTexture = new RenderTexture(source);
            Shader.SetGlobalTexture("_PlayfulGrabTexture", _playfulGrabTexture);
        }

        // Copied every frame so other shaders read this frame's opaque image.
        Graphics.Blit(source, _playfulGrabTexture);
            
        // Quarter size: a 1920x1080 source gives a 480x270 blur target.
        if (width != lastSizeX || height != lastSizeY || !sceneTextureBlur)
        {
            if (sceneTextureBlur != null)
            {
                RenderTexture.ReleaseTemporary(sceneTextureBlur);
                sceneTextureBlur = null;
            }
            sceneTextureBlur = RenderTexture.GetTemporary(width / 4, height / 4, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            
            lastSizeX = width;
            lastSizeY = height;
        }

        OpaquePostProcessMaterial.SetFloat("_ScreenX", (float)width);
        OpaquePostProcessMaterial.SetFloat("_ScreenY", (float)height);
        OpaquePostProcessMaterial.SetVector("_OneOverScreenSize", new Vector2(1f / width, 1f / height));

        //Screen Space Ambient Occlusion
        if (_useSSAO)
        {
            // World-space directions of rays through the four screen corners at depth 1, so the
            // shader has the view direction at each corner.
            OpaquePostProcessMaterial.SetVector("_DirBL", thisCamera.ScreenPointToRay(new Vector3(0f, 0f, 1f)).direction);
            OpaquePostProcessMaterial.SetVector("_DirBR", thisCamera.ScreenPointToRay(new Vector3((float)width, 0f, 1f)).direction);
            OpaquePostProcessMaterial.SetVector("_DirTL", thisCamera.ScreenPointToRay(new Vector3(0f, (float)height, 1f)).direction);
            OpaquePostProcessMaterial.SetVector("_DirTR", thisCamera.ScreenPointToRay(new Vector3((float)width, (float)height, 1f)).direction);

            // View-projection matrix and its inverse, for mapping between clip space and world
            // space.
            Matrix4x4 currentVP = thisCamera.projectionMatrix * thisCamera.worldToCameraMatrix;
            Matrix4x4 currentInverseVP = currentVP.inverse;

            OpaquePostProcessMaterial.SetMatrix("_CURRENT_VP_INVERSE_MATRIX", currentInverseVP);
            OpaquePostProcessMaterial.SetMatrix("_CURRENT_VP_MATRIX", currentVP);
            
            // SSAO works at half size: pass 0 fills worldPosTexture (half float) and pass 1 fills
            // worldNormalTexture (8-bit), both point filtered. Pass 2 then reads them into the
            // bilinear-filtered ssaoTexture.
            worldPosTexture = RenderTexture.GetTemporary(width / 2, height / 2, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);
            worldPosTexture.filterMode = FilterMode.Point;
            
            worldNormalTexture = RenderTexture.GetTemporary(width / 2, height / 2, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            worldNormalTexture.filterMode = FilterMode.Point;

            ssaoTexture = RenderTexture.GetTemporary(width / 2, height / 2, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            ssaoTexture.filterMode = FilterMode.Bilinear;
            
            Graphics.Blit (source, worldPosTexture, OpaquePostProcessMaterial, 0);

            Graphics.Blit (source, worldNormalTexture, OpaquePostProcessMaterial, 1);
            
            // Exactly one quality keyword is enabled for High, Medium or Low; for any other value
            // the keywords keep whatever state they had.
            if (_quality == GraphicsSettings.SSAOQuality.High)
            {
                OpaquePostProcessMaterial.EnableKeyword("_SSAO_QUALITY_HIGH");
                OpaquePostProcessMaterial.DisableKeyword("_SSAO_QUALITY_MED");
                OpaquePostProcessMaterial.DisableKeyword("_SSAO_QUALITY_LOW");
            }

            if (_quality == GraphicsSettings.SSAOQuality.Medium)
            {
                OpaquePostProcessMaterial.DisableKeyword("_SSAO_QUALITY_HIGH");
                OpaquePostProcessMaterial.EnableKeyword("_SSAO_QUALITY_MED");
                OpaquePostProcessMaterial.DisableKeyword("_SSAO_QUALITY_LOW");
            }

            if (_quality == GraphicsSettings.SSAOQuality.Low)
            {
                OpaquePostProcessMaterial.DisableKeyword("_SSAO_QUALITY_HIGH");
                OpaquePostProcessMaterial.DisableKeyword("_SSAO_QUALITY_MED");
                OpaquePostProcessMaterial.EnableKeyword("_SSAO_QUALITY_LOW");
            }
            
            OpaquePostProcessMaterial.SetTexture("_WorldPosTex", worldPosTexture);
            OpaquePostProcessMaterial.SetTexture("_WorldNormalTex", worldNormalTexture);
            
            OpaquePostProcessMaterial.SetFloat("_Intensity", _intensity);

            Graphics.Blit (source, ssaoTexture, OpaquePostProcessMaterial, 2);
        }
        
        // Pass 5 downsamples the source to quarter size with _Spread 2, then pass 3 blurs that
        // into sceneTextureBlur with _Spread 0.5.
        sceneTexture = RenderTexture.GetTemporary(width / 4, height / 4, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        sceneTexture.filterMode = FilterMode.Bilinear;
        
        OpaquePostProcessMaterial.SetFloat("_Spread", 2);
        
        Graphics.Blit(source, sceneTexture, OpaquePostProcessMaterial, 5);

        Shader.SetGlobalTexture("_DownsampleScene", sceneTexture);
        
        OpaquePostProcessMaterial.SetFloat("_Spread", 0.5f);
        
        Graphics.Blit(sceneTexture, sceneTextureBlur, OpaquePostProcessMaterial, 3);

        Shader.SetGlobalTexture("_BlurredScene", sceneTextureBlur);
        
        // Without SSAO, a white texture is bound as _SSAOTex so the same composite pass 4 runs in
        // both cases.
        if (_useSSAO == true)
        {
            OpaquePostProcessMaterial.SetTexture("_SSAOTex", ssaoTexture);

            Graphics.Blit (source, destination, OpaquePostProcessMaterial, 4);
        }
        else
        {
            OpaquePostProcessMaterial.SetTexture("_SSAOTex", Texture2D.whiteTexture);

            Graphics.Blit (source, destination, OpaquePostProcessMaterial, 4);
        }

        // DEBUG //
        if (_showWorldPos)
        {
            Graphics.Blit (worldPosTexture, destination);
        }

        if (_showWorldNormal)
        {
            Graphics.Blit (worldNormalTexture, destination);
        }

        if (_showAmbientOcclusion)
        {
            Graphics.Blit (ssaoTexture, destination);
        }

        if (_showDownsample)
        {
            Graphics.Blit (sceneTexture, destination);
        }

        if (_showBlur)
        {
            Graphics.Blit (sceneTextureBlur, destination);
        }
        
        
        // The null checks cover frames where SSAO was off and its textures were never taken.
        if (worldPosTexture != null)
        {
            RenderTexture.ReleaseTemporary(worldPosTexture);

            worldPosTexture = null;
        }

        if (worldNormalTexture != null)
        {
            RenderTexture.ReleaseTemporary(worldNormalTexture);

            worldNormalTexture = null;
        }

        if (sceneTexture != null)
        {
            RenderTexture.ReleaseTemporary(sceneTexture);

            sceneTexture = null;
        }

        if (ssaoTexture != null)
        {
            RenderTexture.ReleaseTemporary(ssaoTexture);

            ssaoTexture = null;
        }
    
        if (ssaoTextureAlt != null)
        {
            RenderTexture.ReleaseTemporary(ssaoTextureAlt);

            ssaoTextureAlt = null;
        }
    }
}
