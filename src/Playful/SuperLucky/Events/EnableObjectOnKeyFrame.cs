/*
 * Listens to an AnimationEffects callback. When the named key-frame event arrives, matched
 * case-insensitively, it sets the object's active state and the component's enabled state to
 * _enable, and plays or stops the particle system.
 */
using System;
using UnityEngine;

namespace Playful.SuperLucky.Events
{
	[Obsolete("Use Sams Handing Bag of Tricks(SharedTriggerable) instead.")]
	[AddComponentMenu("")]
	public class EnableObjectOnKeyFrame : MonoBehaviour
	{
		[SerializeField]
		private string _animKeyFrameEvent;

		[SerializeField]
		private AnimationEffects _animationEffects;

		[SerializeField]
		private GameObject _objectToEnable;

		[SerializeField]
		private MonoBehaviour _compToEnable;

		[SerializeField]
		private ParticleSystem _particleSystsem;

		[SerializeField]
		private bool _enable = true;

		/// <summary>
		/// Records the subscription so OnDestroy removes only what Start added.
		/// </summary>
		private bool _addedDelegate;

		private void Start()
		{
			if (!_addedDelegate && _animationEffects != null)
			{
				_animationEffects.AnimationCallback += TriggerCallback;
				_addedDelegate = true;
			}
		}

		private void OnDestroy()
		{
			if (_addedDelegate && _animationEffects != null)
			{
				_animationEffects.AnimationCallback -= TriggerCallback;
			}
		}

		private void TriggerCallback(string eventName)
		{
			if (string.Compare(eventName, _animKeyFrameEvent, StringComparison.OrdinalIgnoreCase) == 0)
			{
				// Each target is optional; unset ones are skipped.
				if (_objectToEnable != null)
				{
					_objectToEnable.SetActive(_enable);
				}
				if (_compToEnable != null)
				{
					_compToEnable.enabled = _enable;
				}
				// The particles are played for true and stopped for false, not toggled.
				if (_particleSystsem != null)
				{
					if (_enable)
					{
						_particleSystsem.Play();
					}
					else
					{
						_particleSystsem.Stop();
					}
				}
			}
		}
	}
}
