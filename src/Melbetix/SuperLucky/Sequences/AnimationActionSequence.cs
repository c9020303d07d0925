/*
 * A serializable list of action IDs, each with a wait after it. Two flags tell
 * AnimationActionSequenceController whether to loop this list and whether to start with it instead
 * of the first sequence.
 */
using UnityEngine;

namespace Playful.SuperLucky.Sequences
{
    [System.Serializable]
    public class AnimationActionSequence
    {
		[System.Serializable]
        public class SequenceItem
        {
            [SerializeField]
            private string _actionId;
            /// <summary>
            /// The controller waits this long after the item's action. It is seconds, or music
            /// beats when the controller moves forward on beats.
            /// </summary>
            [SerializeField]
            private float _waitAfter;

            public string ActionId { get { return _actionId; } }
            public float WaitAfter { get { return _waitAfter; } }
        }

        [SerializeField]
        private bool _loopSequence;
        [SerializeField]
        private bool _skipToThisSequenceOnStart;

        [SerializeField]
        private SequenceItem[] _sequenceItems;

        public bool ShouldLoopSequence { get { return _loopSequence; } }
        public int SequenceItemCount { get { return _sequenceItems.Length; } }
        public bool ShouldSkipToThisSequenceOnStart { get { return _skipToThisSequenceOnStart; } }

        public SequenceItem GetSequenceItem(int index)
        {
            return _sequenceItems[index];
        }
    }
}
