/*
 * Reveals buried treasure and gives a rumble hint, based on where the player is each frame. Update
 * measures the squared distance to the player. If the player is burrowing inside the burrow
 * radius, the treasure is shown, the player gets a rumble and a bump, and the treasure's collider
 * is switched on half a second later. Closer to the edge, a grounded player gets a fading triple
 * rumble once per approach. A shared trigger, listened for from Start, turns on one random reward.
 */
namespace Playful.SuperLucky.Gameplay.Interactables {

	using Player;
	using UnityEngine;
	using Unity.Events;
	using SuperLucky.EditorHelpers;
	using System.Collections;

	public class BuriedTreasure : MonoBehaviour {

		#region FIELDS

		[SerializeField]
		private GameObject _treasure;

		[SerializeField]
		private float _foxsenseRadius = 4;
		
		[SerializeField]
		private float _burrowRadius = 1;

		/// <summary>
		/// Re-armed only when the player moves beyond the foxsense radius, so the hint rumble plays
		/// once each time the player enters that circle.
		/// </summary>
		private bool allowFoxsense = true;
		/// <summary>
		/// Guards FoxSenseRumble so a second sequence does nothing while one is still running.
		/// </summary>
		private bool foxsenseActive;

		/// <summary>
		/// The shared trigger that enables one of the rewards at random
		/// </summary>
		[SerializeField]
		[SharedTrigger(VisualLinkType.Trigger)]
		private string _rewardTrigger;

		/// <summary>
		/// Pool for EnableRewards; Random.Range with int bounds excludes the maximum, so with 3
		/// rewards the index is 0, 1 or 2.
		/// </summary>
		[SerializeField]
		private GameObject[] _rewards;
		#endregion

		#region UNITY
		private void Start () {
			SharedTrigger.Listen(this, OnSharedTrigger, _rewardTrigger);
		}

		private void Update () {
			PlayerController player = PlayerController.Instance;
			if(player == null) {
				return;
			}

			// Squared distance is compared with squared radii, which avoids a square root; with
			// the default foxsense radius of 4 the limit is 16.
			float distanceSquared = (player.transform.position - transform.position).sqrMagnitude;
			// The burrow check comes first, so a burrowing player inside both circles gets the
			// treasure, not the foxsense hint.
			if(distanceSquared <= _burrowRadius * _burrowRadius && player.IsBurrowing && _treasure != null) {
				StartCoroutine(player.Input.RumbleForSeconds(0.5f, 0.2f));
				_treasure.SetActive(true);
				StartCoroutine(EnableTreasureCollision());
				player.BeginBurrowBump(false);
			} else if(distanceSquared <= _foxsenseRadius * _foxsenseRadius && player.TouchingGround && allowFoxsense) {
				allowFoxsense = false;
				StartCoroutine(FoxSenseRumble(player));
			} else if(distanceSquared > _foxsenseRadius*_foxsenseRadius) {
				allowFoxsense = true;
			}
		}

		#endregion

		#region LISTENERS

		private void OnSharedTrigger() {
			StartCoroutine(EnableRewards());
		}
		#endregion

		#region COROUTINES

		private IEnumerator EnableRewards() {
			yield return new WaitForSeconds(0.5f);
			int index = Random.Range(0, _rewards.Length);
			_rewards[index].SetActive(true);
		}

		/// <summary>
		/// The treasure is shown at once, but its BoxCollider is only enabled after half a second.
		/// </summary>
		private IEnumerator EnableTreasureCollision() {
			yield return new WaitForSeconds(0.5f);
			BoxCollider treasureBox = _treasure.GetComponentInChildren<BoxCollider>();
			if(treasureBox != null) {
				treasureBox.enabled = true;
			}
		}

		/// <summary>
		/// Three pulses 0.2 s apart; the first rumble argument halves each time (0.25, 0.125,
		/// 0.0625) while the second stays 0.1.
		/// </summary>
		private IEnumerator FoxSenseRumble(PlayerController player) {
			if(!foxsenseActive) {
				foxsenseActive = true;
				StartCoroutine(player.Input.RumbleForSeconds(0.25f, 0.1f));
				yield return new WaitForSeconds(0.2f);
				StartCoroutine(player.Input.RumbleForSeconds(0.125f, 0.1f));
				yield return new WaitForSeconds(0.2f);
				StartCoroutine(player.Input.RumbleForSeconds(0.0625f, 0.1f));
				foxsenseActive = false;
			}
		}
		#endregion

		#region GIZMOS
		private void OnDrawGizmos() {
			Gizmos.color = Color.green;
			HelperFunctions.DrawGizmoWireCircle(transform.position, _foxsenseRadius);
			Gizmos.color = Color.red;
			HelperFunctions.DrawGizmoWireCircle(transform.position, _burrowRadius);
		}


		#endregion
	}
}
