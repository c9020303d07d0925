/*
 * Tracks a boss fight's named state and numbered phase, and broadcasts each change to other
 * systems. The allowed state names come from an enum's member names through InitValidStates. Awake
 * checks the serialized initial state against that list. GoToState, GoToNextPhase and
 * OnBossDefeated each send a typed CoreEvent through Events, and the state change and defeat paths
 * also fire a SharedTrigger from this object, so both event listeners and trigger listeners can
 * react.
 */
using System;
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    public class BossBattleManager : Element
    {
        /// <summary>
        /// Sent on every GoToNextPhase call with the phase before and after the step, including
        /// when the new value has run past the last real phase.
        /// </summary>
        public class BossPhaseChangedEvent : CoreEvent
        {
            public BossPhaseChangedEvent(BossPhase prev, BossPhase next)
            {
                PreviousPhase = prev;
                NextPhase = next;
            }

            public BossPhase PreviousPhase { get; private set; }
            public BossPhase NextPhase { get; private set; }
        }

        /// <summary>
        /// Sent on every successful GoToState call, even when the new state equals the old one;
        /// StateChanged lets a listener tell the two cases apart.
        /// </summary>
        public class BossStateChangedEvent : CoreEvent
        {
            public BossStateChangedEvent(string prev, string next)
            {
                PreviousState = prev;
                NextState = next;
            }

            public string PreviousState { get; private set; }
            public string NextState { get; private set; }
            public bool StateChanged { get { return PreviousState != NextState; } }
        }

        public class BossDefeatedEvent : CoreEvent
        {

        }

        /// <summary>
        /// Phase1 through Phase4 are the real phases. Count sits one past the last real phase and
        /// marks the upper bound, and Invalid is a separate marker at -1.
        /// </summary>
        public enum BossPhase
        {
            Phase1 = 0,
            Phase2,
            Phase3,
            Phase4,
            Count,
            Invalid = -1
        }

        /// <summary>
        /// Filled by InitValidStates from enum member names. IsState matches against these exact
        /// strings, case included.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private string[] _validStates;

        [SerializeField]
        private string _initialState;

        [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        private string _bossDefeatedTriggerToSend = "Boss_Dead";

        private string _currentState;
        private BossPhase _currentBossPhase = BossPhase.Phase1;

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Runs only from Awake. If the initial state is not in _validStates, the error is logged
        /// and _currentState stays unset, so GetCurrentState returns null until GoToState succeeds.
        /// </summary>
        private void Initialize()
        {
            if (IsState(_initialState))
            {
                _currentState = _initialState;
            }
            else
            {
                DebugPlayful.LogError("[BossBattleManager] Invalid initial state set.");
            }
        }

        /// <summary>
        /// A non-enum type returns without touching the existing list. For an enum, the list is
        /// replaced by its member names in declaration order, so states are stored as text rather
        /// than enum values.
        /// </summary>
        public void InitValidStates(System.Type enumType)
        {
            if (!enumType.IsEnum)
            {
                return;
            }

            string[] stateNames = Enum.GetNames(enumType);
            _validStates = new string[stateNames.Length];

            for (int i = 0; i < _validStates.Length; i++)
            {
                _validStates[i] = stateNames[i];
            }
        }

        public void GoToNextPhase()
        {
            var prevPhase = _currentBossPhase;
            // The phase advances by one with no cap. From Phase4 it becomes Count, the check below
            // logs an error, and that out-of-range value is still stored and broadcast.
            _currentBossPhase = (BossPhase)(_currentBossPhase + 1);

            if (_currentBossPhase >= BossPhase.Count)
            {
                DebugPlayful.LogError("[BossBattleManager] Call made to GoToNextPhase() resulted in going beyond valid phases.");
            }

            Events.SendExplicitEvent<BossPhaseChangedEvent>(new BossPhaseChangedEvent(prevPhase, _currentBossPhase));
        }

        public BossPhase GetCurrentPhase()
        {
            return _currentBossPhase;
        }

        public string GetCurrentState()
        {
            return _currentState;
        }

        public bool IsInState(string stateName)
        {
            return _currentState == stateName;
        }

        /// <summary>
        /// A name outside _validStates is ignored with no log. A valid name first sends the typed
        /// event and then fires a shared trigger named after the state itself, so trigger listeners
        /// subscribe by the state string.
        /// </summary>
        public void GoToState(string newState)
        {
            if (!IsState(newState))
            {
                return;
            }

            string prevState = _currentState;
            _currentState = newState;
            Events.SendExplicitEvent<BossStateChangedEvent>(new BossStateChangedEvent(prevState, _currentState));
            Playful.Unity.Events.SharedTrigger.Send(newState, gameObject, ClockworkTriggerType.Manual);
        }

        public void OnBossDefeated()
        {
            Events.SendExplicitEvent<BossDefeatedEvent>(new BossDefeatedEvent());
            Playful.Unity.Events.SharedTrigger.Send(_bossDefeatedTriggerToSend, gameObject, ClockworkTriggerType.Manual);
        }

        /// <summary>
        /// A linear search using string equality.
        /// </summary>
        private bool IsState(string state)
        {
            for (int i = 0; i < _validStates.Length; i++)
            {
                if (_validStates[i] == state)
                {
                    return true;
                }
            }

            return false;
        }
    }

}
