/*
 * Keeps every Trinket under _trinketParent disabled until the player's trigger enters this
 * object's trigger collider, then enables them, and disables them again when it leaves. Start
 * collects the trinkets once, so trinkets added under the parent later are not affected. Without a
 * parent, the array stays empty and the trigger handlers do nothing.
 */
using Playful.SuperLucky.Effects;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Trinkets
{
	public class EnableTrinketCollection : MonoBehaviour
	{
		[SerializeField]
		[HeaderAttribute("Place empty object that has all the trinkets as children here")]
		private GameObject _trinketParent;
		/// <summary>
		/// Starts as an empty array rather than null, so the loops below run zero times when no
		/// parent is set.
		/// </summary>
		private Trinket[] _trinkets = new Trinket[0];

		void Start()
		{
			if (_trinketParent != null)
			{
				_trinkets = _trinketParent.GetComponentsInChildren<Trinket>();
			}

			for (int i = 0; i < _trinkets.Length; i++)
			{
				// A trinket destroyed after Start compares equal to null under Unity's overloaded
				// check and is skipped.
				if (_trinkets[i] == null)
				{
					continue;
				}
				var t = _trinkets[i];
				if (t != null)
				{
					_trinkets[i].enabled = false;
				}
			}
		}

		private void OnTriggerEnter(Collider hitCollider)
		{
			if (TriggerOnPlayerTrigger.IsPlayerTrigger(hitCollider))
			{
				for (int i = 0; i < _trinkets.Length; i++)
				{
					if (_trinkets[i] == null)
					{
						continue;
					}
					var t = _trinkets[i];
					if (t != null)
					{
						_trinkets[i].enabled = true;
					}
				}
			}
		}

		private void OnTriggerExit(Collider hitCollider)
		{
			if (TriggerOnPlayerTrigger.IsPlayerTrigger(hitCollider))
			{
				for (int i = 0; i < _trinkets.Length; i++)
				{
					if (_trinkets[i] == null)
					{
						continue;
					}
					var t = _trinkets[i];
					if (t != null)
					{
						_trinkets[i].enabled = false;
					}
				}
			}
		}
	}
}
