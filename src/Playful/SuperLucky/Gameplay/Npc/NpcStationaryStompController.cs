/*
 * Keeps a rooted enemy facing its target and stomping on a timer, and makes it run away once its
 * own health falls to MinHealthToStomp or below. DoUpdate fires a Wobble warning
 * _warningAnimationDelay before each stomp, then the Stomp trigger. DoAttack spawns the shockwave
 * through a ProjectileSpawner or StompRingPrefab, shakes the camera, picks a new random timing
 * offset and re-arms the warning. A repeated VisualUpdate registered in Start turns the active
 * motor toward the target while the NPC waits.
 */
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.ProjectileSystem;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc
{

    public class NpcStationaryStompController : NPCControllerElement
    {
        [Tooltip("NPC will spawn this prefab when its time to stomp. Usually 'ExpandingDamageRing.prefab'")] public GameObject StompRingPrefab;

        [SerializeField]
        ProjectileSpawner _projectileSpawnerOverride;

        [SerializeField]
        private Animator _animator;
        
        [Tooltip("How much time between stomps")]
        public float StompCooldown = 2f;

        [Tooltip("Stomp can happen after StompCooldown +/- StompRandomness*.5f")]
        public float StompRandomness = 0f;

        [Tooltip("The NPC will flee when health is <= MinHealthToStomp")]
        public int MinHealthToStomp = 1;

        [Tooltip("How fast the NPC flees when its health is <= MinHealthToStomp")]
        public float FleeSpeed = 5f;

        private float _currentStompRandom;
        
        /// <summary>
        /// Starts far in the past so the first stomp can fire on the first update that has a
        /// target.
        /// </summary>
        private float _lastTimeStomped = -10f;
        private float _warningAnimationDelay = .5f;
        private bool _signaledStomp = false;

        protected virtual void Start()
        {
            Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
            Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);

            DelayedWork.AddRepeated(new DelayedTimedWorkAction(this, VisualUpdate), 4);

            // Falls back to components on this object when no animator or projectile spawner is
            // assigned.
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            if (_projectileSpawnerOverride == null)
            {
                _projectileSpawnerOverride = GetComponent<ProjectileSpawner>();
            }
        }

        private void OnTargetChanged(NPCTargetChangedEvent e)
        {
        }

        private void OnStateChange(NPCStateChangedEvent e)
        {
        }

        public override void DoUpdate(float deltaTime)
        {
            if (NPC.Target != null)
            {
                // Reads this object's own CharacterHealth, and a missing component counts as
                // healthy enough to stomp. With MinHealthToStomp 1, health 2 stomps and health 1
                // flees.
                CharacterHealth targetHealth = GetComponent<CharacterHealth>();
                bool shouldStomp = (targetHealth == null || targetHealth.CurrentHealth > MinHealthToStomp);

                // With StompCooldown 2 and no randomness, the warning comes 1.5 s and the stomp 2
                // s after the previous stomp. The warning fires at most once until DoAttack clears
                // _signaledStomp.
                if (_animator != null && !_signaledStomp && Time.time >= _lastTimeStomped + StompCooldown + _currentStompRandom - _warningAnimationDelay && shouldStomp)
                {
                    _animator.SetTrigger("Wobble");
                    _signaledStomp = true; // don't signal again
                }

                if (Time.time >= _lastTimeStomped + StompCooldown + _currentStompRandom && shouldStomp)
                {
                    _animator.SetTrigger("Stomp");
                    _lastTimeStomped = Time.time;
                }

                if (shouldStomp)
                {
                    NPC.Waypoint = NPC.Target.transform.position;
                    NPC.SetTargetSpeed(0f);
                }
                else
                {
                    // Flees toward a point 10 units straight away from the target: an NPC at
                    // (0,0,0) with the target at (0,0,5) heads for (0,0,-10).
                    NPC.Waypoint = NPC.transform.position + ((NPC.transform.position - NPC.Target.transform.position).normalized * 10f);
                    NPC.SetTargetSpeed(FleeSpeed);
                }

                NPC.ApplyMotor(NPC.Waypoint, deltaTime);
            }
            else
            {
                UpdatePassive(deltaTime);
            }
        }

        /// <summary>
        /// Spawns the stomp through the projectile spawner when one is set, otherwise from
        /// StompRingPrefab. In both cases it picks a new _currentStompRandom within
        /// ±StompRandomness/2, so StompRandomness 1 gives −0.5 to 0.5 s. With StompRandomness 0 the
        /// previous offset is kept.
        /// </summary>
        public void DoAttack()
        {
            _signaledStomp = false;
            if (_projectileSpawnerOverride)
            {
                _projectileSpawnerOverride.Spawn();
                CameraManager.Instance.SetCameraShake();
                if (StompRandomness != 0)
                {
                    _currentStompRandom = Random.Range(-StompRandomness * .5f, StompRandomness * .5f);
                }
            }
            else
            {
                Instantiate(StompRingPrefab, transform.position, Quaternion.identity);
                CameraManager.Instance.SetCameraShake();
                if (StompRandomness != 0)
                {
                    _currentStompRandom = Random.Range(-StompRandomness * .5f, StompRandomness * .5f);
                }
            }
        }

        /// <summary>
        /// Runs only while the NPC is alive, waiting, targeted and not stunned. It eases the motor
        /// rotation toward the target by BodyLerpSpeed × deltaTime on each call.
        /// </summary>
        private void VisualUpdate(float deltaTime)
        {
            if (NPC.IsAlive && NPC.IsWaiting && NPC.Target != null && NPC.State != NPCState.Stunned)
            {
                if (NPC.Visual == null)
                {
                    return;
                }

                Vector3 targetPosition = NPC.Target.transform.position - transform.position;

                // Horizontal-speed visuals ignore height, so the body only turns about the
                // vertical axis.
                if (NPC.Visual.AnimationSpeedIsHorizontal)
                {
                    targetPosition.y = 0;
                }

                if (NPC.ActiveMotor == null)
                {
                    return;
                }

                // Skips offsets with a squared length up to 0.1, so LookRotation never gets a
                // near-zero direction when the target is almost on top of the NPC.
                if (targetPosition.sqrMagnitude > .1f)
                {
                    NPC.ActiveMotor.Rotation = Quaternion.Lerp(NPC.ActiveMotor.Rotation, Quaternion.LookRotation(targetPosition), NPC.Visual.BodyLerpSpeed * deltaTime);
                }
            }
        }
    }

}
