/*
 * Counts how many configured signal states currently hold and sends shared triggers at chosen
 * counts. Start listens for each entry's signal, and SignalReceived turns the value into true or
 * false and updates the set of matching entry indices. When an entry newly matches,
 * IncrementCounter sends every trigger whose required count equals the new total; a drop in the
 * count sends nothing.
 */
using System;
using System.Collections.Generic;
using Playful.Unity;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;
using UnityEngine;

namespace Playful.SuperLucky.Triggerable
{
    public class SignalStateManager : MonoBehaviour
    {
        [SerializeField] private List<SharedTriggerable.SignalState> _states = new List<SharedTriggerable.SignalState>();

        [Serializable]
        private struct MultiStateTrigger
        {
            [Tooltip("The number of states that must be true to fire the trigger.")]
            [SerializeField] private int _numberOfStatesRequired;

            [Tooltip("The sharedTrigger string to be sent when the number of states are true.")]
            [SharedTrigger(VisualLinkType.Trigger, true)]
            [SerializeField] private string _sendTrigger;

            public int NumberOfStatesRequired   { get { return _numberOfStatesRequired; } }
            public string SendTrigger           {  get { return _sendTrigger; } } 
        }

        [SerializeField] private MultiStateTrigger[] _triggers;

        // Indices of the entries whose states are true
        private readonly HashSet<int> _statesTrue = new HashSet<int>();


        void Start()
        {
            for(int i = 0; i < this._states.Count; i++)
            {
                // A per-iteration copy, because a C# for-loop variable is shared by every closure
                // made in the loop; without it each listener would read the final index.
                int stateIndex = i;

                SharedTrigger.ListenForSignal(this, delegate (float x)
                {
                    // Any value above zero is true, so 0 and negative values are false.
                    this.SignalReceived(this._states[stateIndex].Name, x > 0.0f);
                }, this._states[stateIndex].Name);
            }
        }

        void SignalReceived(string signal, bool state)
        {
            // Compare signals
            for( int i = 0; i < this._states.Count; i++ )
            {
                SharedTriggerable.SignalState signalState = this._states[i];

                // An entry counts while its signal has its expected State: up as it turns so, down as
                // it turns back. Duplicate names each add to the count.
                if ( signalState.Name == signal ) {
                    if ( signalState.State != state ) {
                        this._statesTrue.Remove(i);
                    } else if ( this._statesTrue.Add(i) ) {
                        // A repeat of the same value finds the index already present, so no
                        // trigger fires again.
                        IncrementCounter();
                    }
                }
            }
        }

        void IncrementCounter()
        {
            // Compare triggers
            for( int i = 0; i < this._triggers.Length; i++ )
            {
                MultiStateTrigger stateTrigger = this._triggers[i];

                // Exact match, checked only as the count rises: with triggers needing 2 and 3, a
                // count going 1, 2, 3 sends each in turn, and falling back to 1 then rising to 2
                // sends the first again.
                if( this._statesTrue.Count == stateTrigger.NumberOfStatesRequired )
                {
                    SharedTrigger.Send(this, stateTrigger.SendTrigger, this.gameObject);
                }
            }
        }
    }
}
