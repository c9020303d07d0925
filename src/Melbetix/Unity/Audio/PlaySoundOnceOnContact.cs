/*
 * On the first collision with a non-kinematic rigidbody attached, posts the event here and clears
 * its name, silencing later contacts.
 */
using UnityEngine;

namespace Playful.Unity.Audio
{
	public class PlaySoundOnceOnContact : MonoBehaviour
	{
		public string SFX;
		void OnCollisionEnter (Collision collision)
		{
			if (GetComponent<Rigidbody>() != null && !GetComponent<Rigidbody>().isKinematic)
			if (!string.IsNullOrEmpty(SFX))
			{
				PlayfulAudio.PostEventAt(SFX, transform.position);
				SFX = null;
			}
		}
	}
}
