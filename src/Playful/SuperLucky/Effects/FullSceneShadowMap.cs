/*
 * Renders one orthographic depth map of lightmapped, shadow-casting meshes from a directional
 * light's view and exposes it, with matching matrices, as shader globals. Start gathers renderers,
 * builds the depth texture and a disabled projection camera fitted to a box, and attaches a
 * command buffer to the main camera. Once that buffer has run and bound _FullSceneShadow,
 * LateUpdate detaches it, so the map is drawn a single time. Light colour, darkness and bias
 * globals are pushed from OnValidate and LateUpdate.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;
using System;
using Playful.SuperLucky.Camera;

namespace Playful.SuperLucky.Effects
{
	public class FullSceneShadowMap : MonoBehaviour
	{	
		[SerializeField] Light 			_shadowCastingLight;
		[SerializeField] BoxCollider	_shadowMapWorldBounds;

		[Range(0.0f, 1.0f)] [SerializeField] float	_shadowDarkness;
		[Range(0.0f, 0.01f)][SerializeField] float 	_shadowDepthBias = 0.001f;

        Material _shadowCasterMaterial;
		RenderTexture 				_shadowTex;
		RenderTargetIdentifier		_shadowBufferRTI;
		UnityEngine.Camera			_mainCamera, _projCamera;
		CommandBuffer 				_renderBuffer;
		List<MeshRenderer> 			_shadowCastingRenderers;

		int 						_shadowMapSize = 1024;

		CameraEvent 				_queue = CameraEvent.BeforeForwardOpaque;

		void OnValidate()
		{
			if (_shadowCastingLight == null)
			{
				return;
			}

			Light light = _shadowCastingLight.GetComponent<Light>();

			if (light != null)
			{
				Shader.SetGlobalVector("_GrassDirectionalLightColor", light.color * light.intensity);
				Shader.SetGlobalFloat("_ShadowDarkness", _shadowDarkness);
				Shader.SetGlobalFloat("_FullSceneShadowDepthBias", _shadowDepthBias);
			}
		}

		IEnumerator Start()
		{
			if(Application.isPlaying)
			{
				// In play mode, wait frame by frame until the camera motor exists and is ready;
				// Camera.main is used further down.
				while(CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo)
				{
					yield return null;
				}
			}

			MeshRenderer[] meshRenderers = UnityEngine.Object.FindObjectsOfType<MeshRenderer>();
			
			// A missing light, missing bounds or no renderers turns the effect off and clears the
			// grass light keyword.
			if(_shadowCastingLight == null || _shadowMapWorldBounds == null || meshRenderers == null || meshRenderers.Length == 0)
			{				
				Shader.DisableKeyword("GRASS_DIR_LIGHT");
				enabled = false;
				yield break;
			}

			// support grass directional light
			Shader.EnableKeyword("GRASS_DIR_LIGHT");

			Shader.SetGlobalVector("_GrassDirectionalLight", -_shadowCastingLight.transform.forward);

			_shadowCastingRenderers = new List<MeshRenderer>();
			for (int i = 0; i < meshRenderers.Length; i++)
			{
				MeshRenderer currRenderer = meshRenderers[i];
				// Only enabled, shadow-casting renderers that have a lightmap index, which is
				// baked geometry, are drawn into the depth map.
				if (currRenderer == null ||
					!currRenderer.enabled ||
					currRenderer.shadowCastingMode == ShadowCastingMode.Off ||
					currRenderer.gameObject == null ||
					currRenderer.lightmapIndex == -1)
				{
					continue;
				}

				_shadowCastingRenderers.Add(currRenderer);
			}

			Shader s = Shader.Find("Hidden/FullSceneCustomShadow");
			_shadowCasterMaterial = new Material(s);

			_shadowCasterMaterial.hideFlags = HideFlags.HideAndDontSave;

			_shadowTex = new RenderTexture(_shadowMapSize, _shadowMapSize, 16, RenderTextureFormat.Depth, RenderTextureReadWrite.Linear);
			_shadowTex.useMipMap = false;
			_shadowTex.filterMode = FilterMode.Point;
			_shadowTex.Create();

			_shadowBufferRTI = new RenderTargetIdentifier(_shadowTex);
			// r is half the box diagonal, which encloses the box from any light angle: a 10×10×10
			// box gives r ≈ 8.66, so the camera sits 8.66 behind the centre with a far plane of
			// about 17.32 and a view 17.32 wide.
			float r = _shadowMapWorldBounds.size.magnitude * 0.5f;

			_projCamera = gameObject.AddComponent<UnityEngine.Camera>();
			_projCamera.enabled = false;
			_projCamera.orthographic = true;
			_projCamera.nearClipPlane = 1f;
			_projCamera.farClipPlane = r * 2f;
			_projCamera.allowMSAA = false;
			_projCamera.targetTexture = _shadowTex;
			_projCamera.transform.rotation = _shadowCastingLight.transform.rotation;
			_projCamera.transform.position = HelperFunctions.GetCenter(_shadowMapWorldBounds) - _projCamera.transform.forward * r;

			_projCamera.orthographicSize = r;
			
			AllocateRenderBuffer();
	       	RebuildCommandBuffer();
	       	_mainCamera = UnityEngine.Camera.main;
	       	_mainCamera.AddCommandBuffer(_queue, _renderBuffer);

			// The 180° X rotation negates the projection's y and z rows; the loop then sets the z
			// row to half z plus half w, so clip depth −w..w becomes 0..w, which is 0..1 after the
			// divide.
			Matrix4x4 xform = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(new Vector3(-180,0,0)), Vector3.one)
                *_projCamera.projectionMatrix;

			for (int i = 0; i < 4; i++)
			{
				xform[2, i] = (xform[2, i] * 0.5f) + (xform[3, i] * 0.5f);
			}

            Shader.SetGlobalMatrix("_FullSceneShadowCameraVPMatrix", xform * _projCamera.worldToCameraMatrix);
			Shader.SetGlobalMatrix("_FullSceneShadowReceiverMatrix", _projCamera.projectionMatrix * _projCamera.worldToCameraMatrix);
		}

		void AllocateRenderBuffer()
		{
			if(_renderBuffer == null )
			{
				_renderBuffer = new CommandBuffer();
			    _renderBuffer.name = "Full Scene Shadow Depth Rendering";
			}
		}

		void DeallocateRenderBuffer()
		{
			if( _renderBuffer != null)
			{
		       	if(_mainCamera != null)
		       	{
		       		_mainCamera.RemoveCommandBuffer(_queue, _renderBuffer);
		       	}
				_renderBuffer = null;
			}

			if (_shadowCastingRenderers != null)
			{
				_shadowCastingRenderers.Clear();
			}
		}

	    void OnDestroy()
	    {
	    	DeallocateRenderBuffer();
	    }

	    void LateUpdate()
	    {
	    	// After the buffer has run and bound _FullSceneShadow to this texture, it is detached
	    	// and nulled, so this branch runs once.
	    	if(_renderBuffer != null && Shader.GetGlobalTexture("_FullSceneShadow") == _shadowTex)
	    	{
	    		DeallocateRenderBuffer();
	    	}

			Light light = _shadowCastingLight.GetComponent<Light>();
			Shader.SetGlobalVector("_GrassDirectionalLightColor", light.color * light.intensity);
			Shader.SetGlobalFloat("_ShadowDarkness", _shadowDarkness);
			Shader.SetGlobalFloat("_FullSceneShadowDepthBias", _shadowDepthBias);
	    }

		/// <summary>
		/// Binds the depth texture, clears it, draws each submesh of every kept renderer with the
		/// caster material, then binds the texture globally; needs the renderer list and target
		/// from Start.
		/// </summary>
		void RebuildCommandBuffer()
		{
			_renderBuffer.Clear();
		    _renderBuffer.SetRenderTarget(_shadowBufferRTI, _shadowBufferRTI);
		    _renderBuffer.ClearRenderTarget(true, true, new Color(1,1,1,0)); // color initialized to max (white)
		    for (int i = 0; i < _shadowCastingRenderers.Count; i++)
		    {
		    	MeshRenderer mesh = _shadowCastingRenderers[i];
		    	for (int m = 0; m < mesh.sharedMaterials.Length; m++)
		    	{
		    		_renderBuffer.DrawRenderer(_shadowCastingRenderers[i], _shadowCasterMaterial, m);
		    	}
		    }
		    _renderBuffer.SetGlobalTexture("_FullSceneShadow", _shadowTex);
		}
	}
}
