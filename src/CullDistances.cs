/*
 * Copies the named layer distances into a per-layer table in Awake. When all scenes finish
 * loading, a coroutine waits for the camera motor to be ready, then gives that table to every
 * camera found and turns on spherical culling. The stored routine handle keeps a repeated load
 * event from starting a second, overlapping pass.
 */
using System.Collections;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using Playful.Unity.Config;
using UnityEngine;

/// <summary>
/// Applies per-layer cull distances to every camera once all scenes are loaded.
/// </summary>
public class CullDistances : MonoBehaviour {
	[System.Serializable]
	public class LayerDistance {
		public string LayerName;
		public float Distance;
	}

	public LayerDistance[] DistanceList;

	private Coroutine _updateCamerasRoutine;
	/// <summary>
	/// Indexed by layer number. Slots left at zero make Unity cull that layer at the camera's far
	/// plane.
	/// </summary>
	private float[] _distances = new float[32];

	private bool CanRun() {
		return !ConfigUtility.IsBoolSet("enableVisibilityChecks");
	}

	void Awake() {
		GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;

		foreach(var layerDistance in DistanceList) {
			int layer = LayerMask.NameToLayer(layerDistance.LayerName);
			// NameToLayer returns -1 for an unknown name, so a misspelled entry is skipped rather
			// than indexing out of range.
			if(layer < 0 || layer >= _distances.Length) {
				continue;
			}
			_distances[layer] = layerDistance.Distance;
		}
	}

	void OnDestroy() {
		GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
	}

	void OnAllScenesLoaded() {
		if(_updateCamerasRoutine != null) {
			return;
		}
		_updateCamerasRoutine = StartCoroutine(UpdateCameras());
	}

	IEnumerator UpdateCameras() {
		// Wait until the camera system is ready
		while(CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo) {
			yield return null;
		}

		var cameras = FindObjectsOfType<UnityEngine.Camera>();
		if(cameras.Length > 0) {
			for(int i = 0; i < cameras.Length; ++i) {
				cameras[i].layerCullSpherical = true;
				cameras[i].layerCullDistances = _distances;
			}
		}
		_updateCamerasRoutine = null;
	}
}
