using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
	/// <summary>
	/// Switches gravity on or off depending on whether a downward ray within _groundCheckDistance
	/// hits the masked layers.
	/// </summary>
	public class GravityOverGround : MonoBehaviour
	{
		[SerializeField]
		private float _groundCheckDistance = 2f;

		[SerializeField][Tooltip("False: No gravity when near ground. True: Only gravity when near ground.")]
		private bool _gravityOverGround = false;

		[SerializeField]
		private LayerMask _layerMask;

		private GravityModifier _gravityModifier;
		private Rigidbody _rigidbody;

		private void Start()
		{
			_gravityModifier = HelperFunctions.EnsureComponent<GravityModifier>(this);
			_rigidbody = GetComponent<Rigidbody>();
		}

		private void FixedUpdate()
		{
			// When Lucky has this object, don't set the gravity. We don't want to set it when the player has this object since the PlayerLocalizeGravity is
			// responsible for managing the gravity for the player's held object.
			bool isPlayerHoldingObject = PlayerController.Instance && PlayerController.Instance.PickedUpObject && PlayerController.Instance.PickedUpObject.gameObject == this.gameObject;
			if (isPlayerHoldingObject)
			{
				return;
			}

			RaycastHit hitInfo;
			bool isOnGround = UnityEngine.Physics.Raycast(transform.position, Vector3.down, out hitInfo, _groundCheckDistance, _layerMask);

			if (false == _gravityOverGround)
			{
				// No gravity when near ground
				if (isOnGround)
				{
					_gravityModifier.Modifier = 0f;

					if (_rigidbody)
					{
						// Velocity is zeroed together with gravity so the object stops where it is
						// instead of drifting on its remaining momentum.
						_rigidbody.velocity = Vector3.zero;
					}
				}
				else
				{
					_gravityModifier.Modifier = 1f;
				}
			}
			else
			{
				// Only gravity when near ground
				if (isOnGround)
				{
					_gravityModifier.Modifier = 1f;
				}
				else
				{
					// In this mode, leaving the ground's range freezes the object in mid-air.
					_gravityModifier.Modifier = 0f;

					if (_rigidbody)
					{
						_rigidbody.velocity = Vector3.zero;
					}
				}
			}
		}
	}
}
