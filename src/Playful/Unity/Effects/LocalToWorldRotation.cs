using UnityEngine;

namespace Playful.Unity.Effects
{
	/// <summary>
	/// Keeps the start local rotation as a world rotation every frame, so parent rotation does not
	/// carry over to this object.
	/// </summary>
	public class LocalToWorldRotation : MonoBehaviour 
	{
		private Quaternion _localRotation;

		// Use this for initialization
		private void Start ()
		{
			_localRotation = transform.localRotation;
		}
		
		// Update is called once per frame
		private void Update ()
		{
			transform.rotation = _localRotation;
		}
	}
}
