/*
 * Runs a juggler NPC that keeps balls orbiting it, throws them one at a time at the player, then
 * rewards or enrages. ChangeStateTo handles every transition: gaining a target means Active (full
 * heal, balls activated), and losing it means Passive (counters reset, empty slots refilled).
 * DoUpdate throws the next ball after the cooldown, but only while no earlier volley is
 * outstanding. OnDamage treats damage from one of the juggler's own children as a returned volley
 * and clears it. Once every ball is thrown, no returns leads to Enraged and any return leads to
 * Reward, which spawns rewards and then kills the NPC.
 */
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Npc.Behaviors;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.ProjectileSystem;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Debug;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc
{
    [RequireComponent(typeof(CharacterHealth))]
    public class NpcJugglerDefaultController : NPCControllerElement
    {
        /// <summary>
        /// None is the default value, so the first ChangeStateTo(Passive) in Start is not skipped
        /// as a repeat.
        /// </summary>
        private enum State
        {
            None = 0,
            Passive,
            Active,
            Enraged,
            Reward
        }
        [SerializeField] private float _aggroRadius = 30;
        [SerializeField] private GameObject _ballPrefab;
        [SerializeField] private GameObject _rewardPrefab;
        [SerializeField] private int _numBalls = 3;
        [SerializeField] private int _numRewards = 10;
        [SerializeField] private float _launchCooldown = 1.5f;
        [SerializeField] private float _vollyWindUpTime = 0f;
        /// <summary>
        /// Balls thrown since the last Passive reset, compared with _numBalls to end the round.
        /// </summary>
        private int _volliesLaunched;
        /// <summary>
        /// The ball currently in flight; while it is set, DoUpdate holds launching and keeps the
        /// cooldown timer at 0.
        /// </summary>
        private JugglerBall _activeVolly;
        /// <summary>
        /// One slot per ball; a slot empties when its ball is thrown and is refilled only on
        /// entering Passive.
        /// </summary>
        private JugglerBall[] _activeBalls;
        private float _timeSinceLastLaunch;
        /// <summary>
        /// Volleys that came back through OnDamage; this count drives the Enraged or Reward choice
        /// and the number of rewards.
        /// </summary>
        private int _volliesReturned;
        private State _currentState;
        private CharacterHealth _health;
        private float _startTime;

        private void Start()
        {
            _health = GetComponent<CharacterHealth>();
            // The array size fixes the ball count at Start; changing _numBalls later does not
            // resize it.
            _activeBalls = new JugglerBall[_numBalls];
            _startTime = Time.deltaTime;
            // Entering Passive spawns the initial balls, so this must come after _activeBalls is
            // created.
            ChangeStateTo(State.Passive);
            Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
            Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChange);
        }

        private void OnTargetChange(NPCTargetChangedEvent e)
        {
            if (NPC.Target != null)
            {
                ChangeStateTo(State.Active);
            }
            else
            {
                ChangeStateTo(State.Passive);
            }
        }

        public override void DoUpdate(float deltaTime)
        {
            // Only Active runs the launch loop; in Passive, Enraged and Reward the balls are left
            // to their own states.
            if (NPC.Target == null || _currentState != State.Active)
            {
                return;
            }
            if (_activeVolly != null)
            {
                // Holding the timer at 0 means the cooldown counts from when the volley clears,
                // not from the launch.
                _timeSinceLastLaunch = 0;
                return;
            }

            var launchIndex = -1;
            // Picks the lowest-index slot that still holds a ball, or -1 when every ball has been
            // thrown.
            for (int i = 0; i < _activeBalls.Length; i++)
            {
                if (_activeBalls[i] == null) continue;
                launchIndex = i;
                break;
            }
            if (_currentState != State.Enraged && _volliesLaunched == _numBalls)
            {
                // Round over: zero returned volleys enrage, and any return leads to Reward. This
                // check runs before launching, so it takes effect on the first update after the
                // last volley clears.
                ChangeStateTo(_volliesReturned == 0 ? State.Enraged : State.Reward);
            }

            _timeSinceLastLaunch += Time.deltaTime;

            // Launches when a ball remains and the cooldown has elapsed; with cooldown 1.5 and the
            // 1.25 primed on entering Active, the first ball goes about 0.25 s later.
            if (launchIndex >= 0 && _timeSinceLastLaunch >= _launchCooldown)
            {
                LaunchVolly(_activeBalls[launchIndex]);
                // The thrown ball leaves the slot array, so it is neither thrown again nor
                // restated by ChangeStateTo.
                _activeBalls[launchIndex] = null;
            }
        }

        private void OnDamage(DamageInteractionEvent e)
        {
            // Only damage whose source is a direct child of the juggler counts; SpawnBall creates
            // each ball as a child.
            if (e.SourceObject.transform.parent == transform)
            {
                e.Accept();
                _volliesReturned++;
                // Setting the timer to the full cooldown lets the next ball launch on the
                // following DoUpdate.
                _timeSinceLastLaunch = _launchCooldown;
                _activeVolly = null;
            }
        }

        /// <summary>
        /// Spawns numRewards rewards from origin at staggered times, then kills the juggler after a
        /// final 0.5 s.
        /// </summary>
        private IEnumerator DealRewards(GameObject reward, int numRewards, Vector3 origin)
        {
            if (reward == null || numRewards == 0)
            {
                yield return null;
            }
            yield return new WaitForSeconds(0.15f);
            var initialTimeToTarget = 1.50f;
            var rewards = new System.Collections.Generic.List<GameObject>();
            for (var i = 0; i < numRewards; i++)
            {
                var direction = Quaternion.AngleAxis(Random.value * 360, Vector3.up);
                var spawned = Instantiate(reward, origin, direction);
                // Flight time shrinks by 0.1 s per reward down to 0.5 s: i = 0 takes 1.5 s, i = 5
                // takes 1.0 s, and i = 10 and later take 0.5 s.
                var timeToTarget = Mathf.Max(initialTimeToTarget - (i * 0.1f), 0.5f);
                var launchPosition = PlayerController.Instance.GetTargetingPositionWithVariance(0, i);

                HelperFunctions.ToggleIgnoreCollision(spawned.transform, transform, true);
                // Each reward ignores collisions with the juggler and with every earlier reward,
                // so the rewards do not knock each other off course.
                for (var j = 0; j < rewards.Count; j++)
                {
                    HelperFunctions.ToggleIgnoreCollision(spawned.transform, rewards[j].transform, true);
                }
                HelperFunctions.LaunchAndHitExactTime(spawned.transform, launchPosition, timeToTarget);
                rewards.Add(spawned);
                // The gaps shrink as 0.2/(i+1): 0.2 s, 0.1 s, about 0.067 s, and so on.
                yield return new WaitForSeconds(0.2f / (i + 1));
            }
            yield return new WaitForSeconds(0.5f);
            // The juggler dies only after every reward has been thrown.
            NPC.Die(DeathType.Damage, DamageType.Default);
        }

        private JugglerBall SpawnBall(int index)
        {
            // Created as a child of the juggler, which is how OnDamage recognises its own balls by
            // their parent.
            var ballInstance = Instantiate(_ballPrefab, transform, false);
            ballInstance.transform.localPosition = new Vector3(0, 1, 1.5f);

            var activeBall = ballInstance.GetComponent<JugglerBall>();
            HelperFunctions.ToggleAllColliders(activeBall.transform, false, true);
            var circularMover = HelperFunctions.FindComponent<ProjectileMoverCircular>(ballInstance);
            if (circularMover != null)
            {
                // Spaces the balls evenly around the circle: with three slots they sit at 0, 120
                // and 240 degrees.
                circularMover.PositionOnCircle = index * 360f / _activeBalls.Length;
                circularMover.Initialize(Time.time - _startTime);
            }
            return activeBall;
        }

        private void ChangeStateTo(State state)
        {
            // Re-entering the current state does nothing, so repeated target events do not re-heal
            // or respawn balls.
            if (_currentState == state)
            {
                return;
            }
            var newBallState = JugglerBall.State.None;
            switch (state)
            {
                case State.Reward:
                    // Reward count is exactly 1 when one volley returned; otherwise it is
                    // _numRewards scaled by returned/launched with integer division, so 10 rewards
                    // with 2 of 3 returned gives 20/3 = 6.
                    StartCoroutine(DealRewards(_rewardPrefab, _volliesReturned == 1 ? 1 : (_numRewards * _volliesReturned) / _volliesLaunched, transform.position + Vector3.up * 2));
                    break;
                case State.Passive:
                    newBallState = JugglerBall.State.Normal;
                    // Resets the round so the next Active state counts from zero.
                    _volliesReturned = _volliesLaunched = 0;
                    _activeVolly = null;
                    for (int i = 0; i < _activeBalls.Length; i++)
                    {
                        if (_activeBalls[i] != null) continue;
                        _activeBalls[i] = SpawnBall(i);
                    }
                    break;
                case State.Active:
                    _health.AddHealth(_health.MaxHealth);
                    newBallState = JugglerBall.State.Active;
                    // Primes the cooldown so the first launch comes 0.25 s after activation
                    // instead of a full cooldown later.
                    _timeSinceLastLaunch = _launchCooldown - 0.25f;
                    break;
                case State.Enraged:
                    // This is done to trigger NPCVisualElement.OnAggroStateChanged
                    var oldTarget = NPC.Target;
                    NPC.Target = null;
                    NPC.ChaseEnabled = true;
                    NPC.Target = oldTarget;
                    _health.CurrentHealth = 1;
                    break;
            }
            // Reward and Enraged pass JugglerBall.State.None; only balls still sitting in slots
            // receive the new state.
            for (int i = 0; i < _activeBalls.Length; i++)
            {
                if (_activeBalls[i] == null) continue;
                _activeBalls[i].ChangeStateTo(newBallState);
            }
            _currentState = state;
        }

        private void LaunchVolly(JugglerBall volly)
        {
            if (_activeVolly != null)
            {
                DebugPlayful.LogError("Failed to start volly launch, already launched a volly");
                return;
            }

            var targetPosition = PlayerController.Instance.GetBestTargetingPosition(0);
            // The last ball of an Active round is aimed 5 units above the player's best targeting
            // position.
            if (_currentState == State.Active && _volliesLaunched == _numBalls - 1)
                targetPosition += Vector3.up * 5;
            volly.LaunchAt(targetPosition);

            _volliesLaunched++;
            // Blocks further launches until OnDamage or a Passive reset clears it.
            _activeVolly = volly;
        }
    }
}
