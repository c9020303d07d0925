/*
 * Makes an object that the player can pick up, carry and drop. Each instance adds itself to a
 * static list in Awake and leaves it in OnDestroy. Touching the player sends a
 * PickupInteractionEvent when the cooldown and the NPC and player states allow it. Update watches
 * for parent changes to restart the cooldown and to apply the pickup layer. Pickup and drop
 * handlers, registered in Start, switch the attached effect objects, restore the starting scale
 * and pitch the camera. Trigger contacts attach the object to a moving platform until it is picked
 * up or leaves.
 */
namespace Playful.SuperLucky.Gameplay.Interactables {
	using System.Collections.Generic;
	using Playful.SuperLucky.Camera;
	using Player;
	using Pickups;
	using UnityEngine;
	using Playful.Events;
	using Global;
	using SuperLucky.Interactions;
	using Unity;
	using Unity.Events;
	using Gameplay.Platforms;

	public class Carryable : TriggerOnPlayerCollision {
		#region STATIC VARIABLES
		/// <summary>
		/// Cooldown in seconds after PickupTime; if PickupTime is 10, GetCanBePickedUp returns
		/// false until Time.time reaches 10.5.
		/// </summary>
		public const float DelayAfterBeingPickedUpBeforePickupAgain = 0.5f;
		#endregion

		#region STATIC PROPERTIES
		/// <summary>
		/// Shared by every instance; it is created by the first Awake.
		/// </summary>
		public static List<Carryable> Carryables { get; private set; }
		#endregion

		#region INSPECTOR FIELDS
		[Header("Input")]
		[Tooltip("True: Button press for each use. False: Holding the button generates uses based on use cooldown rate.")]
		public bool ButtonDownToUse = true;
		[Tooltip("Is the player default jump lower while holding this object")]
		public bool LowJump;
		[Tooltip("Is player movement slowed while holding this object")]
		public bool SlowMovement;

		[Header("Object Properties")]
		[Tooltip("Can be dropped by player input (pressing the drop button)")]
		public bool CanBeDroppedByPlayer = true;
		[Tooltip("Can the player jump while holding this object")]
		public bool CanJump = true;
		[Tooltip("Can the player double jump while holding this object")]
		public bool CanDoubleJump = true;

		
		[Header("Pickup / Drop")]
		public bool CanBePickedUpOnCollision = true;

		[Header("NPCs")]
		public bool CanOnlyBePickedUpWhileStunned = false;
		[SerializeField]
		[Tooltip("If true, 'Objects To Disable On Pickup' will be disabled when this is disabled.")]
		private bool _togglePickupDisablesOnDisable = true;

		public bool DestroyOnDrop;

		public string NewLayerOnPickup;

		[Tooltip("Disable objects on Pickup. Re-enable these objects on Drop. (Particle systems / effects)")]
		public GameObject[] ObjectsToDisableOnPickup;
		#endregion

		#region OBSOLETE MEMBERS
		private NPCElement _npc;
		#endregion

		#region PROPERTIES
		public float PickupTime { get; private set; }
		/// <summary>
		/// The upward search result is cached, but while nothing is found the search runs again on
		/// every access.
		/// </summary>
		public NPCElement NPC {
			get {
				if (_npc == null) { 
					_npc = HelperFunctions.FindComponentUpwards<NPCElement>(this);
				}
				return _npc;
			}
		}

		//true while this carryable has registered carryable actions
		public bool ActionOnUse { get; private set; }

		/// <summary>
		/// True only when jumping is off and movement is slowed; OnDisable uses it to force the
		/// player to drop the object.
		/// </summary>
		public bool IsHeavy {
			get {
				return !CanJump && SlowMovement;
			}
		}

		public Transform LastParent { get; private set; }
		/// <summary>
		/// Set on the first parent change into the player's hold and cleared on the next change
		/// out, so the layer is applied once per pickup.
		/// </summary>
		private bool _wasPickedUp;
		#endregion

		public bool ShouldTryPitchCameraOnInteract;


		List<CarryableAction> _carryableActions = new List<CarryableAction>();

		private Vector3 _scaleOnStart;

		private MoveTrackedObjectsWithMe _trackingPlatform;

