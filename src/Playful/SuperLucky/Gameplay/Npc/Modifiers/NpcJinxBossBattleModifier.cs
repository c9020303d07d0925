/*
 * Boss behavior that answers each accepted damaging hit while the NPC is alive. With a clone
 * prefab set, the NPC leaps one way and a newly spawned clone leaps the other. Both are put in
 * knockback for _delayBeforeCloneSpawn seconds, and each fires a blast ring at its own position
 * after _delayBeforeAttack. Without a clone, only the NPC fires, and only if _triggerBlastRing is
 * on. Start also turns the NPC to face the player on the ground plane.
 */
using Playful.SuperLucky.Gameplay.BossBattle;
using Playful.SuperLucky.Gameplay.Player;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    public class NpcJinxBossBattleModifier : NPCModifier
    {
        private static readonly int SpawnAttackTriggerId = Animator.StringToHash("SpawnAttack");

        [SerializeField]
        private bool _triggerBlastRing = true;
        [SerializeField]
        private float _delayBeforeAttack = 1.2f;
        [SerializeField]
        private float _delayBeforeCloneSpawn = 1.2f;
        /// <summary>
        /// Passed to BossBlastSpawner.DoAttack with every attack.
        /// </summary>
        [SerializeField]
        private float _blastRingDelayOverride;
        [SerializeField]
        private GameObject _cloneToSpawn;

        private Animator _myAnimator;

        private void Awake()
        {
            _myAnimator = GetComponentInChildren<Animator>();
        }

        private void Start()
        {
            Events.RegisterEventHandler<SuperLucky.Interactions.HealthStateChangeEvent>(OnHealthStateChange);

            Vector3 vToPlayer = PlayerController.Instance.transform.position - transform.position;
            vToPlayer.y = 0;
            transform.forward = vToPlayer.normalized;
        }

        private void OnHealthStateChange(SuperLucky.Interactions.HealthStateChangeEvent e)
        {
            if (e.IsDamaging && e.IsAccepted && NPC.IsAlive)
            {
                if (_cloneToSpawn != null)
                {
                    SpawnCloneWait(_delayBeforeCloneSpawn);
                }
                else if (_triggerBlastRing)
                {
                    StartCoroutine(BlastAttackWait(_delayBeforeAttack, transform, _myAnimator));
                }
            }
        }

        private IEnumerator BlastAttackWait(float delay, Transform target, Animator targetAnimator)
        {
            yield return new WaitForSeconds(delay);
            // Reads the target's position when the delay ends, not when the hit landed, so each
            // NPC fires from wherever it is by then.
            BossBlastSpawner.Instance.DoAttack(target.position, _blastRingDelayOverride);
            targetAnimator.SetTrigger(SpawnAttackTriggerId);
        }

        private void SpawnCloneWait(float delay)
        {
            if (_cloneToSpawn != null)
            {
                // Leap velocity comes from the player's facing, flattened, with z made
                // non-negative; e.g. a player facing (0,0,-1) gives (0,0,10). The NPC leaps along
                // this rotated 45 degrees about the up axis and the clone along -45 degrees, so
                // the two split apart.
                Vector3 velocity = PlayerController.Instance.transform.forward * 10.0f;
                velocity.y = 0.0f;
                velocity.z = Mathf.Abs(velocity.z);

                NPC.Jump(Quaternion.AngleAxis(45, Vector3.up) * velocity);
                NPC.SetKnockbackState(false, _delayBeforeCloneSpawn);

                // The clone appears 2 units from the NPC along the leap direction.
                GameObject spawnedClone = Instantiate(_cloneToSpawn, transform.position + velocity.normalized * 2, transform.rotation);

                // The arena is told about the clone only when this NPC belongs to one.
                if (NPC.ParentArena != null)
                {
                    NPC.ParentArena.NotifySpawn(spawnedClone);
                }

                StartCoroutine(BlastAttackWait(_delayBeforeAttack, transform, _myAnimator));
                StartCoroutine(BlastAttackWait(_delayBeforeAttack, spawnedClone.transform, spawnedClone.GetComponentInChildren<Animator>()));

                NPCElement cloneNpc = spawnedClone.GetComponentInChildren<NPCElement>();

                // The clone's leap and knockback are applied 0.1 seconds after it spawns rather
                // than at once.
                this.DelayAction(() =>
                {
                    cloneNpc.Jump(Quaternion.AngleAxis(-45, Vector3.up) * velocity);
                    cloneNpc.SetKnockbackState(false, _delayBeforeCloneSpawn);
                }, 0.1f);
            }
        }
    }
}
