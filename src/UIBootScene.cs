/*
 * Steps through a list of boot-screen items. Each item either advances by itself or waits for the
 * progress key, with a "press" prompt shown while input is awaited. Update does nothing until
 * _nextSkip has passed.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Effects;
using UnityEngine;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Localization;
using Playful.Unity.Debug;
using Playful.Unity.Storage;

public partial class UIBootScene : MonoBehaviour
{
	public ScaleTo PressA;

	[SerializeField] private List<SequenceItem> _sequenceItems = new List<SequenceItem>();

	private int _index;

	private float _nextSkip;

	private void Update()
	{
		// Not yet time to act on the current item.
		if (!(Time.time > this._nextSkip))
		{
			return;
		}
		SequenceItem sequenceItem = this._sequenceItems[this._index];
		// The prompt appears once, and only for items that wait for input.
		if (!this.PressA.gameObject.activeSelf && !sequenceItem.AutoSkip)
		{
			this.PressA.gameObject.SetActive(value: true);
			this.PressA.DoScale();
		}
		if (sequenceItem.AutoSkip || GlobalInputManager.IsProgressKeyDown)
		{
			// Pushes the next check out of reach so Update cannot start the routine twice for the
			// same item.
			this._nextSkip = float.MaxValue;
			base.StartCoroutine(this.NextItemRoutine());
		}
	}

	[System.Serializable]
	private class SequenceItem
	{
		public GameObject ToEnable;

		public float SkipDelay;

		public bool AutoSkip;
	}
}
