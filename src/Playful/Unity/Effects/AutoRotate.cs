/*
 * Spins an object each frame by restoring its initial rotation, then rotating by speed × time
 * wrapped to one turn per axis, in local or world space. When on or under a Trinket, each non-zero
 * axis speed is forced to ±360 degrees per second unless that is switched off.
 */
using System;
using Playful.SuperLucky.Gameplay.Trinkets;
using UnityEngine;

namespace Playful.Unity.Effects
{
	public class AutoRotate : MonoBehaviour 
	{
		private const float ForceRotationSpeedForTrinkets = 360.0f;

		[SerializeField][Tooltip("ForceRotationSpeedForTrinkets value overrides this setting for trinkets")]
		private Vector3 _rotationalSpeedDegrees;
		[SerializeField]
		private Space _space = Space.Self;
		[SerializeField]
		private bool _ignoreTrinketNormalizationSpeed;
		
		private Transform _transform;
		private Quaternion _initialRotation;

		private void Awake()
		{
			_transform = transform;
		}

		// Use this for initialization
		private void Start ()
		{
			// Captured once so that Update rebuilds the rotation from it each frame instead of
			// accumulating per-frame steps.
			_initialRotation = _space == Space.Self ? transform.localRotation : transform.rotation;

			if (!_ignoreTrinketNormalizationSpeed)
			{
				var thisTrinket = GetComponent<Trinket>();

				if (thisTrinket == null)
				{
					thisTrinket = HelperFunctions.FindComponentUpwards<Trinket>(this);
				}

				if (thisTrinket != null)
				{
					// Math.Sign keeps only the direction, e.g. (45, 0, -10) becomes (360, 0,
					// -360).
					_rotationalSpeedDegrees = new Vector3(Math.Sign(_rotationalSpeedDegrees.x) * ForceRotationSpeedForTrinkets,
						Math.Sign(_rotationalSpeedDegrees.y) * ForceRotationSpeedForTrinkets,
						Math.Sign(_rotationalSpeedDegrees.z) * ForceRotationSpeedForTrinkets);
				}
			}
		}
		
		// Update is called once per frame
		private void Update ()
		{
			if (_space == Space.Self)
			{
				_transform.localRotation = _initialRotation;
			}
			else
			{
				_transform.rotation = _initialRotation;
			}

			// Time modulo one turn's duration, times speed, gives the current angle: at 90°/s and
			// t=5, 5 % 4 = 1, so 90°.
			float xVal = Time.time % (ForceRotationSpeedForTrinkets / _rotationalSpeedDegrees.x);
			float yVal = Time.time % (ForceRotationSpeedForTrinkets / _rotationalSpeedDegrees.y);
			float zVal = Time.time % (ForceRotationSpeedForTrinkets / _rotationalSpeedDegrees.z);
			
			// A NaN component is treated as no rotation on that axis.
			Vector3 rotRate = new Vector3(float.IsNaN(xVal)? 0.0f : xVal * _rotationalSpeedDegrees.x,
				float.IsNaN(yVal)? 0.0f : yVal * _rotationalSpeedDegrees.y,
				float.IsNaN(zVal)? 0.0f : zVal * _rotationalSpeedDegrees.z);
			
			_transform.Rotate(rotRate, _space);
		}
	}
}
