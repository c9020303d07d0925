using System.Collections;
using UnityEngine;

public partial class UIBootScene
{
	/// <summary>
	/// Shows the first item; the prompt may appear once its skip delay has passed.
	/// </summary>
	private void Start()
	{
		this._index = 0;
		this.ShowItem();
	}

	private void ShowItem()
	{
		SequenceItem item = this._sequenceItems[this._index];
		if (item.ToEnable != null)
		{
			item.ToEnable.SetActive(true);
		}
		this._nextSkip = Time.time + item.SkipDelay;
	}

	/// <summary>
	/// Hides the prompt and the item on screen and shows the next one. After the last item the
	/// boot scene is done and the next level loads; the skip timer stays at its maximum, so
	/// Update does nothing more.
	/// </summary>
	private IEnumerator NextItemRoutine()
	{
		this.PressA.gameObject.SetActive(false);
		GameObject current = this._sequenceItems[this._index].ToEnable;
		if (current != null)
		{
			current.SetActive(false);
		}
		this._index++;
		if (this._index >= this._sequenceItems.Count)
		{
			yield return Game.LoadNextLevelAsync();
			yield break;
		}
		this.ShowItem();
	}
}
