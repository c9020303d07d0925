/*
 * Keeps an object coming back. On its first Start the component wraps its own object in a new
 * parent named after it, copies itself onto that parent and removes itself, so the copy becomes
 * the controller and the original object its active child. Each frame the controller notes when
 * the active object disappears and counts time away from home, blinking and then self-destructing
 * the object when that runs out. It shows a spawn effect and instantiates a fresh copy from a
 * loaded prefab or an inactive clone, and nudges the object home with periodic forces.
 */
using System.Collections.Generic;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Records.Helpers;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.Unity.Storage;
using UnityEngine;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Context;
using Playful.SuperLucky.Utilities;

namespace Playful.SuperLucky.Gameplay.Interactables
{
	public class RespawnController : MonoBehaviour
	{
		[HeaderAttribute("Respawn Settings")]
		
		[SerializeField, Tooltip("Manually call respawn on trigger"), SharedTrigger(VisualLinkType.Trigger)] 
		private string _forceRespawnTrigger;
		
		[SerializeField, Tooltip("Send this trigger when object respawned."), SharedTrigger(VisualLinkType.Trigger, true)]
		private string _sendTriggerOnRespawn;
		
		[SerializeField, Tooltip("Length of time between destroying first object and spawning the next one.")]
		private float _respawnInterval = 10.0f;
		
		[SerializeField, Tooltip("Length of time after spawning that the object becomes active. This gives time for spawn effects.")]
		private float _respawnDelay = 2.0f;

		[SerializeField]
		private GameObject _spawnEffectPrefab;

		[SerializeField]
		private Vector3 _spawnEffectOffset;
		
		[SerializeField]
		private Vector3 _maxRandomSpawnEffectOffset;
		
		private GameObject _currentSpawnEffect;
		
		[SerializeField]
		private bool _blinkBeforeReturningHome;
		
		[SerializeField, Tooltip("True: Respawns when away from home or destroyed. False: Only respawns when destroyed.")]
		private bool _respawnIfAwayFromHome = true;
		
		[SerializeField]
		private float _distanceAtHome = 1.0f;

		[SerializeField] 
		private float _lifetimeAwayFromHome = 30;

		[HeaderAttribute("Nudge to Home")]
		
		[SerializeField]
		private float _leashNudgeForce = 100.0f;

		[SerializeField]
		private float _leashNudgeFrequency = 1.5f;

		[HeaderAttribute("Effects")]
		
		[SerializeField]
		private float _scaleInDuration = 0.25f;

		[HeaderAttribute("Respawn prefab / reference")]
		
		[SerializeField, Tooltip("True: Spawn the prefab. False; Spawn the game object reference.")]
		private bool _isPrefab = true;
		
		[SerializeField, Tooltip("The game object to spawn (Reference to a game object in the scene, NOT A PREFAB)")]
		private GameObject _gameObjectReference;
		
		[SerializeField, Tooltip("The prefab to spawn (Full path to the prefab to spawn)")] 
		private string _prefabPath;
		
		[SerializeField, Tooltip("True: Destroys and Respawns the mob on start. Used to fix temporary issue with mobs not moving before they are respawned (wriggle).")] 
		private bool _respawnOnStart;
		
		[SerializeField, Tooltip("Mapped transform id to use when figuring out spawn location. Spawns at first active mapped transform.")]
		private string _spawnLocationId;
		
		private GameObject _activeObject;
		private GameObject _spawnedInactiveObject;
		private SelfDestruct _selfDestruct;
		private float _lastNudgeTime;
		private float _objectDestroyedTime;
		private bool _hadValidObject = true;
		private bool _activeObjectHomeOrCarried;
		private float _timeAwayFromHome;
		private bool _wasCopied;
		private bool _hasNewValue;
		
		public ExistenceLock RespawnLock;

		public bool ShouldAutoparent { get; set; }
		
		private void Awake()
		{
			// In scenes flagged by Game, an object with a child named Egg becomes kinematic with
			// interaction distance 3 and loses the child's Rigidbody, but only when all three
			// components are present.
			if (Game.IsSceneForRemoveEggChildRigidbodyHack)
			{
				var child = transform.Find("Egg");

				if (child != null)
				{
					Rigidbody parentRigidbody = GetComponent<Rigidbody>();
					ContextInteractor parentContext = GetComponent<ContextInteractor>();
					Rigidbody childRigidbody = child.gameObject.GetComponent<Rigidbody>();

					if (parentRigidbody != null && parentContext != null && childRigidbody != null)
					{
						parentRigidbody.isKinematic = true;
						parentContext.InteractionDistance = 3;
						Destroy(childRigidbody);
					}
				}
			}
		}
		
