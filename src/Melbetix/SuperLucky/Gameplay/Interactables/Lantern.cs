/*
 * Makes a carryable lantern that tells LanternUtility when it is picked up, so the other
 * registered lanterns fade away. On pickup it also holds a respawn lock on its RespawnController
 * until the player's held object is set. Start moves solid colliders to the
 * DoesNotCollideWithBurrow layer. OnDestroy, outside level unloads, makes LanternUtility destroy
 * the remaining lanterns.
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
	public class Lantern : MonoBehaviour
	{
		/// <summary>
		/// Static scratch list shared by every lantern so collecting colliders doesn't allocate
		/// each time; it is cleared before each use.
		/// </summary>
		private static List<Collider> _colliderGrabList = new List<Collider>(3);

		private static int _doesNotColliderWithBurrowLayer = -1;
		
		private void FixLayer()
		{
			if (_doesNotColliderWithBurrowLayer < 0)
			{
				_doesNotColliderWithBurrowLayer = LayerMask.NameToLayer("DoesNotCollideWithBurrow");
			}
			
			_colliderGrabList.Clear();
			GetComponentsInChildren(_colliderGrabList);

			for (int i = 0; i < _colliderGrabList.Count; i++)
			{
				var col = _colliderGrabList[i];

				if (col.isTrigger) continue;
				
				col.gameObject.layer = _doesNotColliderWithBurrowLayer;
			}
		}
		
		void Start()
		{
			FixLayer();
			
			this.RegisterEventHandler<PickupInteractionEvent>(OnPickedUp, true);

			var respawnController = GetComponent<RespawnController>();
			
			if (respawnController != null)
			{
				respawnController.ShouldAutoparent = true;
			}
			
			LanternUtility.RegisterLantern(this);
		}
		
		private RespawnController _respawnController;
		
		private void OnPickedUp(PickupInteractionEvent pickupEvent)
		{
			LanternUtility.LanternGrabbed(this);
			
			var myLink = GetComponent<RespawnController.RespawnControllerLink>();

			if (myLink != null)
			{
				_respawnController = myLink.Controller;

				if (_respawnController != null)
				{
					_respawnController.RespawnLock.AddLock(this);
				}
				
				StartCoroutine(ReleaseRespawnLockRoutine());
			}
		}

		/// <summary>
		/// Waits for any held object, not specifically this lantern, then drops the lock.
		/// RespawnController resets its away-from-home time whenever RespawnLock.CheckLocks returns
		/// true.
		/// </summary>
		System.Collections.IEnumerator ReleaseRespawnLockRoutine()
		{
			yield return new WaitUntil(() => PlayerController.Instance.PickedUpObject != null);
			
			if (_respawnController != null)
			{
				_respawnController.RespawnLock.RemoveLock(this);
			}
		}
		
		void OnDestroy()
		{
			if (!Game.IsUnloadingLevel)
			{
				LanternUtility.LanternDestroyed(this);
			}
		}
	}
}
