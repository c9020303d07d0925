/*
 * Rotates the object by a degrees-per-second rate scaled by frame time, in local or world space.
 */
using UnityEngine;

namespace Playful.Unity.Effects
{
	public class AutoRotateDeltaTime : MonoBehaviour 
	{
		[SerializeField] private Vector3 _rotationalSpeedDegrees;
		[SerializeField] private Space _space = Space.Self;

		private Transform _transform;

		private void Awake()
		{
			_transform = transform;
		}

		private void Update ()
		{
			_transform.Rotate(_rotationalSpeedDegrees * Time.deltaTime, _space);
		}
	}
}
