/*
 * On enable, moves the assigned collectible to the player's position plus _rewardOffset and
 * parents it to the player so it follows. It can make the collectible face the camera, and it
 * moves the collectible and all its children to the JustHitThePlayer layer. Two seconds later the
 * collectible is detached and given a non-kinematic Rigidbody with gravity.
 */
using System.Collections;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Debug;
using Playful.Unity.Effects;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Pickups
{
	public class SpawnRewardAtPlayer : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("This should be a collectible! Don't spawn another type of prefab!")]
		private GameObject _collectible;

		[SerializeField]
		[Tooltip("If true, forcers the reward to face the camera (good for 'flat' collectibles)")]
		private bool _rewardFaceCamera;

		[SerializeField]
		private Vector3 _rewardOffset;

		private void OnEnable()
		{
			if (_collectible != null)
			{
				_collectible.SetActive(true);
				_collectible.transform.parent = null;
				// _rewardOffset is added in world axes and ignores the player's rotation.
				_collectible.transform.position = PlayerController.Instance.transform.position + _rewardOffset;
				_collectible.transform.parent = PlayerController.Instance.transform;
				if (_rewardFaceCamera)
				{
					HelperFunctions.EnsureComponent<FaceCameraPosition>(_collectible);
					// Only the first AutoRotate found on the collectible or its children is
					// removed.
					AutoRotate autoRotate = _collectible.GetComponentInChildren<AutoRotate>();
					if (autoRotate != null)
					{
						Object.Destroy(autoRotate);
					}
				}
				ChangeLayersRecursively(_collectible, "JustHitThePlayer");
				StartCoroutine(ActivateRewardPhysics());
			}
		}

		private void ChangeLayersRecursively(GameObject root, string name)
		{
			if (!(root == null))
			{
				root.layer = LayerMask.NameToLayer(name);
				foreach (Transform child in root.transform)
				{
					if (!(child == null))
					{
						ChangeLayersRecursively(child.gameObject, name);
					}
				}
			}
		}

		private IEnumerator ActivateRewardPhysics()
		{
			// Until then the reward moves along with the player.
			yield return new WaitForSeconds(2f);
			_collectible.transform.parent = null;
			Rigidbody rigidbody = HelperFunctions.EnsureComponent<Rigidbody>(_collectible);
			if (rigidbody != null)
			{
				rigidbody.useGravity = true;
				rigidbody.isKinematic = false;
			}
		}
	}
}
