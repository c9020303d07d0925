/*
 * Runs a pause screen. On Awake it registers itself as the static Instance. On Start it plays its
 * enter effect and turns off player input, and it tracks paused time while it exists. When
 * destroyed, it uses a coroutine to turn input back on only if this screen turned it off, then
 * applies and saves persistent settings. To skip the enter effect, call EnableOnEffect(false)
 * before Start.
 */
using System;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using UnityEngine;

public class UIPauseScreen : MonoBehaviour
{
    // Public properties
    public static UIPauseScreen Instance { get; private set; }
	public static float TimeSpentPaused => _timeSpentPaused;
    
	// Public fields
    public string OnEffect = "PawsMenu_Enter";
    public string OffEffect = "PawsMenu_Exit";

	// Private fields
	private bool _disabledInput = false;
	/// <summary>
	/// Static, so it accumulates across pause screens until ResetPauseTimer clears it.
	/// </summary>
	private static float _timeSpentPaused = 0f;
	private bool _onEffectEnabled = true;

	public static void ResetPauseTimer()
	{
		_timeSpentPaused = 0f;
	}

    private void Awake()
    {
		Instance = this;
    }

    private void Update()
    {
		// Unscaled delta keeps counting even when Time.timeScale is zero.
		_timeSpentPaused += Time.unscaledDeltaTime;
		StaticData.Get<PawsScreenLastActive>().Value = Time.time;
    }

    private void OnEnable()
	{
	}

	private void OnDisable()
	{
	}

	public void OnResumeAudioEngine()
	{
		EffectUtil.PlayEffect(this, OnEffect, false, false);
	}

	public void ForceClose()
	{
		EffectUtil.PlayEffect(this, OffEffect, false, false);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void Start()
	{
		// Apply visual effect
		if(_onEffectEnabled)
		{
			EffectUtil.PlayEffect(this, OnEffect, false, false);
		}

		// Pause input
		if(PlayerController.Instance != null)
		{
			// Records whether input was on, so OnDestroy re-enables it only in that case.
			_disabledInput = PlayerController.Instance.Input.InputEnabled;
			if(_disabledInput)
			{
				PlayerController.Instance.Input.InputEnabled = false;
			}

			// Hacktivate game
			UISpecialCollectable.Hacktivate();
		}
	}

	private void OnDestroy()
    {
		// In case the scene is shutting down, don't start anything new or setting can't save
		if (GameConfiguration.IsGameReallyRunning)
		{
			StaticCoroutine.Do(() =>
			{
				// Reenable input
				if (PlayerController.Instance != null && _disabledInput)
				{
					PlayerController.Instance.Input.InputEnabled = true;
				}
                
                // Save preferences
                PersistentSettings.Instance.ApplySettings();
                PersistentSettings.Instance.SaveToFile();
			}, 0.1f);
		}
    }

	public void EnableOnEffect(bool enable)
	{
		_onEffectEnabled = enable;
	}

	/// <summary>
	/// Used as the StaticData key that holds the last Time.time this screen updated.
	/// </summary>
	private class PawsScreenLastActive
    {
		public float Value;
    }
}
