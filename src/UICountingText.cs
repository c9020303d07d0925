/*
 * Animates a number on a TextMeshPro from a start value to an end value, with an optional prefix.
 * CountTo cancels any running tween and starts a new one. The tween's callback rounds the
 * interpolated value and writes it. DoneCounting is true when there is no tween or it has
 * finished.
 */
using System;
using TMPro;
using UnityEngine;
using Playful.Unity.Debug;
using Playful.Unity.Audio;

public class UICountingText : MonoBehaviour
{
	public string Prefix;

	public TextMeshPro Text;

	private GenericTween.TweenInstance _tween;

	public bool DoneCounting
	{
		get
		{
			return this._tween == null || this._tween.IsComplete;
		}
	}

	public int StartNumber { get; private set; }

	public int EndNumber { get; private set; }

	private void DoCount(float progress)
	{
		// Counting 0 to 10 at progress 0.25 gives 2.5, which Mathf.RoundToInt rounds to 2.
		this.SetCount(Mathf.RoundToInt(Mathf.Lerp((float)this.StartNumber, (float)this.EndNumber, progress)));
	
	}
	
	public void CountTo(int startNumber, int endNumber, float duration)
	{
		this.StartNumber = startNumber;
		this.EndNumber = endNumber;
		if (this._tween != null)
		{
			this._tween.IsCanceled = true;
		}
		this._tween = GenericTween.Create(this, this.DoCount, duration);
	}

	public void CountTo(int endNumber, float duration)
	{
		this.CountTo(0, endNumber, duration);
	}


	public void SetCount(int currentNumber)
	{
		if (this.Text != null)
		{
			if (!String.IsNullOrEmpty(this.Prefix))
			{
				this.Text.text = this.Prefix + currentNumber;
			}
			else
			{
				this.Text.text = currentNumber.ToString();
			}
		}
	}
}
