using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
	/// <summary>
	/// Keeps a body bobbing near _hoverDistance above the ground by pushing up, then letting it
	/// sink by _varianceDistance before pushing again.
	/// </summary>
	public class HoverOverGround : MonoBehaviour
	{
		[SerializeField]
		private LayerMask _layerMask;

		private Rigidbody _rigidbody;
		private GravityModifier _gravityModifier;

		[SerializeField]
		private float _hoverDistance = 2f;

		[SerializeField]
		private float _hoverForce = 100f;

		[SerializeField]
		private float _varianceDistance = .1f;

		private bool _rising = true;

		private void Start()
		{
			_rigidbody = GetComponent<Rigidbody>();
			if (_rigidbody)
			{
				_rigidbody.useGravity = false;
			}

			_gravityModifier = HelperFunctions.EnsureComponent<GravityModifier>(this);
		}

		private void FixedUpdate()
		{
			if (_rigidbody == null)
			{
				return;
			}

			// When Lucky has this object, don't set the gravity. We don't want to set it when the player has this object since the PlayerLocalizeGravity is
			// responsible for managing the gravity for the player's held object.
			var isPlayerHoldingObject = PlayerController.Instance != null && PlayerController.Instance.PickedUpObject && PlayerController.Instance.PickedUpObject.gameObject == this.gameObject;
			if (isPlayerHoldingObject)
			{
				return;
			}

			RaycastHit hitInfo;
			bool isOnGround = UnityEngine.Physics.Raycast(transform.position, Vector3.down, out hitInfo, _hoverDistance, _layerMask);

			if (isOnGround)
			{
				// Near the ground, gravity is reduced to 5 percent so the upward push dominates.
				_gravityModifier.Modifier = .05f;
			}
			else
			{
				_gravityModifier.Modifier = 1f;
			}

			if (isOnGround && _rising)
			{
				_rigidbody.AddForce(Vector3.up * _hoverForce, ForceMode.Acceleration);
			}
			else if (isOnGround && !_rising)
			{
				// Example: with distance 2 and variance 0.1, rising resumes once the ground is 1.9
				// or closer.
				if (hitInfo.distance <= _hoverDistance - _varianceDistance)
				{
					_rising = true;
				}
			}
			else
			{
				// Leaving the ray's range stops the push, so the body falls back under full
				// gravity.
				_rising = false;
			}
		}
	}
}
