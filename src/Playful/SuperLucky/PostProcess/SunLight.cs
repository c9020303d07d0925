using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.PostProcess {
	[ExecuteInEditMode]
	[RequireComponent(typeof(Light))]
	public class SunLight : MonoBehaviour {
		// variables
		public static SunLight Instance;
		public Light Light;

		#region unity functions

		private void Awake() {
			if(!enabled){
				return;
			}

			// In edit mode a second sun stays enabled but is never registered and its Light is not
			// cached.
			if (Instance != this && Instance != null && Instance.isActiveAndEnabled){
				DebugPlayful.LogError("There is already a SunLight object in the scene");
				if(Application.isPlaying){
					// too many sun lights; we'll pretend you only made one
					enabled = false;
				}
			} else {
				// all is well; we'll set the instance of this in the scene
				Instance = this;
				Light = gameObject.GetComponent<Light>();
			}
		}

		#endregion

		/// <summary>
		/// This will disable the current SunLight, enable another SunLight object in the scene and treat it as the Sun Light in the scene
		/// </summary>
		public void SwapInstance(SunLight newInstance){
			// disable the old one
			if(Instance != null){
				// Light is assigned below, so newInstance has its Light even if its own Awake skipped it.
				Instance.enabled = false;
			}

			// swap out the instance
			Instance = newInstance;
			Instance.Light = Instance.GetComponent<Light>();

			// enable the new one
			Instance.enabled = true;
		}
	}
}
