/*
 * A serializable description of a named animation action: one activation step plus response steps
 * keyed by animation-event names. Each ActionTrigger pairs an optional UnityEvent with an optional
 * Animator trigger. It also carries wait times that callers read and apply, because TryAction
 * itself fires at once. Initialize must run before GetResponse, since it fills the lookup from
 * _responseActions.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Playful.SuperLucky.Sequences
{
    [System.Serializable]
    public class AnimationAction
    {
        [System.Serializable]
        public class ActionTrigger
        {
            [SerializeField]
            [Tooltip("What animation event we respond to. Not applicable for top-level Actions.")]
            private string _responseTrigger;
            [SerializeField]
            private string _animationTrigger;
            [SerializeField]
            private UnityEvent _action;
            [SerializeField]
            private float _waitBefore;
            [SerializeField]
            private float _waitAfter;

            /// <summary>
            /// The Animator hash is computed on the first TryAction and then cached, so later calls
            /// reuse it.
            /// </summary>
            private bool _initialized;
            private int _triggerId;

            public string AnimationTrigger { get { return _animationTrigger; } }
            public string ResponseTrigger { get { return _responseTrigger; } }
            public UnityEvent Action { get { return _action; } }
            public float WaitBefore { get { return _waitBefore; } }
            public float WaitAfter { get { return _waitAfter; } }

            private void Initialize()
            {
                if (_initialized)
                {
                    return;
                }

                _initialized = true;
                _triggerId = Animator.StringToHash(_animationTrigger);
            }

            public void TryAction(Animator animator)
            {
                Initialize();

                if (_action != null)
                {
                    _action.Invoke();
                }

                // When the hash is zero, SetTrigger is skipped and only the UnityEvent runs.
                if (animator != null && _triggerId != 0)
                {
                    animator.SetTrigger(_triggerId);
                }
            }
        }

        [SerializeField]
        private string _id;

        [SerializeField]
        private ActionTrigger _activationAction;

        [SerializeField]
        private ActionTrigger[] _responseActions;

        /// <summary>
        /// This lookup is filled by Initialize and is empty until then, so GetResponse returns null
        /// for every trigger before Initialize runs.
        /// </summary>
        private Dictionary<string, ActionTrigger> _responseByTrigger = new Dictionary<string, ActionTrigger>();

        private bool _initialized;

        public string ID { get { return _id; } }
        public ActionTrigger ActivationAction { get { return _activationAction; } }
        public int ResponseActionCount { get { return _responseActions.Length; } }
        public ActionTrigger GetResponseAction(int index) { return _responseActions[index]; }

        public ActionTrigger GetResponse(string trigger)
        {
            ActionTrigger item;
            _responseByTrigger.TryGetValue(trigger, out item);
            return item;
        }

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            // Entries that are null or have no ResponseTrigger are skipped. When two entries share
            // a trigger name, the later one in the array wins.
            for (int i = 0; i < _responseActions.Length; ++i)
            {
                ActionTrigger action = _responseActions[i];
                if (action != null && !string.IsNullOrEmpty(action.ResponseTrigger))
                {
                    _responseByTrigger[action.ResponseTrigger] = action;
                }
            }
        }
    }
}
