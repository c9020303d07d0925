/*
 * At startup, adds the chosen position and rotation freezes to a rigidbody, then a coroutine
 * clears all its constraints after a set time. With no rigidbody assigned, it does nothing at all.
 */
using System.Collections;
using UnityEngine;


namespace Playful.SuperLucky.Utilities {

public class LockPositionForTime : MonoBehaviour
{
	[SerializeField] public Rigidbody BodyToLock;
	[SerializeField] public float TimeToLock = 1f;

	[SerializeField] public bool LockPositionX = true;
	[SerializeField] public bool LockPositionY = true;
	[SerializeField] public bool LockPositionZ = true;

	[SerializeField] public bool LockRotationX = false;
	[SerializeField] public bool LockRotationY = false;
	[SerializeField] public bool LockRotationZ = false;

	void Start()
	{
		if ( BodyToLock == null )
		{
			return;
		}

		if ( LockPositionX )
		{
			// The flags are ORed in, so constraints the body already had are kept until the
			// unlock.
			BodyToLock.constraints |= RigidbodyConstraints.FreezePositionX;
		}
		if ( LockPositionY )
		{
			BodyToLock.constraints |= RigidbodyConstraints.FreezePositionY;
		}
		if ( LockPositionZ )
		{
			BodyToLock.constraints |= RigidbodyConstraints.FreezePositionZ;
		}

		if ( LockRotationX )
		{
			BodyToLock.constraints |= RigidbodyConstraints.FreezeRotationX;
		}
		if ( LockRotationY )
		{
			BodyToLock.constraints |= RigidbodyConstraints.FreezeRotationY;
		}
		if ( LockRotationZ )
		{
			BodyToLock.constraints |= RigidbodyConstraints.FreezeRotationZ;
		}

		StartCoroutine( WaitToUnlock() );
	}

	IEnumerator WaitToUnlock()
	{
		yield return new WaitForSeconds( TimeToLock );
		// This assigns None rather than removing only the added flags, so constraints set before
		// Start or during the wait are cleared too.
		BodyToLock.constraints = RigidbodyConstraints.None;
	}

}  // class LockPositionForTime
}  // namespace
