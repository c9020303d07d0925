/*
 * When a primed object is destroyed while the game is really running, launches nearby
 * non-kinematic rigidbodies toward the camera, in three passes 0.01 s apart that each re-query
 * colliders within Radius of the destroyed object's position.
 */
using System.Collections;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using Playful.Unity.Physics;
using UnityEngine;

public class ForceEverythingAtTheCameraOnDestroy : MonoBehaviour
{
	public bool Primed;
	public float Force = 10f;
	public float Radius = 3f;
	public void Prime()
	{
		Primed = true;
	}

	private IEnumerator ForceRoutine(Vector3 origin, Vector3 forceDirection)
	{
		Vector3 eyeCenter = CameraMotor.Instance.CameraTransform.position;
		for (int i = 0; i < 3; i++)
		{
			Collider[] colliders = Physics.OverlapSphere(origin, Radius);
			for (int j = 0; j < colliders.Length; j++)
			{
				Rigidbody rigidbody = HelperFunctions.FindComponentUpwards<Rigidbody>(colliders[j]);
				if (!(rigidbody != null) || rigidbody.isKinematic)
				{
					continue;
				}
				// Offset from the origin scaled by Radius, with z forced to 1, then turned into
				// the launch frame; a body at the origin keeps the ballistic velocity unchanged.
				Vector3 spread = (rigidbody.position - origin) / Radius;
				spread.z = 1f;
				Vector3 launchVelocity = Ballistics.CalculateLaunchVelocity(colliders[j].transform.position, eyeCenter, 0f - Physics.gravity.y, 5f, 1000f);
				launchVelocity = Quaternion.LookRotation(launchVelocity) * spread * launchVelocity.magnitude;
				if (rigidbody != null)
				{
					rigidbody.velocity = launchVelocity;
				}
			}
			yield return new WaitForSeconds(0.01f);
		}
	}

	private void OnDestroy()
	{
		if (GameConfiguration.IsGameReallyRunning && Primed)
		{
			Vector3 toCamera = CameraMotor.Instance.CameraTransform.position - base.transform.position;
			toCamera.y = 0f;
			toCamera.Normalize();
			// Handed to StaticCoroutine because coroutines started on this object stop when it is
			// destroyed.
			StaticCoroutine.Do(ForceRoutine(base.transform.position, toCamera));
		}
	}
}
