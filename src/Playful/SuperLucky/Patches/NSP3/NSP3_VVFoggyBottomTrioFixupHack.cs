/*
 * Corrects the state of a group of cutscene objects. Initialize creates a GameObject that carries
 * this component, and its Awake looks up objects under Stubby_Cutscenes and subscribes to two
 * signals. The StubbyOutro_Ended shared trigger runs DelayedVineyardFixup after 1 s, and loading
 * all scenes while the final caught cutscene is active runs it after 0.1 s. The fixup enables the
 * checkpoints, the first caught cutscene and NPC_StubbyFan_04, disables the final cutscene and
 * destroys the NPC's ContextInteractor.
 */
using System.Collections;
using Playful.SuperLucky.Gameplay.Context;
using Playful.SuperLucky.Global;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Patches.NSP3
{
	public class NSP3_VVFoggyBottomTrioFixupHack : MonoBehaviour
	{
		private Transform _vineyardCheckpointsXfm;

		private Transform _cutsceneStubbyFanCaught01Xfm;

		private Transform _cutsceneStubbyFanCaughtFinalXfm;

		private Transform _npcStubbyFan04Xfm;

		private ContextInteractor _npcStubbyFan04ContextInteractor;

		public static void Initialize()
		{
			GameObject gameObject = new GameObject("NSP3_VVFoggyBottomTrioFixupHack");
			gameObject.AddComponent<NSP3_VVFoggyBottomTrioFixupHack>();
		}

		private void OnStubbySoloFinished()
		{
			StartCoroutine(DelayedVineyardFixup(1f));
		}

		private void OnGameAllScenesLoaded()
		{
			if (_cutsceneStubbyFanCaughtFinalXfm != null && _cutsceneStubbyFanCaughtFinalXfm.gameObject.activeInHierarchy)
			{
				StartCoroutine(DelayedVineyardFixup(0.1f));
			}
		}

		/// <summary>
		/// Every step is null-checked, so objects missing from the hierarchy are skipped and the
		/// other steps still run.
		/// </summary>
		private IEnumerator DelayedVineyardFixup(float delay)
		{
			yield return new WaitForSeconds(delay);
			if (_vineyardCheckpointsXfm != null)
			{
				_vineyardCheckpointsXfm.gameObject.SetActive(true);
			}
			if (_cutsceneStubbyFanCaught01Xfm != null)
			{
				_cutsceneStubbyFanCaught01Xfm.gameObject.SetActive(true);
			}
			if (_cutsceneStubbyFanCaughtFinalXfm != null)
			{
				_cutsceneStubbyFanCaughtFinalXfm.gameObject.SetActive(false);
			}
			if (_npcStubbyFan04Xfm != null)
			{
				_npcStubbyFan04Xfm.gameObject.SetActive(true);
			}
			if (_npcStubbyFan04ContextInteractor != null)
			{
				Object.Destroy(_npcStubbyFan04ContextInteractor);
			}
		}

		private void Awake()
		{
			GameConfiguration.OnAllScenesLoaded += OnGameAllScenesLoaded;
			GameObject gameObject = GameObject.Find("Stubby_Cutscenes");
			// Returning here skips the shared trigger, but the scenes-loaded handler stays
			// subscribed; it finds the final cutscene null and does nothing.
			if (gameObject == null)
			{
				Playful.Unity.Debug.DebugPlayful.LogError("NSP3_VVFoggyBottomTrioFixupHack - unable to find Overall Parent Game Object, so no fixup will occur");
				return;
			}
			_vineyardCheckpointsXfm = HelperFunctions.FindChildObjectRecursive(gameObject.transform, "VineyardCheckpoints");
			_cutsceneStubbyFanCaught01Xfm = HelperFunctions.FindChildObjectRecursive(gameObject.transform, "Cutscene_StubbyFan_Caught_01");
			_cutsceneStubbyFanCaughtFinalXfm = HelperFunctions.FindChildObjectRecursive(gameObject.transform, "Cutscene_StubbyFan_Caught FINAL");
			_npcStubbyFan04Xfm = HelperFunctions.FindChildObjectRecursive(gameObject.transform, "NPC_StubbyFan_04");
			if (_npcStubbyFan04Xfm != null)
			{
				// This search runs only when the NPC was found; otherwise the interactor stays
				// null.
				_npcStubbyFan04ContextInteractor = HelperFunctions.FindComponentInChildren<ContextInteractor>(_npcStubbyFan04Xfm);
			}
			SharedTrigger.Listen(this, OnStubbySoloFinished, "StubbyOutro_Ended");
		}

		private void OnDestroy()
		{
			// Without this, the static event would keep calling into this destroyed component.
			GameConfiguration.OnAllScenesLoaded -= OnGameAllScenesLoaded;
		}
	}
}
