/*
 * Loops a Transforminator through a list of instruction sets. Each set's instructions are issued
 * together, then the controller waits that set's pause before issuing the next, wrapping back to
 * the first. Timing is driven from FixedUpdate through ManagedFixedUpdate, and nothing advances
 * while GameConfiguration reports the scene as not ready. Ids returned for issued instructions are
 * tracked until their completion callback removes them, and that list is only read by
 * OnAfterOrderedInstructionsGUI. Disabling resets the cycle so re-enabling starts again from the
 * first set.
 */
using Playful.Unity.Debug;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.Unity.DesignerTools
{
    public class TransforminatorLoopingController : MonoBehaviour
    {
        [SerializeField]
        private Transforminator _targetTransforminator;
        [SerializeField]
        private OrderedInstructionSet[] _orderedAnimInstructionsSet;
        
        private List<ActiveOrderedInstruction> _activeOrderedInstructions = new List<ActiveOrderedInstruction>();
        private bool _isActive;
        /// <summary>
        /// Starts at -1 so the first increment in IssueNextOrders lands on set 0.
        /// </summary>
        private int _currentOrderIndex = -1;
        /// <summary>
        /// Countdown to the next set. A negative value means idle, because ManagedFixedUpdate only
        /// counts down from zero or above.
        /// </summary>
        private float _timeTillNextOrder = -1.0f;

        /// <summary>
        /// Draws the tracked instructions in a greyed-out box and restores the caller's GUI.enabled
        /// afterwards.
        /// </summary>
        public void OnAfterOrderedInstructionsGUI()
        {
            bool wasEnabled = GUI.enabled;
            GUI.enabled = false;
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label("Active Instructions");
            for (int i = 0; i < _activeOrderedInstructions.Count; i++)
            {
                GUILayout.Label(_activeOrderedInstructions[i].ToString());
            }
            GUILayout.EndVertical();
            GUI.enabled = wasEnabled;
        }

        protected void Awake()
        {
            // With no target there is nothing to issue to, so the component switches itself off
            // before OnEnable and FixedUpdate can run.
            if (_targetTransforminator == null)
            {
                enabled = false;
            }
        }
        
        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so the target is
        /// pre-filled from the same object.
        /// </summary>
        private void Reset()
        {
            _targetTransforminator = GetComponent<Transforminator>();
        }
        
        private void OnEnable()
        {
            _isActive = true;

            // Before the scene is ready, a zero countdown defers the first set to the first fixed
            // step after readiness. Otherwise the first set is issued at once.
            if (SuperLucky.Global.GameConfiguration.Instance == null ||
                !SuperLucky.Global.GameConfiguration.Instance.IsSceneActiveAndReady)
            {
                _timeTillNextOrder = 0.0f;
            }
            else
            {
                IssueNextOrders();
            }
        }

        private void OnDisable()
        {
            _isActive = false;
            // Index back to -1 and countdown to idle, so re-enabling restarts at the first set.
            _currentOrderIndex = -1;
            _timeTillNextOrder = -1.0f;
        }

        private void IssueNextOrders()
        {
            if (!_isActive || !isActiveAndEnabled) return;

            // Wraps the index: with 3 sets, -1 gives 0, and 2 gives Mathf.Repeat(3,3) = 0 again.
            _currentOrderIndex = (int)Mathf.Repeat(_currentOrderIndex + 1.0f, _orderedAnimInstructionsSet.Length);
            var instructions = _orderedAnimInstructionsSet[_currentOrderIndex].Instructions;
            for (var i = 0; i < instructions.Length; i++)
            {
                var id = _targetTransforminator.IssueInstruction(instructions[i], OnInstructionCompleteCb);
                // Only non-negative ids are tracked and later matched by the completion callback.
                if (id >= 0)
                {
                    _activeOrderedInstructions.Add(new ActiveOrderedInstruction
                    {
                        SourceInstructionSet = _orderedAnimInstructionsSet[_currentOrderIndex],
                        ActiveInstructionId = id
                    });
                }
            }

            // Negative pauses are clamped to zero, so the next set goes out on the following fixed
            // step instead of the countdown staying idle.
            _timeTillNextOrder = Mathf.Max(_orderedAnimInstructionsSet[_currentOrderIndex].Delay, 0.0f);
        }

        private void OnInstructionCompleteCb(int instructionid)
        {
            // Removes only the first entry with that id, and unknown ids are ignored.
            int indexFound = _activeOrderedInstructions.FindIndex(o => o.ActiveInstructionId == instructionid);
            if (indexFound >= 0)
            {
                _activeOrderedInstructions.RemoveAt(indexFound);
            }
        }

        void FixedUpdate()
        {
            // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep.
            ManagedFixedUpdate(UnityEngine.Time.deltaTime);
        }
        
        public void ManagedFixedUpdate(float deltaTime)
        {
            if (SuperLucky.Global.GameConfiguration.Instance == null ||
                !SuperLucky.Global.GameConfiguration.Instance.IsSceneActiveAndReady)
            {
                return;
            }

            if (_timeTillNextOrder >= 0.0f)
            {
                // E.g. a pause of 0.5 with a 0.02 step issues the next set after about 25 steps.
                _timeTillNextOrder -= deltaTime;
                if (_timeTillNextOrder <= 0.0f)
                {
                    IssueNextOrders();
                }
            }
        }

        [Serializable]
        public class OrderedInstructionSet
        {
            [SerializeField]
            private TransforminatorInstruction[] _instructions;
            [SerializeField]
            private float _pauseTimeAfterInstructionGiven;

            public TransforminatorInstruction[] Instructions
            { get { return _instructions; } }
            
            public float Delay
            { get { return _pauseTimeAfterInstructionGiven; } }

            public override string ToString()
            {
                return string.Format("{0}", _instructions);
            }
        }

        /// <summary>
        /// Pairs an issued instruction id with the set it came from, for display.
        /// </summary>
        class ActiveOrderedInstruction
        {
            public OrderedInstructionSet SourceInstructionSet;
            public int ActiveInstructionId;

            public override string ToString()
            {
                return string.Format("{0}:ID<{1}>", SourceInstructionSet, ActiveInstructionId);
            }
        }
    }
}
