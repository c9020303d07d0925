/*
 * When the NPC gains a target, turns on the configured objects and sends one damage pulse to
 * nearby bodies. Losing the target turns the objects off. The pulse gathers colliders in a sphere
 * into a shared buffer, counts each rigidbody once, filters NPCs and the player by flags, and
 * sends a DamageInteractionEvent through each body's local events.
 */
using UnityEngine;
using Playful.Events;
using Playful.Unity.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
	public class NpcDamageOnAlert : NPCModifier
	{
        #region Serialized Fields
        
            [SerializeField]
            private bool _canHurtPlayer;
            [SerializeField]
            private bool _canHurtNpc;
            [SerializeField]
            private float _damageRadius = 3f;
            [SerializeField]
            private GameObject[] _toActivateWhileAlert;
        
        #endregion

        #region Unity Callbacks

            private void Start()
            {
                Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
            }

        #endregion

        #region Local Methods

            /// <summary>
            /// Static buffer shared by all instances, holding up to 50 colliders per query.
            /// Colliders beyond 50 are not returned.
            /// </summary>
            private static Collider[] _nearbyColliders = new Collider[50];
            private void TryHurt(Collider target)
            {
                // Damage goes to bodies, so colliders without a rigidbody are skipped.
                var attachedRigidbody = target.attachedRigidbody;
                if (attachedRigidbody == null)
                {
                    return;
                }

                if (!_canHurtNpc && attachedRigidbody.GetComponent<NPCElement>() != null)
                {
                    return;
                }

                if (!_canHurtPlayer && attachedRigidbody.GetComponent<PlayerController>() != null)
                {
                    return;
                }

                var eventsComponent = attachedRigidbody.FindLocalEvents();
                if (eventsComponent == null)
                {
                    return;
                }

                // One point of default damage per body.
                eventsComponent.Events.SendEvent(new DamageInteractionEvent(this, DamageType.Default, 1, DeathType.Damage, default, 0));
            }

            private void DoDamagePulse()
            {
                // A radius of zero or less turns the pulse off.
                if (_damageRadius <= 0f)
                {
                    return;
                }
                
                // Checks all layers and ignores trigger colliders.
                var nearbyColliders = UnityEngine.Physics.OverlapSphereNonAlloc(transform.position, _damageRadius, _nearbyColliders, -1, QueryTriggerInteraction.Ignore);
                for (var i = 0; i < nearbyColliders; ++i)
                {
                    var body = _nearbyColliders[i].attachedRigidbody;
                    var alreadyHit = false;
                    // Compares against earlier entries. A body with colliders at indices 0, 2 and
                    // 5 is hurt only at index 0. A null body skips the loop, and TryHurt then
                    // returns.
                    for (var j = 0; j < i && body != null && !alreadyHit; ++j)
                    {
                        alreadyHit = _nearbyColliders[j].attachedRigidbody == body;
                    }

                    if (!alreadyHit)
                    {
                        TryHurt(_nearbyColliders[i]);
                    }
                }
            }

            private void OnTargetChanged(NPCTargetChangedEvent e)
            {
                // Every change to a non-null target sends a pulse, including a switch from one
                // target to another.
                var alert = e.NPC.Target != null;

                for (var i = 0; i < _toActivateWhileAlert.Length; ++i)
                {
                    var go = _toActivateWhileAlert[i];
                    if (go == null)
                    {
                        continue;
                    }

                    go.SetActive(alert);
                }

                if (!alert)
                {
                    return;
                }

                DoDamagePulse();
            }
        #endregion
	}
}
