/*
 * Pushes rigidbodies apart from each other. Every enabled Repulser is kept in one static list.
 * Each physics step, a non-kinematic body sums unit directions away from every other Repulser that
 * shares a mask bit and lies within _fieldDecayEndDistance, weighted by a linear falloff. The sum
 * is scaled by intensity and step time, then added to position, velocity or both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
	public class Repulser : MonoBehaviour
	{
		[SerializeField]
		private bool _shouldRepulsePosition;

		[SerializeField]
		private bool _shouldRepulseVelocity;

		[SerializeField]
		private LayerMask _repulseMask = ~0;

		private Rigidbody _body;

		[SerializeField]
		private float _repulseIntensity = 10;

		[SerializeField]
		private float _fieldDecayBeginDistance = 2f;

		[SerializeField]
		private float _fieldDecayEndDistance = 5f; // Sqaured internally, hence the 'Distance' instead of 'Radius'

		/// <summary>
		/// Shared by all instances; OnEnable adds each instance once and OnDisable removes it.
		/// </summary>
		private static List<Repulser> _allRepulsers = new List<Repulser>();

		private void Start()
		{
			_body = GetComponent<Rigidbody>();
		}

		private void OnEnable()
		{
			if (!_allRepulsers.Contains(this))
			{
				_allRepulsers.Add(this);
			}
		}

		private void OnDisable()
		{
			_allRepulsers.Remove(this);
		}

		private void FixedUpdate()
		{
			if (_body == null || _body.isKinematic)
			{
				return;
			}

			if (!_shouldRepulsePosition && !_shouldRepulseVelocity)
			{
				// We want to skip the computation. No point in calculating stuff we don't want!
				return;
			}

			var sumDirection = Vector3.zero;
			Vector3 position = transform.position;
			float maxDistanceSqr = _fieldDecayEndDistance * _fieldDecayEndDistance;
			for (int otherIndex = 0; otherIndex < _allRepulsers.Count; otherIndex++)
			{
				Repulser other = _allRepulsers[otherIndex];
				if (other == null || other == this)
				{
					continue;
				}

				// Two repulsers interact only if their masks share at least one bit.
				if ((other._repulseMask.value & _repulseMask.value) == 0)
				{
					continue;
				}

				Vector3 dir = position - other.transform.position;
				float distSqr = dir.sqrMagnitude;
				// Coincident bodies are skipped, which keeps the normalising division below from
				// dividing by zero.
				if (distSqr > maxDistanceSqr || distSqr <= 0f)
				{
					continue;
				}

				float dist = Mathf.Sqrt(distSqr);

				dir /= dist;

				// With begin 2 and end 5, a distance of 3.5 gives 0.5 and a distance of 5 gives 0.
				// Inside the begin distance the strength exceeds 1; for example, a distance of 1
				// gives about 1.33.
				float strength = 1f - ((dist - _fieldDecayBeginDistance) / (_fieldDecayEndDistance - _fieldDecayBeginDistance));

				dir *= strength;

				sumDirection += dir;
			}

			if (sumDirection.sqrMagnitude <= 0)
			{
				return;
			}

			// Converts the summed push into a per-step amount, so the effect per second does not
			// depend on the physics rate.
			sumDirection *= _repulseIntensity * Time.deltaTime;

			if (_shouldRepulsePosition)
			{
				_body.MovePosition(_body.position + sumDirection);
			}

			if (_shouldRepulseVelocity)
			{
				_body.velocity += sumDirection;
			}
		}
	}
}
