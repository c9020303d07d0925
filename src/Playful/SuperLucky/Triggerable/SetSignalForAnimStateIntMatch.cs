/*
 * Sets a shared signal to 1 when an Animator integer parameter equals _goalAnimState and to 0
 * otherwise. CheckIfAnimatorIntMatchesGoal does the check and does nothing when no Animator is
 * assigned or the parameter name is empty.
 */
using System;
using UnityEngine;
using Playful.Unity;
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;

namespace PLayful.SuperLucky.Triggerable
{
    public class SetSignalForAnimStateIntMatch : MonoBehaviour
    {
        [SerializeField, Tooltip("The name of the integer variable in the Animator parameter list")]
        private string _animStateIntName;

        [SerializeField, Tooltip("The signal to set to true / false depending on animation state")]
        private string _signalName;

        [SerializeField, Tooltip("When the animator's 'Anim State Int Name' variable equals the 'goalAnimState' int value, the signal will be set to true")]
        private int _goalAnimState;

        [SerializeField] private Animator _animator;

        private void CheckIfAnimatorIntMatchesGoal()
        {
            if(_animator != null)
            {
                if (!string.IsNullOrEmpty(_animStateIntName))
                {
                    // Convert.ToInt32 turns the comparison into 1 or 0: with a goal of 3, a
                    // parameter value of 3 sends 1 and a value of 2 sends 0.
                    int comparison = Convert.ToInt32(_animator.GetInteger(_animStateIntName) == _goalAnimState);
                    SharedTrigger.SendSignal(this, _signalName, comparison, gameObject);
                }
            }
        }
    }
}
