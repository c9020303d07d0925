using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.Utility
{
	/// <summary>
	/// Class to automatically un-parent a GameObject in Awake or Start
	/// </summary>
	public class AutoUnparent : MonoBehaviour
	{
		enum AutoUnparentTime
		{
			Awake,
			Start
		}

		[SerializeField]
		AutoUnparentTime _autoUnparentTime = AutoUnparentTime.Start;

		void Awake()
		{
			// Unparenting in Awake happens before any Start runs, so other objects see the
			// detached transform from their first Start.
			if(_autoUnparentTime == AutoUnparentTime.Awake)
			{
				transform.parent = null;
			}
		}

		void Start()
		{
			if(_autoUnparentTime == AutoUnparentTime.Start)
			{
				transform.parent = null;
			}
		}
	}
}
