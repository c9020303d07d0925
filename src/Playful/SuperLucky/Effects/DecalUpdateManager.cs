/*
 * A singleton created on first use that, in each LateUpdate, runs the expensive decal update on a
 * limited number of registered decals in round-robin order. It then runs the cheap update on every
 * active decal. The per-frame limit comes from the active level settings; if the settings are
 * missing or the limit is negative, every decal gets the expensive update.
 */
using UnityEngine;
using Playful.SuperLucky.Global;
using System;
using System.Collections.Generic;

namespace Playful.SuperLucky.Effects {
	public class DecalUpdateManager : MonoBehaviour {
		private static DecalUpdateManager _instance;

		public static DecalUpdateManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GameObject ("_DecalUpdateManager").AddComponent<DecalUpdateManager> ();
				}
				return _instance;
			}
		}

		private int _updateIndex;

		private List<ReplaceProjectorWithDecal> _decals = new List<ReplaceProjectorWithDecal>();

		public void RegisterDecal(ReplaceProjectorWithDecal decal) {
			if (decal == null) {
				return;
			}
			// Duplicates aren't checked, so a decal added twice is visited twice, and each Remove
			// call takes out only one occurrence.
			_decals.Add (decal);
		}

		public void UnregisterDecal(ReplaceProjectorWithDecal decal) {
			if (decal == null) {
				return;
			}
			_decals.Remove (decal);
		}

		private void LateUpdate() {
			
			// Do expensive update on the maximum number of updates as allowed by the global config
			if (_decals.Count != 0) {
				
				int numUpdates = _decals.Count;
				if (GameConfiguration.Instance != null && 
					GameConfiguration.Instance.ActiveLevelSettings != null && 
					GameConfiguration.Instance.ActiveLevelSettings.NumDecalUpdatesPerFrame >= 0) {
					numUpdates = Math.Min (GameConfiguration.Instance.ActiveLevelSettings.NumDecalUpdatesPerFrame, numUpdates);
				}

				// Unregistering can shrink the list below the saved index, so the index wraps back
				// to 0.
				if (_updateIndex >= _decals.Count) {
					_updateIndex = 0;
				}

				int initialUpdateIndex = _updateIndex;
				
				// Only active, enabled decals count toward the budget, and the loop stops after
				// one full lap even if budget remains. E.g. 5 active decals, budget 2, index 3:
				// decals 3 and 4 update, and the next frame starts at 0.
				while (numUpdates > 0) {
					var decals = _decals [_updateIndex];
					if (decals != null && decals.isActiveAndEnabled) {
						decals.DoLateUpdateExpensive ();
						--numUpdates;
					}
					_updateIndex = (_updateIndex + 1) == _decals.Count ? 0 : _updateIndex + 1;

					if (_updateIndex == initialUpdateIndex) {
						break;
					}
				}
			}

			foreach (var decal in _decals) {
				if (decal == null || !decal.isActiveAndEnabled) {
					continue;
				}
				decal.DoLateUpdateCheap ();
			}
		}
	}
}