		#region METHODS
		/// <summary>
		/// Checks run in order: cooldown, then the stunned NPC rule, then player state. With
		/// CanOnlyBePickedUpWhileStunned set but no NPC found upward, the NPC check passes.
		/// </summary>
		public bool GetCanBePickedUp() {
			if(Time.time < (PickupTime + DelayAfterBeingPickedUpBeforePickupAgain)) {
				return false;
			}
			if(CanOnlyBePickedUpWhileStunned) {
				if(NPC != null && NPC.State != NPCState.Stunned) {
					return false;
				}
			}

			if(PlayerController.Instance != null) {
				if(PlayerController.Instance.ActionState == PlayerActionState.TailSwipe ||
					PlayerController.Instance.JumpType == PlayerJumpType.BurrowJump) {
					return false;
				}
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Staying reuses the enter logic, so a player standing in the trigger asks for a pickup
		/// again once the cooldown ends.
		/// </summary>
		protected override void OnPlayerStay(PlayerController player) {
			OnPlayerEnter(player);
		}

		protected override void OnPlayerEnter(PlayerController player) {
			if(IsTriggerTailSwipe) {
				return;
			}

			if(!CanBePickedUpOnCollision) {
				return;
			}
			if(enabled && GetCanBePickedUp()) {
				// A stomping player never gets a pickup request, even when every other check
				// passes.
				if(!player.AttackController.IsStomping) {
					player.SendEvent(new PickupInteractionEvent(this));
				}
			}

		}

		private void OnDisable() {
			if(_togglePickupDisablesOnDisable) {
				TogglePickupDisables(false);
			}

			// Only heavy objects force a drop when disabled, and only if this transform is the
			// player's current pickup.
			if(IsHeavy && PlayerController.Instance != null && PlayerController.Instance.PickedUpObject == transform) {
				PlayerController.Instance.TryDropPickup(false, true);
			}
		}

		private void OnDropped(PickupController.DroppedEvent e) {
			if(DestroyOnDrop) {
				// An existing SelfDestruct component is enabled to handle removal; the object is
				// destroyed immediately only when there is none.
				SelfDestruct selfDestruct = HelperFunctions.FindComponent<SelfDestruct>(gameObject);
				if(selfDestruct) {
					selfDestruct.enabled = true;
				} else {
					Destroy(gameObject);
				}
			} else {
				if(ShouldTryPitchCameraOnInteract && !GameConfiguration.InVrCameraMode()) {
					CameraManager.Instance.GetFlatScreenCamera().AutoPitch(false, true);
				}
				// Restarts the cooldown from the moment of the drop, alongside the restart Update
				// makes on the parent change.
				DelayNextPickupTime();
				TogglePickupDisables(true);
				transform.localScale = _scaleOnStart;
			}
		}

		private void OnPickup(PickupInteractionEvent e) {
			TogglePickupDisables(false);
			if(ShouldTryPitchCameraOnInteract && !GameConfiguration.InVrCameraMode()) {
				CameraManager.Instance.GetFlatScreenCamera().AutoPitch(true, false);
			}
			transform.localScale = _scaleOnStart;

			// Stops platform tracking so the platform no longer moves the object while it is held.
			if(_trackingPlatform != null) {
				_trackingPlatform.UntrackTransform(transform);
			}
			_trackingPlatform = null;
		}

		private void TogglePickupDisables(bool enabled) {
			if(ObjectsToDisableOnPickup == null) {
				return;
			}
			//disable or enable the objects on pickup
			foreach(var gameObject in ObjectsToDisableOnPickup) {
				if(gameObject != null) {
					gameObject.SetActive(enabled);
				}
			}
		}

		private void OnCollisionStay(Collision collision) {
			EvaluateCollisionStay(collision);
		}

		private void OnTriggerStay(Collider other) {
			// Only the first tracking platform found is adopted; later triggers are ignored until
			// OnTriggerExit clears it.
			if(_trackingPlatform != null)
				return;
			
			_trackingPlatform = other.gameObject.GetComponent<MoveTrackedObjectsWithMe>();
			if(_trackingPlatform != null) {
				_trackingPlatform.TrackTransform(transform);
			}
		}

		private void OnTriggerExit(Collider other) {
			if(_trackingPlatform != null) {
				MoveTrackedObjectsWithMe platform = other.gameObject.GetComponent<MoveTrackedObjectsWithMe>();
				// Clears tracking only when the collider being left belongs to the tracked
				// platform; leaving any other trigger keeps it.
				if(_trackingPlatform == platform) {
					_trackingPlatform.UntrackTransform(transform);
					_trackingPlatform = null;
				}
			}
		}

		private void Update() {
			// If our parent has changed, the carryable is being moved/held.
			if(transform.parent != LastParent) {
				LastParent = transform.parent;

				// Regardless of whether it has been picked up or dropped, prevent it from being picked up re-activated immediately.
				PickupTime = Time.time;
				
				// If the player is holding me, might need to update layers or do other things.
				if(PlayerController.IsHolding(transform)) {
					if(!_wasPickedUp) {
						_wasPickedUp = true;

						// Optionally update the layer when picked up.
						if(!string.IsNullOrEmpty(NewLayerOnPickup)) {
							// The layer is applied to this transform's children through the
							// helper; an unknown layer name gives -1 from NameToLayer.
							HelperFunctions.SetChildObjectLayers(transform, LayerMask.NameToLayer(NewLayerOnPickup));
						}
					}
				} 
				
				// I'm not being held, so just update was picked up flag.
				else {
					_wasPickedUp = false;
				}
			}
		}

		private void Awake() {
			base.Awake();

			if(Carryables == null) {
				Carryables = new List<Carryable>();
			}
			Carryables.Add(this);

			if(tag == null) {
				tag = "Carryable";
			}
		}

		/// <summary>
		/// Recording the parent here stops the first Update from treating the starting parent as a
		/// pickup or drop.
		/// </summary>
		void Start() {
			_scaleOnStart = transform.localScale;
			LastParent = transform.parent;
			Events.RegisterEventHandler<PickupController.DroppedEvent>(OnDropped);
			Events.RegisterEventHandler<PickupInteractionEvent>(OnPickup);
		}

		void OnDestroy() {
			Carryables.Remove(this);
			Events.RemoveEventHandler<PickupController.DroppedEvent>(OnDropped);
			Events.RemoveEventHandler<PickupInteractionEvent>(OnPickup);
		}

		public void RegisterCarryableAction(CarryableAction action) {
			_carryableActions.Add(action);
			ActionOnUse = true;
		}

		/// <summary>
		/// Removes only the first matching entry; the break ends the loop right after the list
		/// changes. An action registered twice keeps ActionOnUse true after one removal.
		/// </summary>
		public void UnregisterCarryableAction(CarryableAction action) {
			foreach(var carryableAction in _carryableActions) {
				if(carryableAction == action) {
					_carryableActions.Remove(carryableAction);
					break;
				}
			}

			ActionOnUse = _carryableActions.Count > 0;
		}

		public void DelayNextPickupTime() {
			PickupTime = Time.time;
		}
	}

}
