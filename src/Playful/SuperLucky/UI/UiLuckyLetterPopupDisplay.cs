/*
 * Popup controlled by one singleton instance that scales in, shows lucky letters and scales out,
 * driven by the static Show and ShowReward calls. Each call stops the previous run, increments
 * _showId and starts a new routine through StaticCoroutine, wrapped in RunWhileCurrent. A run that
 * is replaced or cancelled by a level load therefore stops at its next step. The reward variant
 * hides one letter object at a time and publishes the matching mesh through ActiveLetterRewardMesh
 * while the effect plays. Start claims the singleton and registers for the before-load-level
 * event, which cancels any run.
 */
using System.Collections;
using UnityEngine;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;

namespace Playful.SuperLucky.Ui
{
	public class UiLuckyLetterPopupDisplay : MonoBehaviour
	{
		[SerializeField]
		private EffectData _effect = null;

		[SerializeField]
		private bool _overrideExistingInstance = false;
		
		[SerializeField]
		private float _showDelay = 1.5f;

		[SerializeField]
		private float _showDuration = 2.0f;

		[SerializeField]
		private float _scaleDuration = 0.5f;

		[SerializeField]
		private GameObject[] LuckyLetters = new GameObject[5];

		[SerializeField]
		private Mesh[] _letterMeshes = new Mesh[5];

		/// <summary>
		/// Recorded in Start before any tween runs, and passed to each tween as the base scale.
		/// </summary>
		private Vector3 _localScale;
		private Coroutine _activeRoutine;
		/// <summary>
		/// Generation counter incremented by every show and every level load; RunWhileCurrent stops
		/// advancing any routine started under an older value.
		/// </summary>
		private int _showId;
		private const float HideScale = 0.01f;
		private const float BloopScale = 1.2f;

		private static UiLuckyLetterPopupDisplay _instance;
		public static UiLuckyLetterPopupDisplay Instance { get { return _instance; } }
		public static Mesh ActiveLetterRewardMesh { get; private set; }

		public static void Show()
		{
			if (_instance == null)
			{
				return;
			}

			_instance.ShowInternal();
		}

		public static void ShowReward()
		{
			if (_instance == null)
			{
				return;
			}

			_instance.ShowRewardInternal();
		}
		
		public static bool IsShowing()
		{
			if (_instance == null)
			{
				return false;
			}

			// True from the start call until the routine clears _activeRoutine at its end,
			// including the initial delay.
			return (_instance._activeRoutine != null);
		}

		private IEnumerator RunWhileCurrent(IEnumerator routine, int id)
		{
			// The id is checked before each step. Example: Show runs under id 3 and waits out its
			// delay; ShowReward sets the id to 4, so the first run ends when its wait returns.
			while (id == _showId && routine.MoveNext())
			{
				yield return routine.Current;
			}
		}

		private void OnScaleOutFinished()
		{
			gameObject.SetActive(false);
		}

		private IEnumerator ShowRoutine()
		{
			yield return new WaitForSeconds(_showDelay);

			gameObject.SetActive(true);
			// The tween scales up from HideScale with an overshoot to BloopScale; scaleIn false
			// plays the shrink.
			ScaleTo.PlayTween(transform, _localScale, HideScale, BloopScale, _scaleDuration, true, true, true);
			yield return new WaitForSeconds(_showDuration);
			ScaleTo.PlayTween(transform, _localScale, HideScale, BloopScale, _scaleDuration, false, true, true);
			yield return new WaitForSeconds(_scaleDuration);

			gameObject.SetActive(false);
			_activeRoutine = null;
		}

		private IEnumerator ShowRewardRoutine()
		{
			yield return new WaitForSeconds(_showDelay);

			gameObject.SetActive(true);
			ScaleTo.PlayTween(transform, _localScale, HideScale, BloopScale, _scaleDuration, true, true, true);
			yield return new WaitForSeconds(0.3f);
			
			// One letter per mesh, 0.75 seconds apart, so LuckyLetters needs at least as many
			// entries as _letterMeshes. With five meshes the letters take 3.75 seconds, plus 0.3
			// seconds before and 0.5 seconds after.
			for (int i = 0; i < _letterMeshes.Length; i++)
			{
				ActiveLetterRewardMesh = _letterMeshes[i];
				if (_effect != null)
				{
					// The mesh is set before the effect fires, so anything reading
					// ActiveLetterRewardMesh during this effect sees the current letter.
					_effect.DoEffects(PlayerController.Instance.Position, Quaternion.LookRotation(-Vector3.forward));
				}
				LuckyLetters[i].SetActive(false);
				yield return new WaitForSeconds(0.75f);
			}
			
			yield return new WaitForSeconds(0.5f);
			
			ScaleTo.PlayTween(transform, _localScale, HideScale, BloopScale, _scaleDuration, false, true, true);
			yield return new WaitForSeconds(_scaleDuration);

			gameObject.SetActive(false);
			_activeRoutine = null;
		}

		private void ShowInternal()
		{
			if (_activeRoutine != null)
			{
				StopCoroutine(_activeRoutine);
			}
			// Hiding first makes the new run start from an inactive object, which the routine
			// reactivates after its delay.
			gameObject.SetActive(false);
			_activeRoutine = StaticCoroutine.Do(RunWhileCurrent(ShowRoutine(), ++_showId));
		}

		private void ShowRewardInternal()
		{
			if (_activeRoutine != null)
			{
				StopCoroutine(_activeRoutine);
			}
			gameObject.SetActive(false);
			_activeRoutine = StaticCoroutine.Do(RunWhileCurrent(ShowRewardRoutine(), ++_showId));
		}	

		private void OnBeforeLoadLevel()
		{
			// Incrementing the id also ends the current wrapper at its next step, in addition to
			// stopping the coroutine.
			_showId++;
			if (_activeRoutine != null)
			{
				StopCoroutine(_activeRoutine);
				_activeRoutine = null;
			}
			
			gameObject.SetActive(false);
		}

		private void Start()
		{
			// A second display either disables itself, or, with _overrideExistingInstance,
			// disables the current one and takes over the singleton.
			if (_instance != null)
			{
				if (_overrideExistingInstance)
				{
					_instance.gameObject.SetActive(false);
				}
				else
				{
					gameObject.SetActive(false);
					return;
				}
			}

			_instance = this;
			_localScale = transform.localScale;
			gameObject.SetActive(false);

			ApplicationEvents.Node.RegisterEventHandler("before_load_level", OnBeforeLoadLevel);
		}

		private void OnDestroy()
		{
			// Clears the shared mesh when any instance is destroyed, including a duplicate that
			// never became the singleton.
			ActiveLetterRewardMesh = null;
			ApplicationEvents.Node.RemoveEventHandler("before_load_level", OnBeforeLoadLevel);
		}
	}
}
