/*
 * Keyboard debug hooks that play or stop particle emitters from an inspector-assigned array: Q
 * plays the first, W the second, and S stops them all.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects {
	public class DebugVfxController : MonoBehaviour {
		public ParticleSystem[] emitters;

		public void EmitParticle(int emitterIndex) {
			// Out-of-range indices are ignored, so a key with no matching emitter does nothing.
			if(emitterIndex >= 0 && emitterIndex < emitters.Length) {
				emitters[emitterIndex].Play();
			}
		}

		public void StopParticle(int emitterIndex) {
			if(emitterIndex >= 0 && emitterIndex < emitters.Length) {
				emitters[emitterIndex].Stop();
			}
		}

		public void StopAllParticles() {
			for(int i = 0; i < emitters.Length; ++i) {
				emitters[i].Stop();
			}
		}

		private void Update () {
			if(UnityEngine.Input.GetKeyDown(KeyCode.Q)) {
				EmitParticle(0);
			}
			if(UnityEngine.Input.GetKeyDown(KeyCode.W)) {
				EmitParticle(1);
			}
			if(UnityEngine.Input.GetKeyDown(KeyCode.S)) {
				StopAllParticles();
			}
		}
	}
}
