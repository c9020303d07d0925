using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Animation;
using Playful.Unity.Debug;
using Playful.Unity.Effects;
using Playful.Unity.Events;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Playful.SuperLucky.Gameplay.Pickups
{
	/// <summary>
	/// Spawns coins along a spline from nodes or evenly spaced chains, counts collections, and
	/// shows the reward once all are taken.
	/// </summary>
	[RequireComponent(typeof(PlayfulSplineAnimator))]
	public class CoinPattern : MonoBehaviour
	{
		[Header("General")]
		[SerializeField]
		private bool _coinsMove; //If true, the coins will move along the spline
		private bool _hasSpawnedCoins;
		[SerializeField]
		public Spline Spline;
		public int NumberOfNodes;
		
		[Header("Coin Placement")]
		[Tooltip("If this is true, a coin is spawned at every spline node")]
		[SerializeField]
		private bool _allNodesHaveCoins; //If true, a coin is spawned at every spline node

		//-----Optional Level coin chains-----
		[Tooltip("Manually select SplineNodes to spawn coins at. Additive with chains.")]
		public List<GameObject> SelectiveCoinNodes = new List<GameObject>(); //Manually select SplineNodes to spawn coins at. Additive with chains
		
		[Tooltip("The SplineNode that will be the starting point of a sequence of coins")]
		[SerializeField]
		private List<GameObject> _chainHeads = new List<GameObject>(); //Which SplineNode in the Spline will be the start of the coin chain

		[Tooltip("Correspond to chain heads of the same index. Determine how many total coins will be in the chain.")]
		[SerializeField]
		private List<int> _chainLengths = new List<int>(); //The number of coins in a chain

		[SerializeField]
		private float _chainOffset; //Distance between chain coins

		[SerializeField]
		private GameObject _coinPrefab; //Prefab of the coin

		//-----Optional level spawn chains variables-----
		[Tooltip("If true, use Spawn Prefabs instead of Coin Prefab.")]
		[SerializeField]
		private bool _useSpawnPrefabs; //Should we use our prefab list or just copy the original prefab
		[SerializeField]
		private GameObject[] _spawnPrefabs; //Prefabs spawned in order
		private int _prefabIndex; //Used to keep track of which prefab is currently being spawned
		[Tooltip("If true, after using all of the spawn prefabs, the spawner will start back over at the beginning (Element 0).")]
		[SerializeField]
		private bool _loopSpawnPrefabs; //Start spawning prefabs from beginning after spawning all the prefabs
		//-----

		[SerializeField]
		private bool _alignCoinWithThis; //makes the coin's rotation the same as this object's rotation
		public float Radius;


		[Header("Completion Reward")]
		[Tooltip("Reward will be spawned after all coins collected")]
		[SerializeField]
		private bool _hasCompletionReward; //If true, a completion reward is spawned when the spline is completed
		[SerializeField]
		private GameObject _rewardPrefab; //Prefab of the completion reward
		[SerializeField]
		private bool _spawnRewardAtPlayer; //Spawn reward at player location instead of last coin location
		[SerializeField]
		private GameObject _rewardEffectPrefab; // The prefab spawned like a "banner" beneath the reward pick up
		[SerializeField]
		private Transform _rewardTransform;

		[Header("Appearance Trigger")]
		[SerializeField]
		private bool _coinsAppearOnTrigger;
		/// <summary>
		/// Set per spawn run; while true each instance is spawned with its PlayEffectOnEnable
		/// primed, so the appear effect plays.
		/// </summary>
		private bool _shouldSetEnableEffect;

		[SerializeField]
		[Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
		private string _appearTrigger;
		[SerializeField]
		private float _delayBetweenCoins; // Delay between coin spawns when the coins appear on trigger

		[Header("Segment Length")]
		[Tooltip("For non-loops, how far apart are nodes")]
		public float LineSegmentSize = 1f;
		public float SineHeight = 0.25f;
		[SerializeField]
		private bool _rewardFaceCamera = true;
		[SerializeField]
		private Vector3 _rewardOffset = Vector3.zero;
		private int _remainingCoins;
		private bool _isSpawningCoins;
		private PlayfulSplineAnimator _splineAnimator;
		private List<GameObject> _coins = new List<GameObject>();

		private void Awake()
		{
			//We want the reward hidden while coins are still being collected
			if (_rewardPrefab != null)
			{
				// The reward is an object in the scene that gets hidden and revealed, not one that
				// gets instantiated.
				_rewardPrefab.SetActive(false);
			}
		}

		private void Start()
		{
			_splineAnimator = GetComponent<PlayfulSplineAnimator>();

			//Copy the DisableOutsideOfLongRange component if we have one
			GameObject prefab;
			// Only the first spawn prefab is checked, and its long-range component is copied onto
			// this object before any coin exists.
			if (!_useSpawnPrefabs)
			{
				prefab = _coinPrefab;
			}
			else if (_spawnPrefabs == null || _prefabIndex >= _spawnPrefabs.Length)
			{
				DebugPlayful.LogError("Spawn Prefabs is null or Prefab Index is higher than Spawn Prefab's length!");
				prefab = null;
			}
			else
			{
				prefab = _spawnPrefabs[_prefabIndex];
			}
			if (prefab != null)
			{
				DisableOutsideOfLongRange oldCmp = prefab.GetComponent<DisableOutsideOfLongRange>();
				if (oldCmp != null)
				{
					HelperFunctions.CopyComponent(oldCmp, gameObject);
				}
			}

			//Spawn right away unless the coins wait for a trigger
			if (!_coinsAppearOnTrigger)
			{
				SpawnCoins();
			}
			else if (!string.IsNullOrEmpty(_appearTrigger))
			{
				// Makes the animator triggers unique to this instance, so sending StartTrigger
				// moves only this pattern's coins.
				_splineAnimator.StartTrigger += gameObject.GetInstanceID();
				_splineAnimator.StopTrigger += gameObject.GetInstanceID();
				Playful.Unity.Events.SharedTrigger.Listen(this, SpawnCoins, _appearTrigger, -1f);
			}
		}

		private void SetUpPatternObject(GameObject patternObject)
		{
			if (_coinsMove && Spline != null)
			{
				// A moving coin gets a copy of this animator, and setting the spline below makes
				// it follow that path.
				HelperFunctions.CopyComponent(_splineAnimator, patternObject);
			}

			patternObject.SetActive(true);
			patternObject.transform.SetParent(transform, true);

			//Change the rotations so the coins are all right side up even if their parent is rotated
			if (_alignCoinWithThis) //Makes the rotation the same as this object's rotation
			{
				patternObject.transform.rotation = transform.rotation;
			}
			else
			{
				patternObject.transform.rotation = Quaternion.identity;
			}
			_coins.Add(patternObject);
			Trinket trinketComponent = patternObject.GetComponentInChildren<Trinket>();
			DisableOutsideOfLongRange DOOLRComponent = patternObject.gameObject.GetComponent<DisableOutsideOfLongRange>();

			if (DOOLRComponent != null)
				Destroy(DOOLRComponent);

			if (trinketComponent != null)
			{
				trinketComponent.OnCollectCallback += CoinCollected;
			}

			var animator = patternObject.GetComponent<PlayfulSplineAnimator>();
			if (animator != null)
			{
				animator.SetFollowSpline(Spline);
				animator.enabled = true;
			}
		}

		private GameObject SpawnCoin(Vector3 position, Quaternion rotation)
		{
			GameObject prefab;
			if (_useSpawnPrefabs)
			{
				prefab = _spawnPrefabs[_prefabIndex];
			}
			else
			{
				prefab = _coinPrefab;
			}

			if (prefab == null)
			{
				return null;
			}

			// The prefab asset itself is primed only for the Instantiate call and then restored,
			// so the setting is not left on the shared prefab.
			bool tempEffect = false;
			PlayEffectOnEnable enableEffect = _shouldSetEnableEffect ? prefab.GetComponent<PlayEffectOnEnable>() : null;
			if (enableEffect != null)
			{
				tempEffect = enableEffect.Primed;
				enableEffect.Primed = true;
			}

			GameObject patternObject = Instantiate(prefab, position, rotation);
			SetUpPatternObject(patternObject);

			if (enableEffect != null)
			{
				enableEffect.Primed = tempEffect;
			}

			// Counted even for instances with no Trinket; such coins never call CoinCollected, so
			// the reward would never appear.
			_remainingCoins++;

			//Cycle between prefabs if we are using spawn prefabs
			if (_useSpawnPrefabs)
			{
				// With five prefabs the index runs 0 to 4 and then either returns to 0 or stays at
				// 4.
				if (++_prefabIndex >= _spawnPrefabs.Length)
				{
					if (_loopSpawnPrefabs)
					{
						_prefabIndex = 0;
					}
					else //Otherwise keep spawning the last prefab
					{
						_prefabIndex = _spawnPrefabs.Length - 1;
					}
				}
			}

			return patternObject;
		}

		//This is the method that is responsible for actually spawning the coins
		private void SpawnCoins()
		{
			// Guarded so a repeated trigger cannot spawn the pattern twice.
			if ((_hasSpawnedCoins == false))
			{
				_hasSpawnedCoins = true;

				if (_useSpawnPrefabs)
				{
					// Assumes the current prefab is set; a null _coinPrefab or spawn entry throws
					// here.
					_shouldSetEnableEffect = _coinsAppearOnTrigger && _spawnPrefabs[_prefabIndex].GetComponent<PlayEffectOnEnable>() != null;
				}
				else
				{
					_shouldSetEnableEffect = _coinsAppearOnTrigger && _coinPrefab.GetComponent<PlayEffectOnEnable>() != null;
				}
				StartCoroutine(SpawnCoinsAndStartMovement());
			}
		}

		private IEnumerator SpawnCoinsAndStartMovement()
		{
			_isSpawningCoins = true;
			// Yielding a nested coroutine waits until every coin, including all delays, has been
			// spawned.
			yield return SpawnCoinsUsingDelay();
			_isSpawningCoins = false;

			//We only start moving once all the coins have spawned in
			if (!_coinsAppearOnTrigger || _coinsMove)
			{
				// With an appear trigger, the start trigger was made unique in Start, so only
				// this pattern's coins move.
				Playful.Unity.Events.SharedTrigger.Send(_splineAnimator.StartTrigger, gameObject, ClockworkTriggerType.Manual);
			}

			//Coins collected while spawning was still going are counted now
			if (_remainingCoins <= 0 && _coins.Count > 0)
			{
				++_remainingCoins;
				CoinCollected();
			}
		}


		//Spawns the coins, with a delay between each coin when they appear on trigger
		IEnumerator SpawnCoinsUsingDelay()
		{
			if (Spline == null)
			{
				yield break;
			}

			if (_allNodesHaveCoins)
			{
				for (int i = 0; i < Spline.SplineNodes.Length; ++i)
				{
					SpawnCoin(Spline.SplineNodes[i].transform.position, Spline.SplineNodes[i].transform.rotation);

					if (_coinsAppearOnTrigger)
					{
						yield return new WaitForSeconds(_delayBetweenCoins);
					}
				}

				yield return null;
			}
			else
			{
				//Spawn all coins at the selected nodes first
				for (int i = 0; i < SelectiveCoinNodes.Count; ++i)
				{
					if (SelectiveCoinNodes[i] != null)
					{
						SpawnCoin(SelectiveCoinNodes[i].transform.position, SelectiveCoinNodes[i].transform.rotation);

						if (_coinsAppearOnTrigger)
						{
							yield return new WaitForSeconds(_delayBetweenCoins);
						}
					}
				}

				//Then do the coin chains
				for (int i = 0; i < _chainHeads.Count; ++i)
				{
					// The delay comes before the null check, so a null head still costs one delay.
					if (_coinsAppearOnTrigger)
					{
						yield return new WaitForSeconds(_delayBetweenCoins);
					}

					if (_chainHeads[i] == null)
					{
						continue;
					}

					//Gets the index of the node this chain begins from
					int headIndex = Spline.splineNodesArray.IndexOf(_chainHeads[i].GetComponent<SplineNode>());

					// _chainLengths must have at least as many entries as _chainHeads.
					for (int chainIndex = 0; chainIndex < _chainLengths[i]; ++chainIndex)
					{
						//Convert the distance along the chain into a spline parameter offset
						float offset = (Spline.Length > 0) ? (_chainOffset * chainIndex / Spline.Length) : 0.0f;

						// A head not found on the spline gives index -1 and throws here.
						Vector3 splinePos = Spline.GetPositionOnSpline(Spline.GetClosestPointParam(Spline.SplineNodes[headIndex].transform.position, 5, 0f, 1f, 0.01f) + offset);

						SpawnCoin(splinePos, Quaternion.identity);

						if (_coinsAppearOnTrigger)
						{
							yield return new WaitForSeconds(_delayBetweenCoins);
						}
					}
				}
			}
			
			if (!_coinsMove)
			{
				//The spline isn't needed when the coins don't move
				Destroy(Spline.gameObject);
			}
		}

		private void CoinCollected()
		{
			--_remainingCoins;

			//If we are out of coins, we spawn a completion prefab
			if (_remainingCoins <= 0 && !_isSpawningCoins)
			{
				if (_rewardPrefab != null)
				{
					_rewardPrefab.SetActive(true);
					if (_rewardPrefab.transform.IsChildOf(transform))
					{
						// Detached first so that destroying this pattern does not destroy the
						// reward.
						_rewardPrefab.transform.parent = null;
					}

					//If we want to spawn the reward with the player
					if (_spawnRewardAtPlayer)
					{
						//Move it to the player.
						_rewardPrefab.transform.position = PlayerController.Instance.transform.position + _rewardOffset;

						//We want it to be a child of the player
						_rewardPrefab.transform.parent = PlayerController.Instance.transform;

						//Make it always face the camera
						if (_rewardFaceCamera)
						{
							HelperFunctions.EnsureComponent<FaceCameraPosition>(_rewardPrefab);

							//Remove the auto rotate on the child because it would conflict with facing the camera
							var prefabEffect = _rewardPrefab.GetComponentInChildren<AutoRotate>();
							if (prefabEffect != null)
							{
								Destroy(prefabEffect);
							}
						}

						//Move the reward and its children to the layer that doesn't collide with the player
						ChangeLayersRecursively(_rewardPrefab, "JustHitThePlayer");

						//Enable physics after a wait, and then destroy
						StartCoroutine(ActivateRewardPhysics());
					}

					//Spawn the 'banner' beneath the reward
					if (_rewardEffectPrefab != null)
					{
						Instantiate(_rewardEffectPrefab, _rewardPrefab.transform.position, _rewardPrefab.transform.rotation);
					}
				}

				//Despawn this object
				if (!_spawnRewardAtPlayer)
				{
					// When the reward goes to the player, the pattern is destroyed later by
					// ActivateRewardPhysics, which must outlive the wait.
					Destroy(gameObject);
				}
			}
		}

		private void ChangeLayersRecursively(GameObject root, string name)
		{
			if (root == null)
			{
				return;
			}
			root.layer = LayerMask.NameToLayer(name);

			foreach (Transform child in root.transform)
			{
				if (child == null)
				{
					continue;
				}
				ChangeLayersRecursively(child.gameObject, name);
			}
		}

		//Enables physics on the reward after a delay
		private IEnumerator ActivateRewardPhysics()
		{
			// Gives the reward two seconds in front of the player before it drops under gravity.
			yield return new WaitForSeconds(2f);
			_rewardPrefab.transform.parent = null;

			//Enables the rigidbody on the reward prefab (and adds one if it didn't have one)
			Rigidbody body = HelperFunctions.EnsureComponent<Rigidbody>(_rewardPrefab);
			if (body != null)
			{
				body.useGravity = true;
				body.isKinematic = false;
			}

			Destroy(gameObject);
		}

		private void OnDrawGizmos()
		{
			VisualLinkManager.DrawInputTrigger(_appearTrigger, this);
		}
	}
}
