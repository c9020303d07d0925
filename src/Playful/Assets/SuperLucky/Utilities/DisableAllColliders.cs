/*
 * Turns off every collider on this GameObject and on its children once, when the component starts.
 */
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.Assets.SuperLucky.Utilities
{
	/// <summary>
	/// Simple class to disable all colliders
	/// </summary>
	public class DisableAllColliders : MonoBehaviour
	{
		/// <summary>
		/// Runs only once, so colliders that are added or re-enabled later are left alone.
		/// </summary>
		void Start()
		{
			Collider[] colliders = this.GetComponents<Collider>();
			for(int i = 0; i < colliders.Length; ++i)
			{
				colliders[i].enabled = false;
			}

			colliders = this.GetComponentsInChildren<Collider>();
			for(int i = 0; i < colliders.Length; ++i)
			{
				colliders[i].enabled = false;
			}
		}
	}
}
