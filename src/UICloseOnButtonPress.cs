/*
 * A popup that takes player control while open and closes on start, menu or back. Start freezes
 * the player's horizontal motion, grows the popup from a tenth of its size, and can hide one
 * object to pop it in after a real-time delay. It then registers for input. Update acts only with
 * input focus and after the minimum delay, plays the sounds, and starts a shrink-then-destroy
 * coroutine. OnDestroy gives input and control back.
 */
using System;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using UnityEngine;
using Playful.Unity.Audio;
using System.Collections;
using System.Collections.Generic;


public class UICloseOnButtonPress : MonoBehaviour
{
	public Transform ScaleTarget;

	public float ScaleDuration = 0.35f;

	public float BloopDuration = 0.35f;

	public string SFXOnClick;

	public string SFXOnClickPlayer;

	public float MinimumDelay;

	public GameObject ToBloopInAfterDelay;

	private bool _disabledInput;

	private bool _done;

	private float _spawnTime;

	private void Start()
	{
		// Unscaled time keeps the minimum delay running even while game time is scaled or paused.
		this._spawnTime = Time.unscaledTime;
		PlayerController player = PlayerController.Instance;
		if (player != null)
		{
			PlayerController.Instance.AddControlOverride(this);
			player.SetXZVelocity(Vector3.zero);
			player.SetTargetXZVelocity(Vector3.zero);
			Vector3 velocity = player.Velocity;
			// Clears only x and z; vertical velocity such as falling is kept.
			velocity.x = (velocity.z = 0f);
			player.Velocity = velocity;
		}
		if (this.ScaleTarget != null)
		{
			Vector3 localScale = this.ScaleTarget.localScale;
			// The stored scale is the tween's target, so the popup grows from 0.1 back to its
			// authored size.
			this.ScaleTarget.localScale = Vector3.one * 0.1f;
			GenericTween.ScaleTo(this.ScaleTarget, localScale, this.ScaleDuration);
		}
		if (this.MinimumDelay > 0f && this.ToBloopInAfterDelay != null)
		{
			this.ToBloopInAfterDelay.SetActive(value: false);
			StaticCoroutine.DoInRealtime(BloopInButton, this.MinimumDelay);
		}
		GlobalInputManager.AddListener(this);
	}

	private void BloopInButton()
	{
		// The object may have been destroyed during the delay.
		if (!(this.ToBloopInAfterDelay == null))
		{
			this.ToBloopInAfterDelay.SetActive(value: true);
			Vector3 localScale = this.ToBloopInAfterDelay.transform.localScale;
			this.ToBloopInAfterDelay.transform.localScale = Vector3.one * 0.001f;
			GenericTween.ScaleTo(this.ToBloopInAfterDelay.transform, localScale, this.BloopDuration);
		}
	}

	private void OnDestroy()
	{
		GlobalInputManager.RemoveListener(this);
		// The control override is released only while the game is really running and a player
		// still exists.
		if (GameConfiguration.IsGameReallyRunning && PlayerController.Instance != null)
		{
			PlayerController.Instance.RemoveControlOverride(this);
		}
	}

	private void Update()
	{
		if (!GlobalInputManager.HasFocus(this))
		{
			return;
		}
		// _done makes the close happen once. A MinimumDelay of zero or less allows closing from
		// the first focused frame.
		if (!this._done && (this.MinimumDelay <= 0f || Time.unscaledTime > this._spawnTime + this.MinimumDelay) && (GlobalInputManager.StartButton.WasPressed || GlobalInputManager.Menu.WasPressed || UIInputManager.Back.WasPressed))
		{
			this._done = true;
			if (this.SFXOnClick != null)
			{
				PlayfulAudio.PostEvent(this.SFXOnClick);
			}
			if (this.SFXOnClickPlayer != null)
			{
				EffectUtil.PlayEffect(PlayerController.Instance, this.SFXOnClickPlayer);
			}
			StartCoroutine(DestroyMe());
		}
	}

	private IEnumerator DestroyMe()
	{
		if (this.ScaleTarget != null)
		{
			GenericTween.ScaleTo(this.ScaleTarget, Vector3.one * 0.1f, 0.15f);
			// Waits out the 0.15-second shrink, counted in Game.SystemDeltaTime, before
			// destroying.
			for (float time = 0f; time < 0.15f; time += Game.SystemDeltaTime)
			{
				yield return null;
			}
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
