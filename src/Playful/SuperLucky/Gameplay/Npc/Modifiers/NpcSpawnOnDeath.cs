/*
 * Spawns a replacement object when the NPC dies. Start creates the prefab instance inactive,
 * parented to this object's parent, and the Instance property recreates it if it is missing. On a
 * Dead state change, the instance moves to the anchor, or to this transform when there is none,
 * and is activated. It can then receive the NPC's last swipe event or a knockback, get a vertical
 * launch, and the chosen object is shrunk to 0.001 scale. A missing NPCElement while knockback is
 * on returns early, which skips the launch and the shrink.
 */
using Playful.Unity.Physics;
using Playful.SuperLucky.Gameplay.Npc;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers {
	public class NpcSpawnOnDeath : NPCModifier {

		#region Serialized Inspector Members

		[SerializeField]
		private GameObject _spawnPrefab;

		[SerializeField]
		private Transform _spawnAnchor;

		[SerializeField]
		private GameObject _objectToScaleOut;

		[SerializeField]
		private bool _spawnWithHorizontalFacing;

		[Header("Apply Knockback Settings:")]
		[SerializeField]
		private bool _applyKnockback = false;

		[SerializeField]
		private float _knockbackSpeed = 4f;

		[SerializeField]
		private float _knockbackDuration = 0.25f;

		[Header("Launch Settings:")]
		[SerializeField]
		private bool _launchUpwards = false;
		[SerializeField]
		private float _launchHeight = 2f;

		#endregion

		#region Private Properties

		private GameObject _instance;

		#endregion

		#region Public Properties

		public GameObject Instance {
			get {
				if (_instance == null) {
					InstantiateDeathObject();
				}
				return _instance;
			}
		}

		#endregion

		private void Start() {
			Events.RegisterEventHandler<NPCStateChangedEvent>(OnNPCStateChangeEvent);

			if (_instance == null) {
				InstantiateDeathObject();
			}
		}

		private void InstantiateDeathObject() {
			_instance = Instantiate<GameObject>(
				_spawnPrefab, 
				Vector3.zero,
				Quaternion.Euler(0, 0, 0));
			_instance.SetActive(false);
			_instance.transform.parent = transform.parent;
		}

		private void OnNPCStateChangeEvent(NPCStateChangedEvent e) {
			if (e.NPC.State != NPCState.Dead) {
				return;
			}

			Quaternion spawnFacing;
			Transform spawnTransform = _spawnAnchor != null ? _spawnAnchor : transform;
			// Zeroing y keeps only the yaw, so a tilted anchor does not tip the spawned object.
			if (_spawnWithHorizontalFacing) {
				Vector3 forward = spawnTransform.forward;
				forward.y = 0;
				spawnFacing = Quaternion.LookRotation(forward);
			} else {
				spawnFacing = spawnTransform.rotation;
			}

			if(_instance == null) {
				DebugPlayful.LogError(name + " failed to spawn its death object!");
				return;
			}

			_instance.transform.position = spawnTransform.position;
			_instance.transform.rotation = spawnFacing;
			_instance.SetActive(true);

			if (_applyKnockback) {
				NPCElement element = _instance.GetComponent<NPCElement>();
				if (element == null) {
					DebugPlayful.LogError("Knockback failed because no NPC element found on spawned prefab");
					return;
				} else {

					if (e.NPC.LastSwipeEvent != null) {
						var swipeEvent = e.NPC.LastSwipeEvent;
						// Deferred to the end of the frame so the newly activated element can
						// handle the event; it is skipped if the element is destroyed by then.
						StaticCoroutine.DoAtEndOfFrame(() => {
							if (element == null) {
								return;
							}
							element.Events.SendEvent(swipeEvent);
						});
					} else {

						// The knock source is one unit in front of the dead NPC at the spawn's
						// height, which pushes the object backwards and flat.
						Vector3 sourcePos = transform.position + transform.forward;
						sourcePos.y = _instance.transform.position.y;
						element.KnockbackFromPosition(
							 sourcePos,
							 _knockbackSpeed,
							 _knockbackDuration
						 );
					}
				}
			}

			if (_launchUpwards) {
				Rigidbody rb = _instance.GetComponent<Rigidbody>();

				if (rb != null && !rb.isKinematic) {
					// Added to existing velocity; CalculateVerticalSpeed is given _launchHeight
					// and gravity's magnitude.
					rb.velocity += Vector3.up * Ballistics.CalculateVerticalSpeed(_launchHeight, -UnityEngine.Physics.gravity.y);
				}
			}

			if (_objectToScaleOut != null) {
				_objectToScaleOut.transform.localScale = Vector3.one * 0.001f;
			}
		}
	}
}
