/*
 * Renders queued character meshes into a top-down depth texture and publishes it, plus its
 * matrices, as shader globals. OnEnable allocates the texture and the command buffer and aims the
 * Camera on this object at the texture. Each LateUpdate hooks the buffer onto Camera.main when no
 * active camera is held, and places the orthographic camera above the player or an override point.
 * It then sets the globals, refills the buffer from renderers passed to DrawShadow, and empties
 * that list, so renderers must re-register every frame. OnDisable unhooks and frees everything.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Effects
{
using Camera = UnityEngine.Camera;

public class CharShadowRenderer : MonoBehaviour 
{
	public enum ShadowSize
	{
		x256 = 256,
		x512 = 512,
		x1024 = 1024,
		x2048 = 2048,
		x4096 = 4096,
		x8192 = 8192
	}
	
	/// <summary>
	/// Set by the first instance to run Start; later instances destroy their own component there.
	/// </summary>
	public static CharShadowRenderer Instance;
	
	
	private Camera _cam;
	
	private Camera _projCamera;
	private Shader _shader;
	private Material _material;
	private RenderTexture _shadowTex;
	private CommandBuffer _renderBuffer;
	private List<Renderer> _renderersToDraw;
	private CameraEvent _queue = CameraEvent.BeforeForwardOpaque;
	private ShadowSize _shadowMapSize = ShadowSize.x512;
	/// <summary>
	/// Requested size. LateUpdate compares it with _shadowMapSize and rebuilds the texture when
	/// they differ, so a change takes effect on the next frame.
	/// </summary>
	private ShadowSize _desiredShadowMapSize = ShadowSize.x512;
	
	private const float CameraProjectionSize = 2.0f;
	
	[SerializeField]
	[Range(0.0f, 1.0f)]
	private float _ambientShadowAmount = 0.5f;

	public bool UseOverriddenCameraInfo {get;set;}
	public Transform OverriddenCameraTransform {get;set;}
	public float OverridenCameraSize {get;set;}
	
	
	private void Start() 
	{
		if (Instance == null)
			Instance = this;
		else
		{
			Destroy(this);
			return;
		}
		_shader = Shader.Find("Hidden/CustomShadow");
		_material = new Material(_shader);
		_material.hideFlags = HideFlags.HideAndDontSave;
		_renderersToDraw = new List<Renderer>();
		
		this.transform.localPosition = new Vector3(0, 25, 0);
	}

	/// <summary>
	/// This matrix maps every position with w of 1 to the same point (2, 2, 2), outside the -1..1
	/// range that the camera's projection covers.
	/// </summary>
	private void OnDisable()
	{
		Matrix4x4 projMatrix = new Matrix4x4();
		projMatrix.SetRow(0, new Vector4(0, 0, 0, CameraProjectionSize));
		projMatrix.SetRow(1, new Vector4(0, 0, 0, CameraProjectionSize));
		projMatrix.SetRow(2, new Vector4(0, 0, 0, CameraProjectionSize));
		projMatrix.SetRow(3, new Vector4(0, 0, 0, 1));
		Shader.SetGlobalMatrix("_CharShadowMatrix", projMatrix);
		
		DeallocateRenderBuffer();
		
		if (_projCamera != null)
			_projCamera.targetTexture = null;
		
		DeallocateRenderTexture();
	}
	
	/// <summary>
	/// Expects a Camera on this object. It is configured only the first time and afterwards just
	/// pointed at the current texture.
	/// </summary>
	private void OnEnable()
	{
		_shadowMapSize = _desiredShadowMapSize;
		AllocateRenderTexture();
		AllocateRenderBuffer();
		
		if (_projCamera == null)
		{
			_projCamera = this.GetComponent<Camera>();
			_projCamera.orthographic = true;
			_projCamera.orthographicSize = CameraProjectionSize;
			_projCamera.nearClipPlane = 1.0f;
			_projCamera.farClipPlane = 50;
			_projCamera.allowMSAA = false;
		}
		
		if (_projCamera != null)
			_projCamera.targetTexture = _shadowTex;
	}
	
	private void AllocateRenderBuffer()
	{
		if (_renderBuffer == null)
		{
			_renderBuffer = new CommandBuffer();
			_renderBuffer.name = "ShadowDepthRenderer";
		}
	}
	
	private void DeallocateRenderBuffer()
	{
		if (_renderBuffer != null)
		{
			if (_cam != null)
			{
				_cam.RemoveCommandBuffer (_queue, _renderBuffer);
				_cam = null;
			}
			
			_renderBuffer.Release();
			_renderBuffer = null;
		}
	}
	
	private void AllocateRenderTexture()
	{
		if (_shadowTex != null)
			return;
		
		if ((int)_shadowMapSize <= 0)
			return;
		
		// Depth-format square texture with a 16-bit depth buffer, point filtered so depth values
		// are not blended between texels.
		_shadowTex = new RenderTexture((int)_shadowMapSize, (int)_shadowMapSize, 16, RenderTextureFormat.Depth, RenderTextureReadWrite.Linear);
		_shadowTex.useMipMap = false;
		_shadowTex.filterMode = FilterMode.Point;
		
		if (!_shadowTex.IsCreated())
			_shadowTex.Create();
	}
	
	private void DeallocateRenderTexture()
	{
		if (_shadowTex == null)
			return;
		
		_shadowTex.Release();
		Destroy(_shadowTex);
		_shadowTex = null;
	}
	
	public ShadowSize GetShadowMapDimensions()
	{
		return _desiredShadowMapSize;
	}
	
	public void SetShadowMapDimensions(ShadowSize desiredSize)
	{
		if ((int)desiredSize <= 0)
		{
			_desiredShadowMapSize = ShadowSize.x512;
			UnityEngine.Debug.LogErrorFormat("Attempting to SetShadowMapDimensions with a size of {0}! Not cool! Setting to {1} instead.", desiredSize, _desiredShadowMapSize);
		}
		else
		{
			_desiredShadowMapSize = desiredSize;
		}
	}
	
	public void DrawShadow(Renderer renderer)
	{
		if (!this.enabled)
			return;

		if (_renderersToDraw == null)
			_renderersToDraw = new List<Renderer>();
		
		_renderersToDraw.Add(renderer);
	}
	
	private void LateUpdate()
	{
		if (_desiredShadowMapSize != _shadowMapSize)
		{
			_shadowMapSize = _desiredShadowMapSize;
			// The camera is unhooked before its texture is destroyed, then pointed at the new one.
			_projCamera.targetTexture = null;
			DeallocateRenderTexture();
			AllocateRenderTexture();
			_projCamera.targetTexture = _shadowTex;
		}
		
		// Re-finds Camera.main whenever the held camera is missing or inactive, moving the command
		// buffer from the old camera to the new one. Without a main camera nothing else runs this
		// frame.
		if (_cam == null || !_cam.isActiveAndEnabled)
		{
			if (_cam != null)
				_cam.RemoveCommandBuffer(_queue, _renderBuffer);
			
			_cam = Camera.main;
			if (_cam == null)
				return;
			
			_cam.AddCommandBuffer(_queue, _renderBuffer);
		}
		
		Vector3 position = PlayerController.Instance.transform.position;
		if (UseOverriddenCameraInfo)
		{
			if (OverriddenCameraTransform != null)
			{
				position = OverriddenCameraTransform.position;
			}
			
			_projCamera.orthographicSize = OverridenCameraSize;
		}
		else
		{
			_projCamera.orthographicSize = CameraProjectionSize;
		}
		
		_projCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
		// Texels per world unit: 512 / (2 × 2) = 128, so x = 1.003 becomes round(128.38) / 128 =
		// 1.0. Snapping x and z to whole texels means small moves of the target shift the map only
		// by whole texels.
		float worldTexelSize = (int)_shadowMapSize / (_projCamera.orthographicSize * 2.0f);
		float invWorldTexelSize = 1.0f / worldTexelSize;
		position.x = Mathf.Round(position.x * worldTexelSize) * invWorldTexelSize;
		position.z = Mathf.Round(position.z * worldTexelSize) * invWorldTexelSize;
		position.y = Mathf.Round(position.y);
		// Rotation (90, 0, 0) looks straight down. Lifting the camera by half its far clip (25)
		// makes the 1..50 depth range span from 24 units above to 25 below the target.
		_projCamera.transform.position = position + new Vector3(0, _projCamera.farClipPlane * 0.5f, 0);
		Matrix4x4 flipY = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(new Vector3(-180, 0, 0)), Vector3.one);
		Matrix4x4 internalDepthMatrix = flipY * _projCamera.projectionMatrix;
		// Replacing the z row with the average of the z and w rows turns clip depth from -w..w
		// into 0..w, which is 0..1 after the divide.
		for (int i = 0; i < 4; i++)
			internalDepthMatrix[2, i] = internalDepthMatrix[2,i] * 0.5f + internalDepthMatrix[3,i] * 0.5f;
		Shader.SetGlobalMatrix("_ShadowCameraVPMatrix", internalDepthMatrix * _projCamera.worldToCameraMatrix);
		Shader.SetGlobalMatrix("_CharShadowMatrix", _projCamera.projectionMatrix * _projCamera.worldToCameraMatrix);
		Shader.SetGlobalVector("_CharShadowClipping", new Vector4(_projCamera.nearClipPlane, _projCamera.farClipPlane, (int)_shadowMapSize, 1.0f / (int)_shadowMapSize));
		Shader.SetGlobalFloat("_CharShadowAmbientAmount", _ambientShadowAmount);
		
		Shader.SetGlobalTexture("_CharShadow", _shadowTex);
		
		RebuildCommandBuffer();
		
		_renderersToDraw.Clear();
	}
	
	private void RebuildCommandBuffer()
	{
		if (_renderBuffer == null)
			return;
		
		_renderBuffer.Clear();
		
		_renderBuffer.SetRenderTarget(_shadowTex, _shadowTex);
		// The whole map is cleared every rebuild, so only renderers queued this frame appear in
		// it.
		_renderBuffer.ClearRenderTarget(true, true, new Color(1,1,1,0));
		for (int i = 0; i < _renderersToDraw.Count; i++)
		{
			var r = _renderersToDraw[i];
			if (r == null)
				continue;
			
			var materials = r.sharedMaterials;
			// One draw per material slot, used as the submesh index, each with the shadow material
			// instead of the renderer's own.
			for (int k = 0; k < materials.Length; k++)
			{
				_renderBuffer.DrawRenderer(r, _material, k);
			}
		}
	}
}

}
