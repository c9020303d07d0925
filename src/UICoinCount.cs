/*
 * A floating text popup that shows AssignedText. It stays opaque for _beginFadeAt seconds after
 * spawning, fades to clear by _endFadeAt, and then deactivates itself. It can also follow the
 * player. OnDisable clears the started flag, so a reactivated object reruns DoStart from Update.
 * That rerun resets the spawn time and restores full alpha.
 */
using System;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using Playful.SuperLucky.Input;
using TMPro;

public class UICoinCount : MonoBehaviour
{
	public string EffectOnDisable;

	public Vector3 OffsetFromPlayer = Vector3.up * 2f;

	public bool FollowPlayer;

	[SerializeField]
	private UIScalingTextDisplay _text;

	private TextMeshPro[] _textMeshes;

	[SerializeField]
	private float _beginFadeAt = 0.5f;

	[SerializeField]
	private float _endFadeAt = 1.5f;

	private bool _hasStarted;

	public int AssignedNumber { get; set; }

	public string AssignedText { get; set; }

	public float SpawnTime { get; private set; }

	public void UpdateText(bool doScale = true)
	{
		if (this._text != null)
		{
			// Cleared first, so an empty AssignedText shows blank instead of the previous text.
			this._text.Text = String.Empty;
			if (!String.IsNullOrEmpty(this.AssignedText))
			{
				this._text.Text = this.AssignedText;
			}
			if (doScale)
			{
				_text.DoScale();
			}
		}
		else
		{
			Playful.Unity.Debug.DebugPlayful.LogError("NULL text!");
		}
	}

	private void DoStart()
	{
		this._hasStarted = true;
		this.SpawnTime = Time.time;
		if (this._text == null)
		{
			this._text = GetComponentInChildren<UIScalingTextDisplay>();
		}
		this.UpdateText();
		if (this._text != null)
		{
			this._textMeshes = this._text.GetComponentsInChildren<TextMeshPro>();
		}
		if (this._textMeshes != null)
		{
			foreach (TextMeshPro textMesh in this._textMeshes)
			{
				Color color = textMesh.color;
				color.a = 1f;
				textMesh.color = color;
			}
		}
	}

	private void OnDisable()
	{
		// Resetting the flag makes the next Update after reactivation restart the timing.
		this._hasStarted = false;
		if (!String.IsNullOrEmpty(this.EffectOnDisable))
		{
			Effect.Play(this.EffectOnDisable, null, base.transform.position);
		}
	}

	protected void Start()
	{
		if (!_hasStarted)
		{
			this.DoStart();
		}
	}

	private void Update()
	{
		if (!this._hasStarted)
		{
			this.DoStart();
		}
		if (!(Time.time > this.SpawnTime + this._beginFadeAt))
		{
			return;
		}
		if (Time.time > this.SpawnTime + this._endFadeAt)
		{
			// Deactivating here fires OnDisable, which plays EffectOnDisable.
			base.gameObject.SetActive(value: false);
			return;
		}
		if (this._textMeshes == null)
		{
			return;
		}
		foreach (TextMeshPro textMesh in this._textMeshes)
		{
			// Both ends come from the current color, so only alpha changes and tint is kept.
			Color opaqueColor = textMesh.color;
			opaqueColor.a = 1f;
			Color clearColor = textMesh.color;
			clearColor.a = 0f;
			// With the defaults 0.5 and 1.5, at 1.0 s after spawn t = (1.0 − 0.5) / 1.0 = 0.5,
			// which is half alpha.
			float t = (Time.time - this.SpawnTime - this._beginFadeAt) / (this._endFadeAt - this._beginFadeAt);
			textMesh.color = Color.Lerp(opaqueColor, clearColor, t);
		}
	}

	private void LateUpdate()
	{
		if (this.FollowPlayer && PlayerController.Instance != null)
		{
			// Runs in LateUpdate so the popup is placed after the player has moved this frame.
			base.transform.position = PlayerController.Instance.AnimatorPosition + this.OffsetFromPlayer;
		}
	}
}
