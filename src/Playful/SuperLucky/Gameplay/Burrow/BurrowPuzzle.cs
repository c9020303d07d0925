/*
 * Evaluates a burrow tile puzzle whenever one of the listed shared triggers fires, reading each
 * tile's stored signal state from GameConfiguration. The puzzle counts as solved when every named
 * tile signal is true (the X result) or every one is false (the O result). It then sends the
 * matching result trigger followed by the general completion trigger, and does this only once.
 */
using System.Collections.Generic;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Global;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Burrow
{
    public class BurrowPuzzle : MonoBehaviour
    {
        [SerializeField] private List<string> _tileSignals;
        [SerializeField] private List<string> _autoBurrowPairTriggers; //similar to auto burrowpuzzle, but lets us expand from two automatic props to more across scenes
        /// <summary>
        /// Set after the first solved evaluation, so later triggers send nothing.
        /// </summary>
        private bool _hasBeenCompleted;

        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] private string _puzzleCompletedTrigger;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] private string _allOPuzzleCompletedTrigger;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] private string _allXPuzzleCompletedTrigger;

        private void Start()
        {
            // Each non-empty trigger name re-runs the completion check when it fires. Blank
            // entries are ignored.
            for (int i = 0; i < _autoBurrowPairTriggers.Count; i++)
            {
                if (!string.IsNullOrEmpty(_autoBurrowPairTriggers[i]))
                {
                    SharedTrigger.Listen(this, EvaluatePuzzleCompletion, _autoBurrowPairTriggers[i]);
                }
            }
        }

        /// <summary>
        /// Returns false at the first named tile whose stored signal lacks the given state. Blank
        /// names are skipped, so an empty list, or one holding only blank names, matches both true
        /// and false.
        /// </summary>
        private bool CheckIfAllTilesMatchState(bool stateToCheck)
        {
            for (int i = 0; i < _tileSignals.Count; i++)
            {
                if (!string.IsNullOrEmpty(_tileSignals[i]))
                {
                    bool matchesState = GameConfiguration.HasSignalState(new SharedTriggerable.SignalState {Name = _tileSignals[i], State = stateToCheck});
                    if (!matchesState) {return false;}
                }
            }
            return true;
        }
        
        private void EvaluatePuzzleCompletion()
        {
            if (_hasBeenCompleted) { return; }

            bool allXsComplete = CheckIfAllTilesMatchState(true);
            bool allOsComplete = CheckIfAllTilesMatchState(false);

            if (allXsComplete || allOsComplete)
            {
                // If both results hold, as with no named tiles, only the X trigger is sent because
                // of the else-if.
                if (allXsComplete && !string.IsNullOrEmpty(_allXPuzzleCompletedTrigger))
                {
                    SharedTrigger.Send(this, _allXPuzzleCompletedTrigger, gameObject);
                }
                else if (allOsComplete && !string.IsNullOrEmpty(_allOPuzzleCompletedTrigger))
                {
                    SharedTrigger.Send(this, _allOPuzzleCompletedTrigger, gameObject);
                }

                // The general completion trigger goes out after any result trigger and does not
                // depend on which result was reached.
                if (!string.IsNullOrEmpty(_puzzleCompletedTrigger))
                {
                    SharedTrigger.Send(this, _puzzleCompletedTrigger, gameObject);
                }
                _hasBeenCompleted = true;
            }
        }
    }
}
