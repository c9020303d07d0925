/*
 * Runs a rooted enemy that, once the player comes within _spawnRange, plays an alert, spawns one
 * copy of _spawnGameObject and then stuns itself. DoUpdate tracks these phases with boolean flags
 * and time stamps. With the defaults, the alert lasts 0.5 s, the spawn comes right after, the
 * self-stun follows 1 s later and lasts 4 s, and a 1 s recovery ends by setting _spawnCompleted so
 * the range check can start the next cycle. External stuns arrive through WasStunnedEvent and take
 * the same DoStun path.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc
{
    public class NpcStationarySpawnerController : NPCControllerElement
    {
        [SerializeField] private GameObject _spawnGameObject;
        [SerializeField] private Vector3 _spawnPositionOffset;
        [SerializeField] private float _spawnRange = 10f;
        [SerializeField] private float _stunLength = 4f;

        private GameObject _spawnTarget;

        private float _delayAfterAlert = 1f;
        /// <summary>
        /// True while waiting for the player; the range check runs only in this phase.
        /// </summary>
        private bool _spawnCompleted = true;
        private bool _alertingCompleted = false;
        private bool _spawning = false;
        private bool _stunned = false;
        private bool _recovering = false;

        private float _lastTimeAlertStarted;
        private float _alertLength = 0.5f;
        private float _lastTimeStunned;
        private float _spawningTime = 1f;
        private float _lastTimeSpawningStarted;
        private float _recoveryLength = 1f;
        private float _lastTimeRecoveryStarted;

        private void Start()
        {
            Events.RegisterEventHandler<WasStunnedEvent>(OnStun);
        }

        private void OnStun(WasStunnedEvent e)
        {
            DoStun();
        }

        /// <summary>
        /// The Stunned trigger plays only on entry to a stun. With _stunLength 0 the NPC is not
        /// actually stunned, but the flags still change, so recovery can begin on the following
        /// update.
        /// </summary>
        private void DoStun()
        {
            if (!_stunned && _stunLength > 0)
            {
                NPC.Visual.Animator.SetTrigger("Stunned");
            }

            _spawning = false;
            _stunned = true;
            _alertingCompleted = false;
            _lastTimeStunned = Time.time;
            if (_stunLength > 0)
            {
                NPC.StunFor(_stunLength);
                NPC.Visual.Animator.SetTrigger("Wobble");
            }
        }

        private void DoSpawn()
        {
            if (_spawnGameObject != null)
            {
                Instantiate(_spawnGameObject, transform.position + _spawnPositionOffset, transform.rotation);
            }
        }

        public override void DoUpdate(float deltaTime)
        {
            // Starts a cycle when the player is within _spawnRange, comparing squared 3D distance
            // (10 becomes 100).
            if (_spawnCompleted)
            {
                if (Vector3.SqrMagnitude(PlayerController.Instance.transform.position - transform.position) < _spawnRange * _spawnRange)
                {
                    _spawnTarget = PlayerController.Instance.gameObject;
                    _spawnCompleted = false;
                    NPC.Visual.Animator.SetTrigger("Alert");
                    _lastTimeAlertStarted = Time.time;
                }
            }

            if (_spawnCompleted)
            {
                return;
            }

            // Stun and recovery hold the NPC still. Recovery begins once the stun time has passed,
            // and the cycle ends _recoveryLength later.
            if (_stunned || _recovering)
            {
                NPC.SetTargetSpeed(0);
                if (_stunned && Time.time > _lastTimeStunned + _stunLength)
                {
                    _stunned = false;
                    _recovering = true;
                    NPC.Visual.Animator.SetTrigger("Reset");
                    _lastTimeRecoveryStarted = Time.time;
                }
                if (_recovering && Time.time > _lastTimeRecoveryStarted + _recoveryLength)
                {
                    _recovering = false;
                    _spawnCompleted = true;
                }
                return;
            }

            // Faces the player at 360° per second until the spawn starts.
            if (!_spawning)
            {
                Vector3 target = _spawnTarget.transform.position - transform.position;
                target.y = 0;

                NPC.transform.rotation = Quaternion.RotateTowards(NPC.transform.rotation, Quaternion.LookRotation(target, Vector3.up), 360 * Time.deltaTime);
            }

            if (!_alertingCompleted && Time.time > _lastTimeAlertStarted + _alertLength)
            {
                _alertingCompleted = true;
            }

            if (!_alertingCompleted)
            {
                return;
            }

            if (!_spawning && !_stunned)
            {
                NPC.Visual.Animator.SetTrigger("Attack");
                DoSpawn();
                _spawning = true;
                _lastTimeSpawningStarted = Time.time;
            }

            // One _spawningTime after spawning, the NPC stuns itself, which is what ends each
            // cycle.
            if (!_stunned && Time.time > _lastTimeSpawningStarted + _spawningTime)
            {
                DoStun();
            }
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            HelperFunctions.DrawGizmoWireCircle(transform.position, _spawnRange);
        }
    }
}
