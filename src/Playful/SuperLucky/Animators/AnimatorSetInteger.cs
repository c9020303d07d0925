/*
 * Sets a fixed integer parameter on an Animator each time the shared trigger named by
 * _receiveTrigger fires. Start registers the listener, and React does nothing when no Animator is
 * assigned.
 */
using Playful.Unity.Events;
using UnityEngine;
using Playful.SuperLucky.EditorHelpers;

namespace Playful.SuperLucky.Animators
{
	public class AnimatorSetInteger : MonoBehaviour
	{
		[SerializeField]
		private Animator _myAnimator;

        [SerializeField]
        private string _integerToSet;

        [SerializeField]
        private int _value;

		[SerializeField, Tooltip("The sharedTrigger string to listen for"), SharedTrigger(VisualLinkType.Trigger, false)]
		private string _receiveTrigger;

        #region monobehaviour
        void Start()
        {
            SharedTrigger.Listen(this, React, _receiveTrigger);
        }
        #endregion

        #region internal data
        private void React()
        {
            if (_myAnimator != null)
            {
                _myAnimator.SetInteger(_integerToSet, _value);
            }
        }
        #endregion
    }
}
