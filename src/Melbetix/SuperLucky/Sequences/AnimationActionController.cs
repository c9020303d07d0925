/*
 * Runs AnimationActions on an Animator in response to named actions and shared clockwork triggers.
 * Awake indexes the serialized actions by ID and the standalone triggers by response name.
 * DoAction or DoActionImmediate makes an action active and fires its activation step. RespondTo
 * receives shared trigger events and calls from the proxy. It fires any matching standalone
 * trigger and then the active action's matching response, each after its own WaitBefore delay.
 */
using Playful.SuperLucky.Sequences;
using Playful.Unity.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Sequences
{
    public class AnimationActionController : Element
    {
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private AnimationAction[] _actions;
        [SerializeField]
        private AnimationAction.ActionTrigger[] _triggers;

        private Dictionary<string, AnimationAction> _actionsById = new Dictionary<string, AnimationAction>();
        private Dictionary<string, AnimationAction.ActionTrigger> _triggersByTrigger = new Dictionary<string, AnimationAction.ActionTrigger>();

        /// <summary>
        /// DoAction and DoActionImmediate set this field. Responses come only from this action, and
        /// it stays active until another action replaces it.
        /// </summary>
        private AnimationAction _activeAction;

        private void OnSharedClockworkTrigger(SharedClockworkTriggerEvent e)
        {
            RespondTo(e.SharedName);
        }

        public int ActionCount { get { return _actions.Length; } }
        public AnimationAction GetActionAt(int index) { return _actions[index]; }

        public AnimationAction GetAction(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            AnimationAction item;
            _actionsById.TryGetValue(id, out item);
            return item;
        }

        /// <summary>
        /// Only the delay before the step is applied here. WaitAfter is not used.
        /// </summary>
        private IEnumerator DoResponse(AnimationAction.ActionTrigger response)
        {
            if (response.WaitBefore > 0)
            {
                yield return new WaitForSeconds(response.WaitBefore);
            }

            response.TryAction(_animator);
        }

        /// <summary>
        /// One trigger can fire two responses, the standalone one and the active action's. Each
        /// runs in its own coroutine, so neither delay holds up the other.
        /// </summary>
        public void RespondTo(string trigger)
        {
            if (string.IsNullOrEmpty(trigger))
            {
                return;
            }

            AnimationAction.ActionTrigger actionTrigger;
            _triggersByTrigger.TryGetValue(trigger, out actionTrigger);
            if (actionTrigger != null)
            {
                StartCoroutine(DoResponse(actionTrigger));
            }

            if (_actions == null || _activeAction == null)
            {
                return;
            }

            AnimationAction.ActionTrigger response = _activeAction.GetResponse(trigger);
            if (response == null)
            {
                return;
            }

            StartCoroutine(DoResponse(response));
        }

        /// <summary>
        /// Unlike DoAction, this fires the activation step in the same call and ignores its
        /// WaitBefore. AnimationActionSequenceController calls it after applying that wait itself.
        /// </summary>
        public void DoActionImmediate(string id)
        {
            AnimationAction action = GetAction(id);
            if (action == null)
            {
                return;
            }

            _activeAction = action;
            _activeAction.ActivationAction.TryAction(_animator);
        }

        private IEnumerator DoActionRoutine(AnimationAction.ActionTrigger action)
        {
            if (action.WaitBefore > 0)
            {
                yield return new WaitForSeconds(action.WaitBefore);
            }

            action.TryAction(_animator);
        }

        public void DoAction(string id)
        {
            AnimationAction action = GetAction(id);
            if (action == null)
            {
                return;
            }

            _activeAction = action;
            StartCoroutine(DoActionRoutine(action.ActivationAction));
        }

        private void Reset()
        {
            _animator = GetComponent<Animator>();
        }

        private void Awake()
        {
            for (int i = 0; i < _actions.Length; ++i)
            {
                AnimationAction a = _actions[i];
                // Actions without an ID are skipped and never initialized, so GetAction cannot
                // find them. When IDs repeat, the last action in the array wins.
                if (a != null && !string.IsNullOrEmpty(a.ID))
                {
                    a.Initialize();
                    _actionsById[a.ID] = a;
                }
            }

            for (int i = 0; i < _triggers.Length; ++i)
            {
                AnimationAction.ActionTrigger a = _triggers[i];
                if (a != null && !string.IsNullOrEmpty(a.ResponseTrigger))
                {
                    _triggersByTrigger[a.ResponseTrigger] = a;
                }
            }
        }

        private void Start()
        {
            // Handlers are registered on both this element's event node and the global node, so a
            // shared trigger from either one reaches RespondTo.
            Events.RegisterEventHandler<SharedClockworkTriggerEvent>(OnSharedClockworkTrigger);
            GlobalEvents.Node.RegisterEventHandler<SharedClockworkTriggerEvent>(OnSharedClockworkTrigger);
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler<SharedClockworkTriggerEvent>(OnSharedClockworkTrigger);
            }
        }
    }
}
