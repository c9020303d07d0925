/*
 * Makes an NPC release damaging gas in timed bursts at a nearby visible target. DoUpdate rechecks
 * line of sight every third frame. While the Idle NPC's target is within _gasBeginRange on the XZ
 * plane, it stops the motor, turns toward the target and moves _totalTime through a gassing phase
 * and a pause. Leaving range, losing sight or the target, or finishing a cycle resets the timer
 * and runs passive behaviour. SetGassing switches the animator, audio and rigidbody state
 * together, while OnGasBegin and OnGasEnd toggle the damage object; state events stop the gas on
 * stun and detach the particles on death.
 */
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc
{
    public class NpcGasserController : NPCControllerElement
    {
        [SerializeField] private ParticleSystem _gasParticles;
        [SerializeField] private GameObject _damageObject;
        [SerializeField] GameObject _gasAudio;
        [SerializeField] GameObject _damagingDetachRoot;
        [SerializeField] Animator _gasDamageAnimator;
        [SerializeField] float _gasBeginRange = 7;
        [SerializeField] float _gasAttackTimer = 1.5f;
        [SerializeField] float _gasWaitTimer = 1.5f;
        [SerializeField] float _rotationSpeed = 360;

        /// <summary>
        /// Seconds since the current gas cycle began; reset to 0 whenever DoUpdate falls through to
        /// passive behaviour.
        /// </summary>
        float _totalTime;


        [SerializeField]
        private ParticleRingEmitter _ringEmitter;
        bool _isGassing;
        /// <summary>
        /// Latches after the first Dead or Dying event so that later state events are ignored.
        /// </summary>
        bool _beganDying;
        Rigidbody _body;

        /// <summary>
        /// Line of sight is rechecked only on frames where Time.frameCount is a multiple of this
        /// value; other frames reuse _canSeePlayer.
        /// </summary>
        const int FrameIntervalCheckLOS = 3;
        bool _canSeePlayer;

        #region MonoBehaviour

        void SetDamaging(bool state)
        {
            if (_damageObject == null)
                return;
            _damageObject.SetActive(state);
        }
        void OnGasEnd()
        {
            SetDamaging(false);
        }
        void OnGasExpanded()
        {
            if (_ringEmitter != null)
            {
                _ringEmitter.BurstEmit();
            }
        }
        void OnGasBegin()
        {
            SetDamaging(true);
        }

        public void SetGassing(bool state)
        {
            // Repeated calls with the same value return early, so the animator, trigger and audio
            // change only on a real switch.
            if (_isGassing == state)
            {
                return;
            }
            _isGassing = state;
            if (_gasDamageAnimator != null)
            {
                _gasDamageAnimator.SetBool("IsActive", state);
                // The attack animation is triggered both when switching on and when switching off,
                // and only when a gas animator is assigned.
                NPC.Visual.TriggerAttack();
            }
            if (_gasAudio != null)
            {
                _gasAudio.SetActive(_isGassing);
            }
            if (_body != null)
            {
                // Kinematic while gassing, so physics forces do not move the body during an
                // attack.
                _body.isKinematic = state;
            }
        }

        private void OnNpcStateChange(NPCStateChangedEvent e)
        {
            if (_beganDying)
                return;

            if (NPC.State == NPCState.Stunned)
            {
                SetGassing(false);
            }
            else if (NPC.State == NPCState.Dead || NPC.State == NPCState.Dying)
            {
                _beganDying = true;
                SetGassing(false);
                // The particles are detached to the scene root so they no longer follow the NPC,
                // and are destroyed two seconds later.
                _gasParticles.transform.SetParent(null);
                Destroy(_gasParticles.gameObject, 2);
            }
        }
        void Start()
        {
            _body = GetComponent<Rigidbody>();
            Events.RegisterEventHandler<NPCStateChangedEvent>(OnNpcStateChange);
            // Forces _isGassing to differ, so SetGassing(false) gets past its early return and
            // puts the animator, audio and rigidbody into the off state.
            _isGassing = true;
            SetGassing(false);
        }

        bool CheckCanSeeTarget()
        {
            if (NPC.Target == null)
                return false;
            // Casts from one unit above the NPC to one unit above the target, over exactly the
            // distance between them, against all layers and ignoring triggers.
            var start = NPC.Target.transform.position + Vector3.up;
            var end = transform.position + Vector3.up;
            var direction = start - end;
            var distance = direction.magnitude;
            RaycastHit hit;
            // Only a first hit on something not tagged Player blocks sight; hitting the player or
            // hitting nothing both count as visible.
            if (UnityEngine.Physics.Raycast(end, direction, out hit, distance, -1, QueryTriggerInteraction.Ignore))
            {
                if (!hit.transform.CompareTag("Player"))
                {
                    // we hit something that's not a player
                    return false;
                }
                // we hit the player

            }
            // we hit nothing
            return true;
        }
        public override void DoUpdate(float deltaTime)
        {
            if (NPC.Target != null && NPC.State == NPCState.Idle)
            {
                // _canSeePlayer keeps its last value between checks, including while the target or
                // the Idle state is lost.
                if (Time.frameCount % FrameIntervalCheckLOS == 0)
                {
                    _canSeePlayer = CheckCanSeeTarget();
                }
                if (_canSeePlayer)
                {
                    Vector3 targetDir = NPC.Target.transform.position - transform.position;
                    // we don't want to know about height dif otherwise we need to be coplanar with player, make the range based on xz distance
                    targetDir.y = 0;
                    _totalTime += deltaTime;
                    // Squared XZ range check: the default 7 becomes 49, so a target 5 units away
                    // horizontally is in range whatever its height.
                    if (targetDir.sqrMagnitude < _gasBeginRange * _gasBeginRange)
                    {
                        NPC.ActiveMotor.TargetSpeed = 0;
                        NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation,
                            Quaternion.LookRotation(targetDir), _rotationSpeed * deltaTime);
                        // With the defaults of 1.5 and 1.5, the NPC gasses while _totalTime < 1.5,
                        // pauses until 3.0, then falls through to the reset below and starts a new
                        // cycle on the next frame.
                        if (_totalTime < _gasAttackTimer)
                        {
                            SetGassing(true);
                            return;
                        }
                        else if (_totalTime < _gasAttackTimer + _gasWaitTimer)
                        {
                            SetGassing(false);
                            return;
                        }
                    }
                }
            }
            // Every path that is not mid-cycle ends here: the timer resets, the gas turns off and
            // passive behaviour runs for this frame.
            _totalTime = 0;
            SetGassing(false);
            UpdatePassive(deltaTime);
            return;
        }

        #endregion
    }

}
