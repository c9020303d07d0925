/*
 * Deactivates every listed object in Awake, then, each time this component is enabled, reactivates
 * them one after another, waiting each entry's WaitTime before it.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Utilities
{
	[Serializable]
	public class DominoObject
	{
		[SerializeField]
		GameObject _objectToEnable = null;

		[SerializeField]
		[Tooltip("The amount of time to wait before enabling Game Object (after the last object was revealed")]
		float _waitTime = 0.25f;

		public GameObject ObjectToEnable { get { return _objectToEnable; } }
		public float WaitTime { get { return _waitTime; } }
	}

	/// <summary>
	/// Dominos the GameObject.
	/// These are disabled, then enabled in order with a small delay between.
	/// </summary>
	public class DominoEnabler : MonoBehaviour
	{
		[SerializeField]
		DominoObject[] _dominoObjects = null;

		void Awake()
		{
			for(int i = 0; i < _dominoObjects.Length; ++i)
			{
				_dominoObjects[i].ObjectToEnable.SetActive(false);
			}
		}

		void OnEnable()
		{
			StartCoroutine(EnableObjects());
		}

		IEnumerator EnableObjects()
		{
			for(int i = 0; i < _dominoObjects.Length; ++i)
			{
				DominoObject currentDomino = _dominoObjects[i];

				if(currentDomino == null)
				{
					// A null entry ends the sequence and leaves all later objects inactive.
					break;
				}

				// The waits add up: with the default 0.25 s each, objects appear at 0.25, 0.5 and
				// 0.75 s.
				yield return new WaitForSeconds(currentDomino.WaitTime);

				currentDomino.ObjectToEnable.SetActive(true);
			}
		}
	}
}
