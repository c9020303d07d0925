/*
 * Holds several NodeSequences and an index choosing the active one. An out-of-range index is
 * logged and the previous choice is kept.
 */
using System.Collections.Generic;
using UnityEngine;
using Playful.SuperLucky.Gameplay.BossBattle;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Sequences {
    public class NodeSequenceSelector : MonoBehaviour {
        int _sequenceIndex = 0;

        [SerializeField] List<NodeSequence> _sequences = new List<NodeSequence>();

        /// <summary>
        /// The list must not be empty; the index starts at 0.
        /// </summary>
        public NodeSequence GetActiveSequence() {
            return _sequences[_sequenceIndex];
        }

        public void SetSequenceIndex(int index) {
            if (index < 0 || index >= _sequences.Count) {
                DebugPlayful.LogErrorFormat("Attempting to set NodeSequenceSelector._sequenceIndex on {0} out of range. Attempted value: {1}", name, index);
            }
            else{
                _sequenceIndex = index;
            }
        }
    }
}