		public void SetRespawnInterval(float interval)
		{
			_respawnInterval = interval;
		}
		
		public void SetRespawnOnStart(bool respawnOnStart)
		{
			_respawnOnStart = respawnOnStart;
		}
		
		public void RelayCollisionEvent(CollisionInteractionEvent e)
		{
			// The >= 0 guard stops a second collision within 0.15 seconds from saving -1 as the
			// value to restore.
			if (e.Player != null && _leashNudgeFrequency >= 0)
			{
				float previousLeashNudgeFrequency = _leashNudgeFrequency;
				_leashNudgeFrequency = -1;
				
				HelperFunctions.DelayAction(this, ()=>
				{
					_leashNudgeFrequency = previousLeashNudgeFrequency;
				}, 0.15F);
			}
		}

		void Reposition()
		{
			if (string.IsNullOrEmpty(_spawnLocationId))
			{
				return;
			}

			// The first entry whose object is active and whose component is enabled sets position
			// and rotation; with no id, no list or no such entry the controller stays where it is.
			List<MappedTransform> transforms = MappedTransformDictionary.GetExistingList(_spawnLocationId);

			if (transforms == null)
			{
				return;
			}

			for (int i = 0; i < transforms.Count; ++i)
			{
				MappedTransform mtrans = transforms[i];

				if (mtrans == null || !mtrans.gameObject.activeInHierarchy || !mtrans.enabled)
				{
					continue;
				}
				
				transform.SetPositionAndRotation(mtrans.transform.position, mtrans.transform.rotation);

				break;
			}
		}
		
		void Start()
		{
			Reposition();
			
			RespawnLock = new ExistenceLock(null);
			// The bool casts use Unity's existence test, so a missing parent or a parent without a
			// controller reads false. This value is taken before any reparenting below.
			var hasRespawnControllerParent = (bool) transform.parent 
			                                 && (bool) transform.parent.gameObject.GetComponent<RespawnController>();
			
			// Only the original component takes this branch; the copy is marked copied through
			// SetCopied before its own Start runs, so it takes the else branch.
			if (!_wasCopied && !hasRespawnControllerParent)
			{
				_wasCopied = true;
				
				// Variables to copy over to the respawn controller 
				_activeObject = gameObject;
				_selfDestruct = GetComponent<SelfDestruct>();

				if (!_selfDestruct)
				{
					_selfDestruct = HelperFunctions.EnsureComponent<SelfDestruct>(gameObject);
					_selfDestruct.enabled = false;
				}
				
				// Create parent to hold the respawn controller
				var parent = new GameObject
				{
					transform =
					{
						position = transform.position,
						rotation = transform.rotation,
						parent = transform.parent,
					},
					name = name + " Respawn Controller"
				};

				// The wrapper parent takes this object's position, rotation and former parent, so
				// reparenting leaves the object where it was in the world.
				transform.parent = parent.transform;
				
				// Handles bobbing setting local position incorrectly. Resets things to zero so they're correct.
				PlatformSineBobbing bobbing = GetComponent<PlatformSineBobbing>();
				
				if (bobbing != null)
				{
					bobbing.ResetInitialPosition();
				}
				
				// Create the respawn controller
				var respawnController = HelperFunctions.CopyComponent(this, parent) as RespawnController;
				
				if (respawnController != null)
				{
					respawnController.enabled = true;
					respawnController.SetCopied(true, _activeObject, _selfDestruct);
					
					// Link spawned gameobject back to the respawn controller
					HelperFunctions.EnsureComponent<RespawnControllerLink>(this).Controller = respawnController;
				}
				
				Destroy(this);
				enabled = false;
			}
			else
			{
				if (!string.IsNullOrEmpty(_forceRespawnTrigger))
				{
					SharedTrigger.Listen(this, TriggerRespawn, _forceRespawnTrigger);
				}

				// The spawn template is either a loaded prefab asset or a scene clone of the
				// reference kept inactive; each respawn instantiates this template.
				if (_isPrefab)
				{
					_spawnedInactiveObject = ResourceLoader.Load(_prefabPath) as GameObject;
				}
				else
				{
					_spawnedInactiveObject = Instantiate(_gameObjectReference, transform.position, transform.rotation);
					_spawnedInactiveObject.SetActive(false); // Disable the prefab
				}
			}
			
			// A RespawnController whose parent already has one removes itself; the else branch
			// above has still run first.
			if (hasRespawnControllerParent)
			{
				Destroy(this);
				enabled = false;
				return;
			}
		}
		
