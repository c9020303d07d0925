/*
 * A component that moves between states listed in the editor when shared triggers fire, and saves
 * which state is active. Awake indexes the states by id and list position; Start registers the
 * save record and subscribes each state's transition trigger to TransitionToState. A transition
 * runs the state's enter and dual actions and marks the record dirty. A restore, from loading or
 * from the scenes-loaded hook, runs the restore and dual actions and leaves the record unmarked.
 * Each action invokes its UnityEvent and then sends its output trigger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Playful.SuperLucky;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.Unity.Events;

namespace Playful.SuperLucky.StateMachine
{
    public class TriggerStateMachine : MonoBehaviour, ISerializeToObjectTable
    {
        /// <summary>
        /// List order sets each state's CalculatedIndex, which the forward-only check compares, so
        /// reordering states changes which transitions are allowed.
        /// </summary>
        [SerializeField] List<State> _states = new List<State>();
        /// <summary>
        /// When true, a trigger for a state earlier in the list than the active one is ignored;
        /// restores skip this check.
        /// </summary>
        [SerializeField] private bool _onlyTransitionForward = true;
        /// <summary>
        /// When set, the first listed state is restored after all scenes load, as long as nothing
        /// else has set a state and the game is not a fresh start.
        /// </summary>
        [SerializeField] private bool _restoreAtFirstStateIfNotFreshStart;
        /// <summary>
        /// Null until the first transition or restore.
        /// </summary>
        State _activeState;
        Dictionary<string, State> _statesById = new Dictionary<string, State>();
        /// <summary>
        /// Assigned in Start; transitions that happen before then are not marked dirty.
        /// </summary>
        RecordElement _record;

        #region Interface

        /// <summary>
        /// Triggers a state's transition. Get's ignored if we aren't on a state it can transition from.
        /// </summary>
        /// <param name="id">The trigger to transition to.</param>
        public void TransitionToState( string id )
        {
            State thisState = GetState( id );
            // Unknown ids and the already active state are ignored, so a repeated trigger does not
            // rerun enter actions.
            if ( thisState == null || thisState == _activeState )
                return;
            // For example, with the active state at index 3, a trigger for index 1 is dropped
            // while index 4 goes ahead. With no active state yet, any state can be entered.
            if ( _onlyTransitionForward && _activeState != null && thisState.CalculatedIndex < _activeState.CalculatedIndex )
                return;

            // Set before the actions run, so any action that queries or retriggers this machine
            // sees the new state.
            _activeState = thisState;
            thisState.DoEnterTransition( this );

            // Only transitions mark the record dirty; restores leave it as it was loaded.
            if ( _record != null )
                _record.MarkDirty();
        }

        /// <summary>
        /// Directly sets the state to the specified state. Meant for saves and recalling specific states already reached.
        /// </summary>
        /// <param name="id">The id of the state to restore to.</param>
        public void RestoreState( string id )
        {
            State thisState = GetState(id);
            // Restoring the already active state is skipped, so restore actions run once per
            // change.
            if ( thisState == null || thisState == _activeState )
                return;

            _activeState = thisState;
            thisState.DoRestoreAction( this );
        }

        #endregion

        #region MonoBehaviour

        private void Awake()
        {
            // Special quest session tricks for the intro sequence.
            if ( Game.IsSceneForQuestPermanenceHack && name.ToLowerInvariant().Contains( "intro_cutscene" ) )
            {
                _restoreAtFirstStateIfNotFreshStart = true;
            }

            if ( _restoreAtFirstStateIfNotFreshStart )
            {
                // The handler is added only when the flag is set. OnDestroy removes it in every
                // case, and removing a handler that was never added leaves a C# event unchanged.
                GameConfiguration.OnAllScenesLoaded += OnGameAllScenesLoaded;
            }

            for ( int idx = 0; idx < _states.Count; ++idx )
            {
                State state = _states[idx];
                // States with no id are left out of the lookup, so they cannot be reached by id,
                // and their CalculatedIndex keeps the default 0.
                if ( string.IsNullOrEmpty( state.Id ) )
                    continue;
                state.CalculatedIndex = idx;
                // A repeated id overwrites the earlier entry, so only the last state with that id
                // is reachable, while each state keeps its own list index.
                _statesById[state.Id] = state;
            }
        }

        private void Start()
        {
            // The returned record is the one that TransitionToState marks dirty.
            _record = RecordRootComponent.RegisterAttachedElement( this, RecordPermanence.Level, RecordPermanence.Level );
            for ( int idx = 0; idx < _states.Count; ++idx )
            {
                // Adds one listener per list entry; each lambda captures its own state, so its
                // trigger transitions to that state's id.
                ListenForState( _states[idx] );
            } 
        }

        private void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= OnGameAllScenesLoaded;
        }

        #endregion

        #region Internal

        private State GetState( string id )
        {
            State state;
            // TryGetValue leaves the result null when the id is missing, and both callers treat
            // null as "ignore".
            _statesById.TryGetValue( id, out state );
            return state;
        }

        #endregion

        #region Message Responders

        private void ListenForState( State state )
        {
            SharedTrigger.Listen( this, () => TransitionToState( state.Id ), state.TransitionTrigger );
        }

        private void OnGameAllScenesLoaded()
        {
            // A null _activeState means neither a transition nor a loaded save has set a state. On
            // a fresh start the machine is left with no state.
            if ( _activeState == null && _restoreAtFirstStateIfNotFreshStart 
                && _states.Count > 0 && !GameConfiguration.Instance.IsFreshStart )
            {
                RestoreState( _states[0].Id );
            }
        }

        #endregion

        #region Serialization

        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            // One ref variable serves both directions: when writing it holds the active id or an
            // empty string, and when reading the stream fills it with the saved id.
            string activeState = _activeState != null ? _activeState.Id : string.Empty;
            stream.Serialize( ref activeState );
            // An empty saved id means no state was active, so nothing is restored.
            if ( !stream.IsWriting && !string.IsNullOrEmpty( activeState ) )
            {
                RestoreState( activeState );
            }
        }

        #endregion

        [Serializable]
        private class State
        {
            [NonSerialized] public int CalculatedIndex;
            [SerializeField] string _id;
            [SerializeField] 
            [EditorHelpers.SharedTrigger( VisualLinkType.Trigger, false), Tooltip( "The trigger that will cause this state to get set and perform its enter transition." )] string _transitionTrigger;
            [SerializeField] private StateAction _stateEnterTransition;
            [SerializeField] private StateAction _stateRestoreAction;
            [SerializeField, Tooltip( "Happens on Transition and Restore." )] private StateAction _stateDualAction;

            public string Id { get { return _id; } }
            public string TransitionTrigger { get { return _transitionTrigger; } }
            public StateAction StateEnterTransition { get { return _stateEnterTransition; } }
            public StateAction StateRestoreAction { get { return _stateRestoreAction; } }
            public StateAction StateDualAction { get { return _stateDualAction; } }

            /// <summary>
            /// Called on transition.
            /// </summary>
            public void DoEnterTransition( TriggerStateMachine source )
            {
                // The enter action runs before the dual action.
                if ( _stateEnterTransition != null )
                    _stateEnterTransition.DoAction( source );
                if ( _stateDualAction != null )
                    _stateDualAction.DoAction( source );
            }

            /// <summary>
            /// Called when set directly via a restore.
            /// </summary>
            public void DoRestoreAction( TriggerStateMachine source )
            {
                // Restore runs its own action and then the shared dual action, so effects needed
                // on both paths belong in the dual action.
                if ( _stateRestoreAction != null )
                    _stateRestoreAction.DoAction( source );
                if ( _stateDualAction != null )
                    _stateDualAction.DoAction( source );
            }
        }

        [Serializable]
        private class StateAction
        {
            [SerializeField]
            [EditorHelpers.SharedTrigger( VisualLinkType.Trigger, true)] string _outputTrigger;
            [SerializeField] private UnityEvent _action;

            public string OutputTrigger { get { return _outputTrigger;  } }

            public void DoAction( TriggerStateMachine source )
            {
                // The UnityEvent runs before the output trigger is sent, with this machine's
                // GameObject as the sender and the Manual trigger type.
                if ( _action != null )
                    _action.Invoke();
                SharedTrigger.Send( source, _outputTrigger, source.gameObject, ClockworkTriggerType.Manual );
            }
        }

        private void OnDrawGizmos()
        {
            // In the editor, draws a link for each action's output trigger and for the state's
            // input trigger; null entries are skipped.
            for (int idx = 0; idx < _states.Count; ++idx)
            {
                var state = _states[idx];

                if (state == null)
                {
                    continue;
                }

                var enterTransition = state.StateEnterTransition;
                var restoreAction = state.StateRestoreAction;
                var dualAction = state.StateDualAction;

                if (enterTransition != null)
                {
                    VisualLinkManager.DrawOutputTrigger(enterTransition.OutputTrigger, this);
                }

                if (restoreAction != null)
                {
                    VisualLinkManager.DrawOutputTrigger(restoreAction.OutputTrigger, this);
                }

                if (dualAction != null)
                {
                    VisualLinkManager.DrawOutputTrigger(dualAction.OutputTrigger, this);
                }

                VisualLinkManager.DrawInputTrigger(state.TransitionTrigger, this);  
            }
        }
    }
}
