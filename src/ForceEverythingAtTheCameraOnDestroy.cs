using System.Collections;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using Playful.Unity.Physics;
using UnityEngine;

/// <summary>
/// When destroyed while Primed during real gameplay, launches non-kinematic rigidbodies within
/// Radius toward the camera.
/// </summary>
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
			Collider[] array = Physics.OverlapSphere(origin, Radius);
			for (int j = 0; j < array.Length; j++)
			{
				Rigidbody rigidbody = HelperFunctions.FindComponentUpwards<Rigidbody>(array[j]);
				if (!(rigidbody != null) || rigidbody.isKinematic)
				{
					continue;
				}
				// The offset is scaled by Radius, with z forced to 1, then rotated onto the
				// ballistic path. Bodies fan out around it, and speed grows with offset. Example:
				// 1.5 to the side with Radius 3 gives 0.5.
				Vector3 vector = (rigidbody.position - origin) / Radius;
				vector.z = 1f;
				Vector3 vector2 = Ballistics.CalculateLaunchVelocity(array[j].transform.position, eyeCenter, 0f - Physics.gravity.y, 5f, 1000f);
				vector2 = Quaternion.LookRotation(vector2) * vector * vector2.magnitude;
				if (rigidbody != null)
				{
					rigidbody.velocity = vector2;
				}
			}
			yield return new WaitForSeconds(0.01f);
		}
	}

	private void OnDestroy()
	{
		if (GameConfiguration.IsGameReallyRunning && Primed)
		{
			Vector3 vector = CameraMotor.Instance.CameraTransform.position - base.transform.position;
			vector.y = 0f;
			vector.Normalize();
			// StaticCoroutine runs the launch because this object is being destroyed and cannot
			// keep its own coroutine.
			StaticCoroutine.Do(ForceRoutine(base.transform.position, vector));
		}
	}
}
