/*
 * Keeps a score that shared triggers raise by one, lower by one or reset to zero. After every
 * change, and once in Start, it redraws the three-digit text. It then checks the score against
 * four exact thresholds and one greater-than threshold, and sends the trigger name for each match.
 * The checks run on every change, so an exact threshold fires again each time the score comes back
 * to it. The greater-than trigger fires on every change while the score stays above its threshold.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;
using System;
using UnityEngine;
using TMPro;

namespace Playful.SuperLucky.Gameplay.ScoreKeeping
{
    public class ScoreBoard : Element
    {
        [SerializeField]
        [Tooltip("TextMeshPro object to update")]
        TextMeshPro _scoreText = default;
        /// <summary>
        /// The score starts at 0 and has no lower or upper bound.
        /// </summary>
        int _numberOutput;
        [SerializeField]
        [Tooltip("When shared trigger is recieved add one to the score")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _increaseScoreOnTrigger = "Add To Score";
        [SerializeField]
        [Tooltip("When shared trigger is recieved remove one from the score")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _decreaseScoreOnTrigger = "Remove From Score";
        [SerializeField]
        [Tooltip("When shared trigger is recieved add one to the score")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _resetScoreOnTrigger = "Reset Score";
        /// <summary>
        /// Unset thresholds are 0, which matters because Start checks the score while it is 0.
        /// </summary>
        [SerializeField]
        [Tooltip("When the score reachs X send trigger")]
        int _scoreToSendTrigger_01;
        [SerializeField]
        [Tooltip("When the score reachs X send trigger")]
        int _scoreToSendTrigger_02;
        [SerializeField]
        [Tooltip("When the score reachs X send trigger")]
        int _scoreToSendTrigger_03;
        [SerializeField]
        [Tooltip("When the score reachs X send trigger")]
        int _scoreToSendTrigger_04;
        [SerializeField]
        [Tooltip("The sharedTrigger string to be sent when set score number is reached")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _onScoreNumberSendTrigger_01 = "Score Met 01";
        [SerializeField]
        [Tooltip("The sharedTrigger string to be sent when set score number is reached")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _onScoreNumberSendTrigger_02 = "Score Met 02";
        [SerializeField]
        [Tooltip("The sharedTrigger string to be sent when set score number is reached")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _onScoreNumberSendTrigger_03 = "Score Met 03";
        [SerializeField]
        [Tooltip("The sharedTrigger string to be sent when set score number is reached")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _onScoreNumberSendTrigger_04 = "Score Met 04";
        [SerializeField]
        [Tooltip("When the score is greater than X send trigger")]
        int _scoreToSendTrigger_GreaterThan;
        [SerializeField]
        [Tooltip("The sharedTrigger string to be sent when set score number is greater than X")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _onScoreNumberGreaterThanSendTrigger = "Score Over X";

        void Start()
        {
            if (_scoreText != null)
            {
                // UpdateScore, called at the end of Start, writes the same "000" again for a score
                // of 0.
                _scoreText.text = "000";
            }
            SharedTrigger.Listen(this, AddToScore, _increaseScoreOnTrigger);
            SharedTrigger.Listen(this, RemoveFromScore, _decreaseScoreOnTrigger);
            SharedTrigger.Listen(this, ResetScore, _resetScoreOnTrigger);
            // With every threshold left at 0, this first check sends all four exact-match triggers
            // at Start; the greater-than trigger stays quiet, since 0 is not greater than 0.
            UpdateScore();
        }

        private void UpdateScore()
        {
            if (_scoreText != null)
            {
                // A negative score keeps its sign, so -1 shows as "-001".
                _scoreText.text = String.Format("{0:000}", _numberOutput);
            }
            // The checks are separate ifs, so thresholds that share a value each send their
            // trigger on the same change.
            if (_numberOutput == _scoreToSendTrigger_01)
            {
                SharedTrigger.Send(this, _onScoreNumberSendTrigger_01, gameObject, ClockworkTriggerType.Manual);
            }
            if (_numberOutput == _scoreToSendTrigger_02)
            {
                SharedTrigger.Send(this, _onScoreNumberSendTrigger_02, gameObject, ClockworkTriggerType.Manual);
            }
            if (_numberOutput == _scoreToSendTrigger_03)
            {
                SharedTrigger.Send(this, _onScoreNumberSendTrigger_03, gameObject, ClockworkTriggerType.Manual);
            }
            if (_numberOutput == _scoreToSendTrigger_04)
            {
                SharedTrigger.Send(this, _onScoreNumberSendTrigger_04, gameObject, ClockworkTriggerType.Manual);
            }
            // The comparison is strict: with a threshold of 5 it first fires at 6, then again on
            // every later change while the score stays above 5, including a drop from 7 to 6.
            if(_numberOutput > _scoreToSendTrigger_GreaterThan)
            {
                SharedTrigger.Send(this, _onScoreNumberGreaterThanSendTrigger, gameObject, ClockworkTriggerType.Manual);
            }
        }

        void AddToScore()
        {
            _numberOutput++;
            UpdateScore();
        }

        void RemoveFromScore()
        {
            // No floor here, so repeated remove triggers take the score below zero.
            _numberOutput--;
            UpdateScore();
        }

        void ResetScore()
        {
            _numberOutput = 0;
            UpdateScore();
        }
    }
}
