using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using DebugPlayful							= Playful.Unity.Debug.DebugPlayful;
namespace Playful.SuperLucky.Global
{
	[ExecuteInEditMode]
	public class BiomeSettings : MonoBehaviour
	{	
		public static BiomeSettings Instance;

		#region Serialized Members

		[SerializeField] private Material _skyBox;
			
		[Tooltip("Should this biome be treated like a dark environment? Some light projectors may be enabled in this case, etc.")]
		public bool IsDarkEnvironment;


		[UnityEngine.Header( "Gradient Lighting Settings" )]
		[Tooltip("On Awake in the Editor, overrides active scene lighting settings to match")]
		[SerializeField] private bool _useGradientSettings;
		[SerializeField, HideInInspector] private Color _gradientSky;
		[SerializeField, HideInInspector] private Color _gradientEquator;
		[SerializeField, HideInInspector] private Color _gradientGround;

		// for enabling / disabling cameras on load
		[SerializeField] private List< MonoBehaviour > _additionalComponentsToAddToCamera;

		#endregion Serialized Members

		#region Lifecycle

		private void Awake()
		{
			if (Instance != null)
			{
				DebugPlayful.LogError("Multiple BiomeSettings detected when there should only be one, the former will be ignored");
			}
			Instance = this;
#if UNITY_EDITOR
			ApplySettingsToScene();
#endif

			GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
		}
		
		private void OnDestroy()
		{
			GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
		}

		private void OnValidate()
		{
		}

		private void OnDisable()
		{
			Instance = null;
		}
		
		#endregion Lifecycle

		#region Inspector Functions
		
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private void ApplySettingsToScene()
		{
		}

		#endregion Inspector Functions

		#region Utility

		private void OnAllScenesLoaded()
		{
			if (_additionalComponentsToAddToCamera == null)
			{
				return;
			}
			
			if (Camera.CameraManager.Instance == null || Camera.CameraManager.Instance.FlatScreenCamera == null)
			{
				return;
			}
			for (int i = 0; i < _additionalComponentsToAddToCamera.Count; i++)
			{
				if (_additionalComponentsToAddToCamera[i] == null)
				{
					DebugPlayful.LogError(this + " has null camera components");
					continue;
				}
				_additionalComponentsToAddToCamera[i].enabled = false;
				MonoBehaviour newCameraComponent = HelperFunctions.CopyComponentFieldsOnly
					(_additionalComponentsToAddToCamera[i], Camera.CameraManager.Instance.FlatScreenCamera) as MonoBehaviour;
				if (newCameraComponent == null)
				{
					DebugPlayful.LogError("BioSettings failed to create a new camera component");
					continue;
				}
				newCameraComponent.enabled = true;
			}
		}

		#endregion Utility
	}
}
