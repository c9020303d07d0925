/*
 * Runs a turtle enemy that withdraws ("hunkers") when it is swiped or stepped on while not
 * stunned. Only a burrow-jump swipe stuns it. Hunkering is a timed state: SetHunkering(true)
 * refills the remaining time and, on the switch from false to true, starts a coroutine that counts
 * the time down and then ends the state. While the turtle hunkers, DoUpdate skips the passive
 * controller. Handlers registered in Start drive all of this, and animator bools follow the
 * hunkered and stunned states.
 */
using System.Collections;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Interactions;

namespace Playful.SuperLucky.Gameplay.Npc.Controllers
{
	public class NpcTurtleController : NPCControllerElement
	{
		/// <summary>
		/// Seconds of invulnerability granted right after a burrow-jump stun.
		/// </summary>
		private const float InvulnerableDurationAfterStun = 0.1f;

		#region Serialized Fields
		
			[SerializeField, Tooltip("If the player attempts to squish target while not stunned, should player take damage?")]
			private bool _damageOnSquishAttempt;

			[SerializeField]
			private float _burrowStunDuration = 3f;

			[SerializeField]
			private float _defaultHunkerDuration = 3f;

			[SerializeField]
			private string _flippedAnimPropertyName = "Flipped";

			[SerializeField]
			private string _hunkeredAnimPropertyName = "Hunkered";

			[SerializeField]
			private bool _partiallyHarmlessWhileHunkering = true;
		#endregion
		

		/// <summary>
		/// Seconds left in the current hunker. Each SetHunkering(true) refills it, so repeated hits
		/// lengthen the hunker without starting a second coroutine.
		/// </summary>
		private float _hunkerRemaining;
		private bool _isHunkering;


		private void SetHunkering(bool state)
		{
			// The refill happens before the no-change check, so a call made while already
			// hunkering still restarts the countdown.
			if (state) {
				_hunkerRemaining = _defaultHunkerDuration;
			}

			if (_isHunkering == state) {
				return; // no change
			}

			// The squish response's damage is switched only when this flag is set. Otherwise the
			// NPC keeps its damage setting while hunkering.
			if (_partiallyHarmlessWhileHunkering)
			{
				var d = GetComponent<ResponseDiesBySquishingElement>();
				if (d != null)
				{
					d.CanDamagePlayer = !state; // NPC deals no damage while hunkering
				}
			}
			
			_isHunkering = state;

			OnHunkerChanged();

			// The coroutine starts only on the switch from false to true, because same-state calls
			// return earlier. That leaves one running routine per hunker.
			if (_isHunkering) {
				StartCoroutine(HunkerRoutine());
			}
		}

		private void OnHunkerChanged()
		{
			// A dead NPC's animator is left alone, as is any animator when the property name is
			// empty.
			if (string.IsNullOrEmpty(_hunkeredAnimPropertyName) || !NPC.IsAlive) {
				return;
			}

			if (NPC.Visual == null || NPC.Visual.Animator == null) {
				return;
			}

			NPC.Visual.Animator.SetBool(_hunkeredAnimPropertyName, _isHunkering);
		}

		private IEnumerator HunkerRoutine()
		{
			// Counts down once per frame. The default of 3 seconds lasts about 180 frames at 60
			// fps, and the routine then calls SetHunkering(false).
			while (_hunkerRemaining > 0f) {
				_hunkerRemaining -= Time.deltaTime;
				yield return null;
			}
			
			SetHunkering(false);
		}

		/// <summary>
		/// Clears hunkering when the component is disabled, so the turtle doesn't come back still
		/// hunkered.
		/// </summary>
		private void OnDisable()
		{
			SetHunkering(false);
		}

		private void Start()
		{
			Events.RegisterEventHandler<NPCStateChangedEvent>(OnNPCStateChanged);
			Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
			Events.RegisterEventHandler<NPCSquishAttemptEvent>(OnSquishAttempt);
			// Sets the hunkered animator bool to the starting state, which is false.
			OnHunkerChanged();
		}

		private void OnNPCStateChanged(NPCStateChangedEvent e)
		{
			// The NPC is mostly harmless exactly while stunned or dead. This holds even when the
			// animator steps below are skipped.
			NPC.MostlyHarmless = NPC.State == NPCState.Stunned || !NPC.IsAlive;

			if (string.IsNullOrEmpty(_flippedAnimPropertyName) || !NPC.IsAlive) {
				return;
			}

			if (NPC.Visual == null || NPC.Visual.Animator == null) {
				return;
			}

			// The flipped bool is true exactly while the NPC is stunned.
			NPC.Visual.Animator.SetBool(_flippedAnimPropertyName, NPC.State == NPCState.Stunned);
		}

		public override void DoUpdate(float deltaTime)
		{
			if (_isHunkering) {
				return;
			}

			UpdatePassive(deltaTime);
		}



		private void OnSwipeInteraction(SwipeInteractionEvent e)
		{
			// A stunned turtle ignores swipes and leaves the event unaccepted.
			if (NPC.IsStunned)
			{
				return;
			}
			
			// Every swipe on a turtle that isn't stunned is accepted. Only a burrow jump also
			// takes damage and stuns; any other jump type makes it hunker.
			e.Accept();

			if (e.Player.JumpType == PlayerJumpType.BurrowJump)
			{
				e.AcceptDamage();
				NPC.StunFor(_burrowStunDuration, false);
				NPC.Health.MakeInvulnerable(InvulnerableDurationAfterStun);
				NPC.SetKnockbackState(false);
			}
			else
			{
				SetHunkering(true);
			}
		}

		private void OnSquishAttempt(NPCSquishAttemptEvent e)
		{
			if (NPC.IsStunned)
			{
				return;
			}

			// The squish is cancelled and the player bounces off, whether or not damage follows.
			e.Disable();
			PlayerController.Instance.BounceOffCreature();

			if (_damageOnSquishAttempt)
			{
				StartCoroutine(DelayThenDamage());
			}

			SetHunkering(true);
		}

		private IEnumerator DelayThenDamage()
		{
			// Waits 0.125 s after the bounce before sending one point of damage to the player.
			yield return new WaitForSeconds(0.125f);
			PlayerController.Instance.Events.SendEvent(new DamageInteractionEvent(this, DamageType.Lava, 1, DeathType.Damage, default, 0));
		}
	}
}
