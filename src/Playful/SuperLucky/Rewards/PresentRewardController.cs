/*
 * Present pickup that reacts only once to the player entering its trigger, and only while marked
 * as shown. Start is a coroutine that waits each frame for the camera motor to exist before
 * checking the present's status.
 */
using Playful.SuperLucky.Audio;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Records;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Rewards
{
	public class PresentRewardController : TriggerOnPlayerTrigger
	{
		public const string HadCollectedPrefix = "had_in_room_";

		public GameObject ObjectToHide;
		public GameObject ObjectToShow;
		public Animator PresentAnimator;
		public string ActionTrigger = "Action";
		public string PresentID;

		public bool AlwaysCollected;
		public bool OnlyCheckCollectedInActiveLevel;

		bool _triggered;
		bool _show;

		void CheckStatus()
		{
			throw new System.NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
		}

		protected override void OnPlayerEnter(PlayerController player)
		{
		    // Both flags gate entry: nothing happens unless the present is shown and has not fired
		    // before.
		    if (!_show || _triggered)
			{
				return;
			}

			// Set before the animation starts, so a repeated enter returns at the guard above.
			_triggered = true;
			if (PresentAnimator != null)
			{
				PresentAnimator.SetTrigger(ActionTrigger);
			}

			throw new System.NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
		}

		public void Collect()
		{
			throw new System.NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
		}

		IEnumerator Start()
		{
			// Yields one frame at a time until CameraMotor.Instance is assigned.
			while (CameraMotor.Instance == null)
			{
				yield return null;
			}

			CheckStatus();
		}
	}
}
