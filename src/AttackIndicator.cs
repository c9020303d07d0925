/*
 * Runs a timed damage window: TriggerAttack flashes the attack color, enables DamageTrigger and
 * sets DamageEnabled, then DamageOffRoutine turns both off again after DamageOnDuration seconds.
 * While the window is open, a player entering the trigger is sent a DamageInteractionEvent.
 * TriggerWarning only flashes the warning color and changes no damage state.
 */
using System.Collections;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

public class AttackIndicator : TriggerOnPlayerTrigger
{
	#region external data
	public Collider DamageTrigger;
	public bool DamageEnabled;
	public Color AttackColor = Color.red;
	public Color WarningColor = Color.yellow;
	public float DamageOnDuration = 0.35f;

	public FlashColorController FlashColor;
	#endregion

	#region protected
	protected override void OnPlayerEnter(PlayerController player)
	{
		if (DamageEnabled)
			player.SendEvent(new DamageInteractionEvent(this));
	}
	#endregion

	#region private
	private IEnumerator DamageOffRoutine()
	{
		yield return new WaitForSeconds(DamageOnDuration);

		if (DamageTrigger != null)
		{
			DamageTrigger.enabled = false;
		}

		DamageEnabled = false;
	}
	#endregion

	#region public
	public void TriggerWarning()
	{
		if (FlashColor != null)
			FlashColor.FlashColor(WarningColor);
	}

	public void TriggerAttack()
	{
		// Cancels any pending DamageOffRoutine, so a repeated attack restarts the full window
		// instead of being cut short by the earlier timer.
		StopAllCoroutines();

		if (FlashColor != null)
		{
			FlashColor.FlashColor(AttackColor);
		}

		if (DamageTrigger != null)
		{
			DamageTrigger.enabled = true;
		}

		DamageEnabled = true;

		StartCoroutine(DamageOffRoutine());
	}
	#endregion

	#region monobehaviour
	protected override void Awake()
	{
		base.Awake();

		if (DamageTrigger != null)
		{
			DamageTrigger.enabled = DamageEnabled;
		}
	}
	#endregion
}
