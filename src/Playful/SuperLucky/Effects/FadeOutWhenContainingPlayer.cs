/*
 * When the player enters this trigger, all child renderers fade down to a minimum alpha and a lock
 * is added to the player's draw-behind disabler. On exit they fade back and the lock is removed.
 * This component is passed as the owner of both the fade and the lock, so each release matches its
 * request.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Utilities;

namespace Playful.SuperLucky.Effects {
	public class FadeOutWhenContainingPlayer : TriggerOnPlayerTrigger {

		[SerializeField, Tooltip("This a speed modifier not a set time")]
		private float _fadeSpeed = 1.5f;

		[SerializeField] private float _minAlpha = 0.1f;
		
		private Renderer[] _renderers;

		private void Start()
		{
			_renderers = GetComponentsInChildren<Renderer>();
			for(int i = 0; i < _renderers.Length; ++i) {
				// Every child renderer gets a material instance controller at Start so fades can
				// be applied to it later.
				MaterialInstanceController.EnsureController(_renderers[i]);
			}
		}

		protected override void OnPlayerEnter(PlayerController player) {
			// A minimum alpha of about 1 would give no visible fade, so entering then takes the
			// release path instead.
			DoFade(!Mathf.Approximately(1.0f, _minAlpha));
		}

		protected override void OnPlayerExit(PlayerController player) {
			DoFade(false);
		}

		private void DoFade(bool fadeOut) {
			if(fadeOut) {
				MaterialFadeUtility.RequestFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject, this, _renderers, _minAlpha, false, _fadeSpeed);
				PlayerController.Instance.VisualController.DrawBehindDisabler.AddLock(this);
			} else {
				MaterialFadeUtility.ReleaseFadeOutAndForget(MaterialInstanceController.FadeType.WholeObject, this, _renderers, false, _fadeSpeed);
				PlayerController.Instance.VisualController.DrawBehindDisabler.RemoveLock(this);
			}
		}
	}
}
