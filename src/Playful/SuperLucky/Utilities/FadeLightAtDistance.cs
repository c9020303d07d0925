/*
 * Scales a light's intensity down as the main camera moves away and turns the light off beyond the
 * fade zone. On enable it caches the Light on this GameObject, with its intensity at that moment
 * as full strength, and registers DoFade as repeated delayed work. Disabling invalidates that
 * work, so a later enable registers a new one.
 */
using Playful.SuperLucky;
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.Utilities
{
	/// <summary>
	/// Fade Light At Distance
	/// </summary>
	public class FadeLightAtDistance : MonoBehaviour
	{
		Light _light;
		float _initialIntensity;
		DelayedWorkAction _delayedWork;

		UnityEngine.Camera _camera;
		Transform _transform;

		[SerializeField]
		[Tooltip("Fade start distance set the distance at which the light begins to fade (and enter the fade zone)")]
		float _fadeStartDistance = 50.0f;

		[SerializeField]
		[Tooltip("Fade zone size controls the distance over which the light fades.  If set to zero, the light will instantly turn off.")]
		float _fadeZoneSize = 10.0f;

		/// <summary>
		/// Distance is measured from this GameObject using the camera cached in OnEnable, even for
		/// a light passed in from elsewhere.
		/// </summary>
		public void FadeLightIfNecessary(Light light, float initialIntensity)
		{
			if(light == null)
			{
				return;
			}

			// With a start distance of 0 or less, the light is left untouched.
			if(_fadeStartDistance > 0)
			{
				float distanceScale = GetDistanceIntensityScale();
				if (distanceScale <= 0)
				{
					light.enabled = false;
				}
				else
				{
					// Turns a light that was switched off at long range back on once it re-enters
					// range.
					if (!light.enabled)
						light.enabled = true;
					light.intensity = distanceScale * initialIntensity;
				}


			}
		}

		void DoFade () {

			if (_light != null)
			{
				FadeLightIfNecessary(_light, _initialIntensity);
			}
		}

		void OnEnable()
		{
			if(_light == null)
			{
				_light = GetComponent<Light>();

				if(_light != null)
				{
					_initialIntensity = _light.intensity;
				}
			}

			if (_light != null && _delayedWork == null)
			{
				_delayedWork = new DelayedWorkAction(this, DoFade, null);
				DelayedWork.AddRepeated (_delayedWork, 20);
			}
				
			_camera = UnityEngine.Camera.main;
			_transform = transform;
		}

		void OnDisable()
		{
			if (_delayedWork != null)
			{
				_delayedWork.InvalidateTargetObject();
				_delayedWork = null;
			}
		}

		/// <summary>
		/// Example: a start of 50 and a zone of 10 give full intensity up to 50 and 0 from 60, and
		/// at 55 a scale of 1 - 5 / 10 = 0.5.
		/// </summary>
		float GetDistanceIntensityScale()
		{
			if(_fadeStartDistance <= 0)
			{
				return 1.0f;
			}

			// With no main camera found at enable time the scale is 0, so the light gets disabled.
			if(_camera == null)
			{
				return 0.0f;
			}

			float scale = 0.0f;
			float fadeEndDistance = _fadeStartDistance + _fadeZoneSize;
			float distance = (_camera.transform.position - _transform.position).magnitude;

			if(distance >= fadeEndDistance)
			{
				//fade zone over = 0 intensity
				return 0.0f;
			}
			else if(distance <= _fadeStartDistance || _fadeZoneSize <= 0.0f)
			{
				//direct screen space vicinity = 1 intensity
				return 1.0f;
			}

			//convert to [0, _fadeZoneSIze]
			distance -= _fadeStartDistance;

			//convert from [0, _fadeZoneSize] to [1.0 , 0.0]
			scale = 1.0f - (distance / _fadeZoneSize);

			return scale;
		}
	}
}
