/*
 * Gives the listed objects one active frame while a global fade is held, then sets them and this
 * GameObject to their configured start states. Awake applies the list's start state and requests
 * the fade if anything will change. Start activates the list if it starts disabled, and
 * ChangeActiveCoroutine waits one frame, releases the fade and applies the final states. Enabling
 * and disabling this component hands the list to GlobalLod.Instance, when one exists.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky;
using Playful.SuperLucky.Global;
using Playful.Unity.Debug;

using UnityEngine;

namespace Playful.SuperLucky.Utilities
{
	/// <summary>
	/// Enables a list of game objects for one frame behind a fade,
	/// then sets them and this game object to their configured start states.
	/// </summary>
	public class EnableListThrottled : MonoBehaviour
	{
		[SerializeField]
		bool _startListEnabled = false;

		[SerializeField]
		bool _startSelfEnabled = true;

		[SerializeField]
		List<GameObject> _list = new List<GameObject>();

		void Awake()
		{
			for(int i = 0; i < _list.Count; ++i)
			{
				if(_list[i] != null)
				{
					_list[i].SetActive(_startListEnabled);
				}
			}

			// The same condition guards the coroutine in Start, so every fade request made here is
			// paired with a release.
			if(!_startSelfEnabled || !_startListEnabled)
			{
				GlobalFadeController.RequestFadeOutFireAndForget(this, GlobalFadeController.DesiredFadeType.Normal, false);
			}
		}

		void Start()
		{
			if(!_startListEnabled)
			{
				for(int i = 0; i < _list.Count; ++i)
				{
					if(_list[i] != null)
					{
						_list[i].SetActive(true);
					}
				}
			}

			if(!_startSelfEnabled || !_startListEnabled)
			{
				StartCoroutine(ChangeActiveCoroutine());
			}
		}

		IEnumerator ChangeActiveCoroutine()
		{
			// Skips one frame so the list objects spend it active before being set back.
			yield return null;

			GlobalFadeController.ReleaseFadeOutFireAndForget(this, GlobalFadeController.DesiredFadeType.Normal);
			this.gameObject.SetActive(_startSelfEnabled);
			
			for(int i = 0; i < _list.Count; ++i)
			{
				if(_list[i] != null)
				{
					_list[i].SetActive(_startListEnabled);
				}
			}
		}

		void OnEnable()
		{
			if(GlobalLod.Instance != null)
			{
				GlobalLod.Instance.EnqueueGameObjectsForProcessing(_list, true, true);
			}
		}

		void OnDisable()
		{
			if(GlobalLod.Instance != null)
			{
				GlobalLod.Instance.EnqueueGameObjectsForProcessing(_list, false, true);
			}
		}

		/// <summary>
		/// Editor-only check; it only logs errors and never changes the list.
		/// </summary>
		void OnValidate()
		{
			ValidateData();
		}

		void ValidateData()
		{
			for(int i = 0; i < _list.Count; ++i)
			{
				if(_list[i] == null)
				{
					continue;
				}

				DisableOutsideOfLongRange lodComponent = _list[i].GetComponent<DisableOutsideOfLongRange>();

				if(lodComponent != null)
				{
					DebugPlayful.LogErrorFormat("EnableListThrottled: '{0}' has a DisableOutsideOfLongRange component on it.  Give '{0}' a parent GameObject and add that parent to '{1}'s' list instead", 
						_list[i].name, 
						this.name
					);
				}
			}
		}
	}
}
