/*
 * Tilts a marble board from the player's raw stick input while a live, non-kinematic marble is
 * set. When that marble is absent it eases back to level. It also turns the marble's horizontal
 * offset into a camera offset for wide boards. While the board exists it holds draw-behind and
 * shadow-hide locks on the player's visuals, keyed by itself, so Start and OnDestroy must stay
 * paired.
 */
using Playful.SuperLucky.Gameplay.Minigames.Marble;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Gameplay.Platforms
{
	public class BallPlayerBoard : MonoBehaviour
	{
		/// <summary>
		/// Seconds of scene-ready time before input tilts the board.
		/// </summary>
		private const float DelayBeforeTiltEnabled = 1;

		[SerializeField]
		[Tooltip("The amount of travel the camera can make to the right and left.  This is for wide boards that don't fit totally on screen.")]
		public float _cameraTravelX;

		[SerializeField]
		[Tooltip("The amount of travel the marble travels to the right and left that influence the camera.  The camera will reach it's maximum travel when the marble moves this far.")]
		public float _marbleTravelX;

		[SerializeField]
		[Tooltip("The maximum angle the board can be tilted (X/Z).")]
		private float _maxRotationAngle = 15;
		[SerializeField]
		[Tooltip("The speed factor at which the board tilts in a lerp.")]
		private float _lerpSpeed = 2;
		[SerializeField]
		[Tooltip("The speed factor at which the board tilts in a linear rotation.")]
		private float _rotationSpeed = 20;

		private MarbleController _marble;
		private float _lifeTime;
		private bool _boardControlEnabled = true;

		public void SetMarble(MarbleController marble)
		{
			_marble = marble;
		}

		private void Start()
		{
			PlayerController.Instance.VisualController.DrawBehindDisabler.AddLock(this);
			PlayerController.Instance.VisualController.AddShadowHideLock(this);
		}

		private void OnDestroy()
		{
			PlayerController.Instance.VisualController.DrawBehindDisabler.RemoveLock(this);
			PlayerController.Instance.VisualController.RemoveShadowHideLock(this);
		}

		public void DisableBoardControl()
		{
			_boardControlEnabled = false;
		}

		public void EnableBoardControl()
		{
			_boardControlEnabled = true;
		}

		/// <summary>
		/// Maps the marble's X offset from the board centre to a clamped camera offset. With
		/// _marbleTravelX 4 and _cameraTravelX 2, an offset of 6 gives 1.5, clamped to 1, which
		/// returns 2; an offset of -2 gives -0.5, which returns -1. If either travel value is zero
		/// or negative, the result is 0.
		/// </summary>
		public float GetCameraBalanceForMarblePosition(Vector3 marblePosition)
		{
			if (_cameraTravelX > 0 && _marbleTravelX > 0)
			{
				float deltaPos = marblePosition.x - transform.position.x;
				float positionNormalized = Mathf.Max(Mathf.Min((deltaPos / _marbleTravelX), 1), -1);
				return positionNormalized * _cameraTravelX;
			}

			return 0;
		}

		private void Update()
		{
			if (!GameConfiguration.Instance.IsSceneActiveAndReady)
				return;
			// Lifetime only accrues while the scene is ready, so the delay counts ready time, not
			// time since spawn.
			if (_lifeTime < DelayBeforeTiltEnabled)
			{
				_lifeTime += Time.deltaTime;
				return;
			}

			// Identity is the target whenever control is off or the marble is missing, invalid or
			// kinematic, so the board levels out.
			var newRotation = Quaternion.identity;
			if (_boardControlEnabled && _marble != null && _marble.GetIsValid() && !_marble.Body.isKinematic)
			{
				var input = PlayerController.Instance.Input.RawInput;
				// Full stick deflection reaches _maxRotationAngle. Horizontal input rolls about
				// the forward axis, negated, and vertical input pitches about the right axis.
				var zRotation = Quaternion.AngleAxis(-input.x * _maxRotationAngle, Vector3.forward);
				var xRotation = Quaternion.AngleAxis(input.y * _maxRotationAngle, Vector3.right);
				newRotation = zRotation * xRotation;
			}

			// The lerp gives an easing step of _lerpSpeed × deltaTime of the gap (about 3% at 60
			// fps with the default of 2). RotateTowards then adds up to _rotationSpeed degrees per
			// second, so the board reaches the target instead of creeping towards it.
			var lerp = Quaternion.Lerp(transform.localRotation, newRotation, _lerpSpeed * Time.deltaTime);
			lerp = Quaternion.RotateTowards(lerp, newRotation, _rotationSpeed * Time.deltaTime);
			transform.localRotation = lerp;
		}
	}
}
