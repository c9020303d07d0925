/*
 * Counts hits on the boss against a list of per-round totals and reports progress, round
 * completion or defeat as responses to the sibling AnimationActionController. A checkpoint restart
 * trigger jumps the sibling sequence controller to a configured sequence. Both components are
 * required on the same object and are fetched in Awake.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Sequences;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    [RequireComponent(typeof(AnimationActionSequenceController), typeof(AnimationActionController))]
    public class BossRoundManager : MonoBehaviour
    {
        /// <summary>
        /// These are running totals, because _currentHits is never reset between rounds. With [3,
        /// 6, 10], the 3rd hit ends round one, the 6th ends round two, and the 10th defeats the
        /// boss.
        /// </summary>
        [SerializeField]
        private List<int> _hitTotalsToEndEachRound;

        private int _currentRoundIndex = 0;
        private int _currentHits = 0;

        private AnimationActionController _actionController;
        private AnimationActionSequenceController _actionSequenceController;

        [Tooltip("Checkpoint Restart")]
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, false)]
        private string _onCheckpointRestart;

        [SerializeField]
        private int _sequenceToSkipToOnRestart;

        [SerializeField]
        private string _roundCompleteResponse = "round_complete";

        [SerializeField]
        private string _roundProgressResponse = "round_progress";

        [SerializeField]
        private string _bossDefeatedResponse = "boss_defeated";

        public void TakeDamage()
        {
            _currentHits++;
            // Uses <= so a total already reached or passed still ends the round. The index then
            // moves on to the next round's total.
            if (_hitTotalsToEndEachRound[_currentRoundIndex] <= _currentHits)
            {
                _currentRoundIndex++;
                if (_currentRoundIndex >= _hitTotalsToEndEachRound.Count)
                {
                    _actionController.RespondTo(_bossDefeatedResponse);
                }
                else
                {
                    _actionController.RespondTo(_roundCompleteResponse);
                }
            }
            else
            {
                _actionController.RespondTo(_roundProgressResponse);
            }
        }

        /// <summary>
        /// Only the sequence position changes here. The round index and hit count keep their
        /// values.
        /// </summary>
        void OnCheckpointRestart()
        {
            _actionSequenceController.SkipToSequence(_sequenceToSkipToOnRestart);
        }

        void Awake()
        {
            _actionController = GetComponent<AnimationActionController>();
            _actionSequenceController = GetComponent<AnimationActionSequenceController>();
            // Listening starts in Awake, after both components are cached, so a restart trigger
            // always finds the sequence controller.
            Playful.Unity.Events.SharedTrigger.Listen(this, OnCheckpointRestart, _onCheckpointRestart);
        }
    }
}
