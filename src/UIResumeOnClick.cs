/*
 * Button that closes a menu. It either plays a timeline and destroys ObjectToDestroy afterwards,
 * shrinks ObjectToScale and then destroys, or directly destroys or toggles. _didTheThing latches
 * so a close happens once; the toggle paths clear it so toggling can repeat. With
 * CountClickOnBackOrStart, a Menu, Start or UI Back press also triggers it while it has focus.
 */
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Input;
using Playful.Unity.Audio;
using System;
using UnityEngine;
using UnityEngine.Playables;
using Playful.Unity.Debug;

public class UIResumeOnClick : UIButton
{
	protected bool _didTheThing { get; private set; }

	protected override void OnClick()
	{
		if (this._didTheThing)
		{
			return;
		}
		this._didTheThing = true;
		base.OnClick();
		if (this.TimelineToPlay != null)
		{
			this.TimelineToPlay.Play();
			// Waits the timeline's duration plus one unscaled frame, for example about 0.817 s for
			// a 0.8 s timeline at 60 fps.
			StaticCoroutine.DoInRealtime(delegate
			{
				UnityEngine.Object.Destroy(this.ObjectToDestroy);
			}, (float)this.TimelineToPlay.duration + Time.unscaledDeltaTime);
			// Holds input focus while the closing timeline plays; OnDestroy removes the listener.
			GlobalInputManager.AddListener(this);
		}
		else if (this.ObjectToScale)
		{
			ScaleTo.PlayTween(this.ObjectToScale, this.ObjectToDestroy.transform.localScale, 0.01f, 1f, 0.25f, false, true, true);
			// The menu is destroyed 0.25 s after the scale tween starts.
			StaticCoroutine.DoInRealtime(delegate
			{
				UnityEngine.Object.Destroy(this.ObjectToDestroy);
			}, 0.25f);
		}
		else
		{
			if (this.ObjectToDestroy)
			{
				if (this.ToggleActiveInsteadOfDestroy)
				{
					this.ObjectToDestroy.SetActive(!this.ObjectToDestroy.gameObject.activeSelf);
					this._didTheThing = false;
				}
				else
				{
					UnityEngine.Object.Destroy(this.ObjectToDestroy);
				}
			}
			// Can apply in the same click as the ObjectToDestroy branch above.
			if (this.ScriptToToggle)
			{
				this.ScriptToToggle.enabled = !this.ScriptToToggle.enabled;
				this._didTheThing = false;
			}
		}
	}

	protected override void Start()
	{
		this._startTime = Time.unscaledTime;
		base.Start();
	}

	private void OnDestroy()
	{
		GlobalInputManager.RemoveListener(this);
	}

	private void Update()
	{
		// Ignores key presses during the first 0.1 s after Start and after the latch is set.
		if (this._didTheThing || Time.unscaledTime < this._startTime + 0.1f)
		{
			return;
		}
		if (this.CountClickOnBackOrStart && GlobalInputManager.HasFocus(this) && (GlobalInputManager.Menu.WasPressed || GlobalInputManager.StartButton.WasPressed || Playful.SuperLucky.Input.UIInputManager.Back.WasPressed))
		{
			this.OnClick();
		}
	}

	public bool HideCursorWhenResuming = true;
	public GameObject ObjectToDestroy;
	public bool ToggleActiveInsteadOfDestroy;
	public MonoBehaviour ScriptToToggle;
	public Transform ObjectToScale;
	public bool CountClickOnBackOrStart;
	public PlayableDirector TimelineToPlay;
	private float _startTime;
}
