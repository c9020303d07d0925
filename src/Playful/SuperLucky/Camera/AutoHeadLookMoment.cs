/*
 * Runs a scripted camera head-look moment that freezes the player first. Play, called directly or
 * from OnEnable when _playOnEnable is set, starts a coroutine only outside VR camera mode. The
 * coroutine waits until the camera motor is ready, no scene transition is in progress and a player
 * exists. It then takes control, clears the player's velocity and fires the optional animator
 * trigger. After the configured delay, it hands this component to the flat-screen camera to run
 * the head-look animation.
 */
using System.Collections;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
	using System.Collections;
	using Playful.SuperLucky.Gameplay.Player;
	using Playful.SuperLucky.Global;
	using LT;
	using UnityEngine;

	public class AutoHeadLookMoment : PlayerControlOverride
	{
		[SerializeField] private bool _playOnEnable = false;
		public bool WaitsUntilFullyZoomedInToBeginAnimating;
		public string VerticalHeadLookAnimName;
		public string OrbitHeadLookAnimName;
		[Tooltip("Use for level start headlook")] public bool HardCutToHeadLook = false;
		[Tooltip("Use this if you only want to play part of the specified animation clip [0,1]")] public float AnimStartTime = 0f;
		[Tooltip("Use this if you only want to play part of the specified animation clip [0,1]")] public float AnimEndTime = 1f;
		public bool EndHeadLookAfterAnim = true;
		public float TimeToDisablePlayerInput = 0f;
		[SerializeField] private float _delayAfterInputDisableBeforeHeadLookBegins = 1f;
		[SerializeField] private string _playerAnimatorTriggerOnHeadLook = "AutoHeadLook";

		private void OnEnable()
		{
			if(_playOnEnable)
				Play();
		}

		public void Play()
		{
			if(!GameConfiguration.InVrCameraMode())
				StartCoroutine(BeginAutoHeadLook());
		}

		public void LockPlayer()
		{
			TakeControl();
			PlayerController.Instance.ClearVelocity();
		}

		public void ReleasePlayer()
		{
			ReleaseControl();
		}

		private IEnumerator BeginAutoHeadLook()
		{
			while( CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo || GameConfiguration.CameraIsMidSceneTransition || PlayerController.Instance == null ){
				yield return null;
			}

			LockPlayer();

			if(!string.IsNullOrEmpty(_playerAnimatorTriggerOnHeadLook))
			{
				PlayerController.Instance.VisualController.SetAnimTrigger(_playerAnimatorTriggerOnHeadLook);
			}

			// WaitForSeconds counts scaled game time, so a lowered time scale stretches this
			// delay.
			yield return new WaitForSeconds(_delayAfterInputDisableBeforeHeadLookBegins);

			FramingCamera playerCam = CameraManager.Instance.GetFlatScreenCamera();
			if ( playerCam != null ) {
				playerCam.BeginAutoHeadLookAnim(this);
			}
		}
	}
}
