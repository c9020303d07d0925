/*
 * On start, posts the set event at this position if non-empty, then destroys its object.
 */
namespace Playful.Unity.Audio
{ 
	public class PlaySoundAndDestroySelf : UnityEngine.MonoBehaviour
	{
		public string Sound;

		void Start ()
		{
			if (!string.IsNullOrEmpty(Sound))
				PlayfulAudio.PostEventAt(Sound, transform.position);

			UnityEngine.Object.Destroy (gameObject);
		}
	}
}
