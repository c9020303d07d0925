/*
 * Tracks a disco ball boss's vulnerability and two health counters, and drives three Animators
 * from them. A shared tail-swipe trigger, listened for from Start, calls TryTailswipe. Each call
 * counts only while the ball is vulnerable: it plays hit animations and counts down round health.
 * Three hits end a round and send the round-defeated trigger, and after three rounds the
 * boss-defeated trigger is sent as well. The state field changes only through the public
 * SetStateTo methods and the round-end path, and TryDescend and SetStateToAttacking read it or
 * boss health to pick animator triggers.
 */
using System.Collections.Generic;
using UnityEngine;
using Playful.Unity.Events;

namespace PLayful.Superlucky.Gameplay.BossBattle
{
    public class DiscoBallController : MonoBehaviour
    {
        /// <summary>
        /// Shared trigger name whose arrival calls TryTailswipe; registered once in Start.
        /// </summary>
        [SerializeField] private string _discoBallTailswipeTrigger;

        [SerializeField] private Animator _discoBallAnimator;
        [SerializeField] private Animator _laserAttackAnimator;
        [SerializeField] private Animator _meowmaladeAnimator;

        private string _discoBallDamageTrigger = "Hit";
        private string _discoBallHealthInt = "Health";

        private string _discoBallDescendTrigger = "Down"; 
        private string _discoBallAscendTrigger = "Up";

        /// <summary>
        /// Laser attack triggers chosen by remaining boss health minus one, so entry 0 plays on the
        /// last round.
        /// </summary>
        [SerializeField] private List<string> _attackTriggersForBossHealth = new List<string>();

        [SerializeField] private string _defeatedForRoundSharedTrigger = "defeated_for_round";
        [SerializeField] private string _defeatedBossSharedTrigger = "defeated_boss";

        [SerializeField] private string _triggerToSendOnDamageTaken;

        private bool _isVulnerable;
        /// <summary>
        /// Counts down from 2 past zero, so a round takes three hits; BecomeInvulnerable restores
        /// it to 2.
        /// </summary>
        private int _roundHealth = 2;
        private int _bossHealth = 3;

        private DiscoBallState _discoBallState;
        private enum DiscoBallState
        {
            Ascended,
            Descending,
            Attacking,
            Vulnerable,
            Ascending
        }

        private void Start()
        {
            _discoBallState = DiscoBallState.Ascended;

            SharedTrigger.Listen(this, TryTailswipe, _discoBallTailswipeTrigger);
        }

        public void SetStateToVulnerable()
        {
            _isVulnerable = true;
            _discoBallState = DiscoBallState.Vulnerable;
        }

        public void BecomeInvulnerable()
        {
            _isVulnerable = false;
            _roundHealth = 2;
        }

        public void SetStateToAscending()
        {
            _discoBallState = DiscoBallState.Ascending;
        }

        public void SetStateToAscended()
        {
            _discoBallState = DiscoBallState.Ascended;
        }

        public void SetStateToAttacking()
        {
            _discoBallState = DiscoBallState.Attacking;

            // Play animation
            if (_attackTriggersForBossHealth.Count > 0 && _laserAttackAnimator != null)
            {
                // The index is clamped into the list. With three entries, boss health 3 plays
                // index 2 and health 1 plays index 0; health above the count reuses the last
                // entry.
                _laserAttackAnimator.SetTrigger(_attackTriggersForBossHealth[Mathf.Clamp(_bossHealth - 1, 0, _attackTriggersForBossHealth.Count - 1)]);
            }
        }

        public void SetStateToDescending()
        {
            _discoBallState = DiscoBallState.Descending;
        }

        public void TryDescend()
        {
            // Descends only from the resting top state, so calls made mid-descent, mid-attack or
            // mid-ascent do nothing.
            if (_discoBallState == DiscoBallState.Ascended)
            {
                _discoBallAnimator.SetTrigger(_discoBallDescendTrigger);
            }
        }

        private void TryTailswipe()
        {
            if (_isVulnerable)
            {
                // Animators receive the value before this hit is counted: 2, then 1, then 0 on the
                // round's third hit.
                _roundHealth = Mathf.Clamp(_roundHealth, 0, 2);

                if (!string.IsNullOrEmpty(_discoBallDamageTrigger))
                {
                    _discoBallAnimator.SetInteger(_discoBallHealthInt, _roundHealth);
                    _discoBallAnimator.SetTrigger(_discoBallDamageTrigger);

                    _meowmaladeAnimator.SetInteger(_discoBallHealthInt, _roundHealth);
                    _meowmaladeAnimator.SetTrigger(_discoBallDamageTrigger);
                }

                _roundHealth--;

                SharedTrigger.Send(_triggerToSendOnDamageTaken, this.gameObject);

                // Round health reaches -1 on the third hit; boss health then drops, and the ball
                // ascends and resets for the next round.
                if (_roundHealth < 0)
                {
                    SetStateToAscending();
                    _bossHealth--;

                    if (_bossHealth > 0)
                    {
                        SharedTrigger.Send(this, _defeatedForRoundSharedTrigger, this.gameObject);
                    }
                    else
                    {
                        SharedTrigger.Send(this, _defeatedForRoundSharedTrigger, this.gameObject);
                        SharedTrigger.Send(this, _defeatedBossSharedTrigger, this.gameObject);
                    }

                    // Clears vulnerability and restores round health, so further swipes are
                    // ignored until SetStateToVulnerable is called again.
                    BecomeInvulnerable();
                }
            }
        }
    }
}