		void TriggerRespawn()
		{
			// Backdating the destruction time starts an already missing object's respawn at once.
			// While the object still exists it has no lasting effect, because Update overwrites
			// the time when the object next disappears.
			_objectDestroyedTime = Time.time - _respawnInterval;
		}
		
		private void SetCopied(bool wasCopied, GameObject activeObject, SelfDestruct selfDestruct)
		{
			_wasCopied = wasCopied;
			_activeObject = activeObject;
			_selfDestruct = selfDestruct;
		}

		private void BeginRespawn()
		{
			// BeginRespawn only enables SelfDestruct on the current object; the new instance comes
			// from Update once _activeObject reads null and the interval has passed.
			_selfDestruct.enabled = true;
			
			RememberDestruction remember = _selfDestruct.GetComponent<RememberDestruction>();

			if (remember != null)
			{
				remember.SetShouldRememberDestruction(false);
			}
			
			if (!string.IsNullOrEmpty(_sendTriggerOnRespawn))
			{
				SharedTrigger.Send(this, _sendTriggerOnRespawn, gameObject);
			}
		}
		
		private void Update()
		{
			if (_respawnOnStart)
			{
				BeginRespawn();
				_respawnOnStart = false;
				return;
			}
			
			// Records the destruction time only on the first frame the object reads missing, so
			// later frames don't keep pushing it forward.
			if (_hadValidObject && _activeObject == null)
			{
				_objectDestroyedTime = Time.time;
			}
			
			_hadValidObject = (bool) _activeObject;
			
			// Check if away from home
			if (_activeObject != null && _respawnIfAwayFromHome)
			{
				// _activeObjectHomeOrCarried is refreshed in the nudge block further down, so this
				// uses the last value computed there; a true RespawnLock.CheckLocks also resets
				// the count.
				if (_activeObjectHomeOrCarried || RespawnLock.CheckLocks())
				{
					_timeAwayFromHome = 0;
				}
				else
				{
					_timeAwayFromHome += Time.deltaTime;
				}

				// With a lifetime of 30, the object blinks at level 1 from 15 seconds away, at 2
				// from 22.5 and at 3 from 27. From 30 on, BeginRespawn runs every frame until the
				// object is gone. A lifetime of zero or less disables the timeout.
				if (_lifetimeAwayFromHome > 0)
				{
					if (_timeAwayFromHome >= _lifetimeAwayFromHome)
					{
						BeginRespawn();
					}
					else if (_timeAwayFromHome >= (_lifetimeAwayFromHome * 0.9f))
					{
						HelperFunctions.SetBlinkParam(_activeObject, 3f);
						_hasNewValue = true;
					}
					else if (_timeAwayFromHome >= (_lifetimeAwayFromHome * 0.75f))
					{
						HelperFunctions.SetBlinkParam(_activeObject, 2f);
						_hasNewValue = true;
					}
					else if (_timeAwayFromHome >= (_lifetimeAwayFromHome * 0.5f))
					{
						HelperFunctions.SetBlinkParam(_activeObject, 1f);
						_hasNewValue = true;
					}
					else if(_hasNewValue)
					{
						// The blink is reset to 0 only once, when time away drops back under half
						// the lifetime after a blink level was set.
						HelperFunctions.SetBlinkParam(_activeObject, 0f);
						_hasNewValue = false;
					}
				}
			}
			else
			{
				_timeAwayFromHome = 0;
			}
			
			// A negative interval turns off respawning. With interval 10, delay 2, scale-in 0.25
			// and destruction at time 0, the spawn effect appears after 10 seconds. The new object
			// appears after 11.75, so its 0.25 second scale-in ends at 12, and the effect is
			// destroyed after 12.
			if (_respawnInterval >= 0)
			{
				if (_spawnedInactiveObject == null)
				{
					DebugPlayful.LogError("Resapwn controller failed to locate a valid prefab or object reference but has respawn interval defined");
					
					// Stop this from running
					Destroy(this);
					return;
				}
				
				// Destroyed
				if (_activeObject == null && Time.time - _objectDestroyedTime > (_respawnInterval + _respawnDelay - _scaleInDuration))
				{
					// Spawning
					Reposition();
					
					// Either way the new object is parented to the controller below; the link lets
					// components on it, such as Lantern, reach this controller.
					if (ShouldAutoparent)
					{
						_activeObject = Instantiate(
							_spawnedInactiveObject,
							transform.position,
							transform.rotation,
							transform);
					}
					else
					{
						_activeObject = Instantiate(
							_spawnedInactiveObject,
							transform.position,
							transform.rotation);
					}

					var scale = HelperFunctions.EnsureComponent<ScaleTo>(_activeObject);
					scale.ScaleDuration = _scaleInDuration;
					
					_activeObject.SetActive(true);
					_activeObject.transform.parent = transform;
					_selfDestruct = _activeObject.GetComponent<SelfDestruct>();

					HelperFunctions.EnsureComponent<RespawnControllerLink>(_activeObject).Controller = this;
				}
				
				if (_activeObject == null && _spawnEffectPrefab != null && _currentSpawnEffect == null && Time.time - _objectDestroyedTime > _respawnInterval)
				{
					// Spawning pre effect
					Reposition();
					
					Vector3 randomOffset = new Vector3(
						Random.Range(-_maxRandomSpawnEffectOffset.x, _maxRandomSpawnEffectOffset.x), 
						Random.Range(-_maxRandomSpawnEffectOffset.y, _maxRandomSpawnEffectOffset.y), 
						Random.Range(-_maxRandomSpawnEffectOffset.z, _maxRandomSpawnEffectOffset.z));
					Vector3 createPosition = transform.position + _spawnEffectOffset + randomOffset;
					
					_currentSpawnEffect = Instantiate(_spawnEffectPrefab, createPosition, transform.rotation);
					var swoosh = _currentSpawnEffect.GetComponent<Swoosh>();

					if (swoosh)
					{
						swoosh.Target = transform;
					}
				}
				
				if (_currentSpawnEffect != null && Time.time - _objectDestroyedTime > (_respawnInterval + _respawnDelay))
				{
					// End pre effect
					Destroy(_currentSpawnEffect);
					_currentSpawnEffect = null;
				}
			}

			// _lastNudgeTime only advances when a nudge is applied, so while the object is home or
			// carried this check runs every frame.
			if (_activeObject != null && Time.time - _lastNudgeTime > _leashNudgeFrequency)
			{
				var vToHome = transform.position - _activeObject.transform.position;
				var distToHome = vToHome.magnitude;
				var ppc = PlayerController.Instance; 
				var playerCarried = (ppc.PickedUpObject as Component) != null && ((Component) ppc.PickedUpObject).gameObject == _activeObject;
				// The object counts as carried when the player holds it or when something other
				// than this controller has become its parent.
				var activeObjectCarried = _activeObject.transform.parent != null && _activeObject.transform.parent.gameObject != gameObject;
				
				_activeObjectHomeOrCarried = distToHome < _distanceAtHome || playerCarried || activeObjectCarried;
				// Apply nudge
				if (!_activeObjectHomeOrCarried)
				{
					Rigidbody activeObjectBody = _activeObject.GetComponent<Rigidbody>();
					
					if (activeObjectBody != null)
					{
						// Dividing by the distance gives a unit direction, so the force is
						// _leashNudgeForce at any range; this branch is only reached when the
						// object is at least _distanceAtHome away.
						activeObjectBody.AddForce(vToHome / distToHome * _leashNudgeForce);
					}

					_lastNudgeTime = Time.time;
				}
			}
		}
		
		private void OnDrawGizmos() 
		{
			VisualLinkManager.DrawOutputTrigger(_sendTriggerOnRespawn, this);
		}
		
		/// <summary>
		/// Added to the controlled object so other components on it can reach its controller.
		/// </summary>
		public class RespawnControllerLink : MonoBehaviour
		{
			public RespawnController Controller;
		}
	}
}
