/*
 * Popup that detaches from its parent and hides itself on start, remembering its scale. Show or
 * ShowPause activates it and runs a coroutine that scales it in with a bloop and wobble,
 * optionally triggers the animator and animated visual after a delay, then scales it out and
 * deactivates it.
 */
using System.Collections;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
namespace Playful.SuperLucky.Ui
{
	public class UiSocketSlotInPopup : MonoBehaviour
	{
		[SerializeField] private Animator _animator = null;
		[SerializeField] private GameObject _animatedVisual = null;
		[SerializeField] private UIWobble _wobbler = null;
		
		[SerializeField] private bool _detachFromParentOnStart = true;
		[SerializeField] private bool _showAbovePlayer = true;

		[SerializeField] private float _animationTriggerDelay = 1.0f;
		[SerializeField] private float _deactivateDelay = 2.0f;
		
		[SerializeField] private string _activateTrigger = "Activate";

		[SerializeField] private Vector3 _wobblerWobbleAmount = new Vector3(-15.0f, 0.0f, 0.0f);
		[SerializeField] private Vector3 _hoverOffset = Vector3.up * 3.0f;

		[SerializeField] private float _hideScale = 0.01f;
		[SerializeField] private float _bloopScale = 1.2f;
		[SerializeField] private float _scaleDuration = 0.35f;

		private Vector3 _localScale;

		private void Start()
		{
			if (_detachFromParentOnStart)
			{
				transform.SetParent(null, false);
			}

			// Captured once; every tween scales relative to this value.
			_localScale = transform.localScale;

			gameObject.SetActive(false);
		}
		
		/// <summary>
		/// The show argument is ignored; this always shows without the animator trigger or animated
		/// visual.
		/// </summary>
		public void ShowPause(bool show = true)
		{
			gameObject.SetActive(true);
			StartCoroutine(ShowRoutine(false));
		}

		public void Show()
		{
			gameObject.SetActive(true);
			StartCoroutine(ShowRoutine());

			// Placed above the player in the same frame the coroutine starts.
			if (_showAbovePlayer && PlayerController.Instance != null)
			{
				transform.position = PlayerController.Instance.transform.position + _hoverOffset;
			}
		}

		private IEnumerator ShowRoutine(bool animate = true)
		{
			if (_animatedVisual != null)
			{
				_animatedVisual.SetActive(false);
			}
			
			ScaleTo.PlayTween(transform, _localScale, _hideScale, _bloopScale, _scaleDuration);

			if (_wobbler != null)
			{
				_wobbler.Wobble(_wobblerWobbleAmount);
			}

			// With the default delays the visual appears at 1 s, scale-out starts at 3 s and the
			// object deactivates at 3.35 s.
			yield return new WaitForSeconds(_animationTriggerDelay);
			
			if (_animator != null && animate)
			{
				_animator.SetTrigger(_activateTrigger);
			}
			
			if (_animatedVisual != null && animate)
			{
				_animatedVisual.SetActive(true);
			}

			yield return new WaitForSeconds(_deactivateDelay);
			
			ScaleTo.PlayTween(transform, _localScale, _hideScale, _bloopScale, _scaleDuration, false);

			yield return new WaitForSeconds(_scaleDuration);
			
			gameObject.SetActive(false);
		}
		
	}
}
