/*
 * On enable, takes an instanced material from this object's MeshRenderer and sets its maximum
 * glitch offset. It then plays an animated property from the start, writing each progress value
 * into the material's _GlitchTime. If there is no MeshRenderer, the object deactivates itself.
 */
using UnityEngine;
using Playful.SuperLucky.Utilities;

namespace Playful.SuperLucky.Effects {
	public class DigitalSpawnCube : MonoBehaviour {
		[SerializeField] private MeshRenderer _glitchRenderer;
		[SerializeField, Range(0.001f, 100)] private float _glitchMaxOffset;
		[SerializeField] private AnimatedProperty _glitchAnimationCurve;

		private float _glitchStartTime;
		private Material _glitchCubeMaterial;

		private void OnEnable() {
			// This replaces any renderer assigned in the inspector with the one on this object.
			_glitchRenderer = GetComponent<MeshRenderer>();
			if(_glitchRenderer == null) {
				gameObject.SetActive(false);
				enabled = false;
				return;
			}

			_glitchCubeMaterial = MaterialInstanceController.RequestFirstInstancedMaterial(this, _glitchRenderer);
			_glitchCubeMaterial.SetFloat("_GlitchMaxOffset", _glitchMaxOffset);

			_glitchAnimationCurve.SetUpdateMode(AnimatedProperty.UpdateMode.Coroutine);
			_glitchAnimationCurve.SetAction(this, UpdateGlitch);
			// Resetting before PlayForwards makes every enable restart the animation from the
			// beginning.
			_glitchAnimationCurve.Reset();
			_glitchAnimationCurve.PlayForwards();
		}

		private void UpdateGlitch(float progress) {
			_glitchCubeMaterial.SetFloat("_GlitchTime", progress);
		}

	}
}
