/*
 * Each frame advances a timer, turns it into a 0 to 1 progress value and uses curves to drive
 * local rotation, position and scale on top of the transform saved at Start. Rotation and movement
 * can each be switched off, but scale is always written.
 */
using UnityEngine;
using Playful.SuperLucky.Utilities;

namespace Playful.SuperLucky.Effects {
	public class CoinCollectAnimate : MonoBehaviour {
		[SerializeField] private float _lifeTime = 1.0f;
		[SerializeField] private Vector3 _rotateAmount = Vector3.zero;
		[SerializeField] private AnimationCurve _rotateAnim;
		[SerializeField] private bool _ignoreRotate;

		[SerializeField] private Vector3 _moveVector = Vector3.zero;
		[SerializeField] private AnimationCurve _moveAnim;
		[SerializeField] private bool _ignoreMove;

		[SerializeField] private float _scaleAmount = 1.0f;
		[SerializeField] private AnimationCurve _scaleAnim;

		[SerializeField] private bool _loop;

		private float _currentLife;
		
		private Quaternion _initialRotation;
		private Vector3 _initialPosition;
		private Vector3 _initialScale;

		private void Start() {
			_initialRotation = transform.localRotation;
			_initialPosition = transform.localPosition;
			_initialScale = transform.localScale;
		}

		private void Update() {
			_currentLife += Time.deltaTime;
			// With looping on, one lifetime is taken off once the timer passes it, e.g. lifetime
			// 1.0 and timer 1.02 gives 0.02. Without looping, progress stays clamped at 1 and the
			// final pose holds.
			if(_loop && _currentLife > _lifeTime) {
				_currentLife -= _lifeTime;
			}
			
			float iPercent = Mathf.Clamp01(_currentLife / _lifeTime);

			// _rotateAmount counts full turns: (0,1,0) with a curve value of 0.5 gives 180 degrees
			// about Y.
			Vector3 carouselSpin = _rotateAmount * 360 * _rotateAnim.Evaluate(iPercent);
			Vector3 coinMove = _moveVector * _moveAnim.Evaluate(iPercent);
			Vector3 coinScale = _initialScale * _scaleAmount * _scaleAnim.Evaluate(iPercent);

			if(!_ignoreRotate) {
				// The spin is applied on top of the starting rotation rather than replacing it.
				transform.localRotation = Quaternion.Euler(carouselSpin) * _initialRotation;
			}
			if(!_ignoreMove) {
				transform.localPosition = _initialPosition + coinMove;
			}
			// Scale is relative to the initial scale, so a curve value of 0 collapses the object.
			transform.localScale = coinScale;
		}
	}
}
