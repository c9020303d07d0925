/*
 * When the shared trigger named by BallTrigger fires, every direct child becomes a dynamic
 * rigidbody under gravity. Each child can optionally be pushed along this object's forward axis
 * with random spin, then scale out and be destroyed.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
	public class BallTarget : MonoBehaviour
	{
		[SharedTrigger(VisualLinkType.Trigger)]
		public string BallTrigger;

		void Start()
		{
			SharedTrigger.Listen(this, OnBallTrigger, BallTrigger);
		}

		void Update()
		{

		}

		/// <summary>
		/// Used for both the linear impulse and the random torque.
		/// </summary>
		public float impulseStrength = 7;
		public bool fireImpulse = true;
		public bool shouldCleanup = true;
		public float delayBeforeCleanup = 1.5f;

		private void OnBallTrigger()
		{
			foreach (Transform piece in this.transform) //We look for each child of the object
			{
				// Each direct child is expected to carry a Rigidbody; grandchildren are not
				// visited.
				Rigidbody rb = piece.GetComponent<Rigidbody>(); //We pick up the RigidBody

				rb.isKinematic = false;
				rb.detectCollisions = true;
				rb.useGravity = true;
				rb.WakeUp();

				if (fireImpulse)
				{
					rb.AddForce(transform.forward * impulseStrength, ForceMode.Impulse); //And add a force to make it move.
					rb.AddTorque(Random.onUnitSphere * impulseStrength, ForceMode.Impulse);
				}

				if (shouldCleanup)
				{
					// Each piece gets its own SelfDestruct, so it disappears delayBeforeCleanup
					// seconds after being released.
					SelfDestruct destroyer = piece.gameObject.AddComponent<SelfDestruct>();
					destroyer.Delay = this.delayBeforeCleanup;
					destroyer.ScaleOut = true;

				}
			}
		}
	}
}
