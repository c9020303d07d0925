/*
 * While enabled, supplies the shamrock display's counts: total is the child count, collected the
 * number of children active in the hierarchy.
 */
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
	public class UiShamrockOverride : MonoBehaviour
	{
		private int _prevNumCollected = -1;

		private void OnEnable()
		{
			UiShamrockDisplay.SetCustomOverride(this);
		}

		private void OnDisable()
		{
			UiShamrockDisplay.SetCustomOverride(null);
		}

		public int GetTotal()
		{
			return transform.childCount;
		}

		public int GetCollected()
		{
			int collected = 0;

			foreach (Transform child in transform)
			{
				if (child != null && child.gameObject.activeInHierarchy)
				{
					collected++;
				}
			}

			return collected;
		}

		void Update()
		{
			int collected = GetCollected();

			// Marks the display dirty only when the count changes; the -1 start forces one mark on
			// the first Update.
			if (collected != _prevNumCollected)
			{
				_prevNumCollected = collected;
				UiShamrockDisplay.MarkDirty();
			}
		}
	}
}
