/*
 * Each frame sends this object's position to the foliage manager as either a wave or a constant
 * push; constant pushes also carry the frame's movement as velocity. A lifetime of -1 or less
 * means the object lives forever. Otherwise intensity follows a curve over the lifetime and the
 * object destroys itself once the lifetime runs out.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects {
	public class FoliageInteraction : MonoBehaviour {
		public bool IsWave = false;
		public float WaveSpeed = 5.0f;
		public float WaveFrequency = 3.0f;
		public float Size = 2.0f;
		public float Intensity = 1.0f;

		private float _startTime;

		[SerializeField] private float _lifeTime = -1f;
		[SerializeField] private AnimationCurve _intensityAnim;

		private float _currentLife;

		private Vector3 _lastPos = Vector3.zero;

		private void Start() {
			// The start time is fixed once, so a wave keeps the same phase origin on every
			// submission.
			_startTime = Time.time;
			_lastPos = transform.position;
		}

		private void Update() {

			float intensity = Intensity;

			// Velocity is the movement over one frame, not per second, so it depends on frame
			// rate.
			Vector3 velocity = transform.position - _lastPos;
			_lastPos = transform.position;

			if (_lifeTime > -1) {
				_currentLife += Time.deltaTime;
				if(_currentLife > _lifeTime) {
					// Destroy takes effect at the end of the frame, so this frame's push is still
					// sent.
					Destroy(gameObject);
				}
				float iPercent = Mathf.Clamp01(_currentLife / _lifeTime);
				intensity *= _intensityAnim.Evaluate(iPercent);
			}

			if(FoliageInteractionManager.Instance != null) {
				if(IsWave) {
					FoliageInteractionManager.Instance.AddPushWave(transform.position, Size, intensity, WaveSpeed, WaveFrequency, _startTime);
				} else {
					FoliageInteractionManager.Instance.AddPushConstant(transform.position, Size, intensity, velocity);
				}
			}
		}

	}
}
