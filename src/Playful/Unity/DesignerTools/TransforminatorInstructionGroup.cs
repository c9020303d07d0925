using System.Collections.Generic;
using UnityEngine;

namespace Playful.Unity.DesignerTools
{
    public class TransforminatorInstructionGroup : MonoBehaviour
    {
        [SerializeField]
        private Transforminator _targetTransforminator;
        [SerializeField]
        private TransforminatorInstruction[] _instructions;
        [SerializeField]
        private float _stopTime = -1f;

        private readonly List<int> _activeInstructionsId = new List<int>();

        /// <summary>
        /// Issues each instruction once and keeps the returned ids so OnDisable can stop them; ids
        /// are removed as instructions complete.
        /// </summary>
        private void OnEnable()
        {
            // If it's been enabled multiple times, we probably haven't been disabled before the last play,
            //   and some of the existing instructions may be out of reverse playback, currently killing that to try the originals
            if(_activeInstructionsId.Count > 0)
            {
                return;
            }

            _activeInstructionsId.Clear();
            _activeInstructionsId.Capacity = _instructions.Length;
            for(int i = 0; i < _instructions.Length; i++)
            {
                int id = _targetTransforminator.IssueInstruction(_instructions[i], OnInstructionComplete);
                // Reset instructions return -1 and are not tracked.
                if (id >= 0)
                {
                    _activeInstructionsId.Add(id);
                }
            }
        }

        private void OnDisable()
        {
            for(int i = 0; i < _activeInstructionsId.Count; i++)
            {
                // Uses this group's stop time; -1 keeps each instruction's own deceleration time.
                _targetTransforminator.StopInstruction(_activeInstructionsId[i], _stopTime);
            }
            _activeInstructionsId.Clear();
        }

        private void OnInstructionComplete(int id)
        {
            _activeInstructionsId.Remove(id);
        }
    }
}
