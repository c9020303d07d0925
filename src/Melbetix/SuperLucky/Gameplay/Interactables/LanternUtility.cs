/*
 * Keeps a static registry of live lanterns. Grabbing one fades out and deactivates every other.
 * Destroying one outside a level unload destroys all the others and starts a fresh, empty
 * registry.
 */
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Interactions;
using UnityEngine.Events;
using Playful.Unity.Events;
using Playful.SuperLucky.Gameplay.Context;
using Playful.Unity.Debug;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Utilities;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Interactables
{
	public static class LanternUtility
	{
		private static List<Lantern> _myLanterns = new List<Lantern>();

		private static void CleanList()
		{
			// Walks backwards so RemoveAt does not shift entries still to be visited; Unity's
			// equality makes destroyed lanterns read as null.
			for (int i = _myLanterns.Count - 1; i >= 0; --i)
			{
				if (_myLanterns[i] == null)
				{
					_myLanterns.RemoveAt(i);
				}
			}
		}
		
		public static void RegisterLantern(Lantern lantern)
		{
			CleanList();
			
			_myLanterns.Add(lantern);
		}

		public static void LanternDestroyed(Lantern lantern)
		{
			CleanList();
			
			_myLanterns.Remove(lantern);
			
			for (int i = 0; i < _myLanterns.Count; i++)
			{
				if (_myLanterns[i] != null)
				{
					// Object.Destroy takes effect later in the frame, so the list does not change
					// during this loop; replacing the list afterwards drops every reference at
					// once.
					Object.Destroy(_myLanterns[i].gameObject);
				}
			}
			
			_myLanterns = new List<Lantern>();
		}

		private static System.Collections.IEnumerator FadeAndDisable(Lantern lantern)
		{
			yield return MaterialFadeUtility.RequestFadeOut(
				MaterialInstanceController.FadeType.WholeObject, 
				lantern, 
				lantern, 
				0);
			
			lantern.gameObject.SetActive(false);
		}
		
		public static void LanternGrabbed(Lantern grabbed)
		{
			for (int i = 0; i < _myLanterns.Count; i++)
			{
				var lantern = _myLanterns[i];

				if (lantern == null)
				{
					continue;
				}

				if (lantern != grabbed)
				{
					StaticCoroutine.Do(FadeAndDisable(lantern));
				}
			}
		}
	}
}
