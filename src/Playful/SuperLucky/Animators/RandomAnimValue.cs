/*
 * Writes a random value into a named Animator parameter on entry, with SendFunction choosing
 * whether state entry or state machine entry fires it, and AnimValueType choosing float, int or
 * bool.
 */
using System;
using UnityEngine;

namespace Playful.SuperLucky.Animators
{
	public class RandomAnimValue : StateMachineBehaviour
	{
        public enum RandomAnimValueType
        {
            Float, // used for blends
            Int, // used for random animation states
            Bool // used for random if statements
        }

        // for telling the script to apply the change at the state machine enter or the state enter
        public enum Stimulus
        {
            OnStateEnter,
            OnStateMachineEnter
        }

        [Header("General")]
        public Stimulus SendFunction;
        public RandomAnimValueType AnimValueType;

        [Header("Float")]
        public float FloatValueMinimum = 0f;
        public float FloatValueMaximum = 1f;

        [Header("Int")]
        public int IntValueMinimum = 0;
        public int IntValueMaximum = 1;

        /// <summary>
        /// Looked up by string on each send, so it must match an Animator parameter of the chosen
        /// type.
        /// </summary>
        public string AnimValueName = string.Empty;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (SendFunction == Stimulus.OnStateEnter)
			{
                SendAnimValue(animator);
            }
        }

		public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
            if (SendFunction == Stimulus.OnStateMachineEnter)
            {
                SendAnimValue(animator);
            }
        }

        private void SendAnimValue(Animator animator)
        {
            switch(AnimValueType)
            {
                case RandomAnimValueType.Float:
                    // The float range includes both ends.
                    animator.SetFloat(AnimValueName, UnityEngine.Random.Range(FloatValueMinimum, FloatValueMaximum));
                break;
                case RandomAnimValueType.Int:
                    // The int range excludes the maximum: the defaults 0 and 1 always give 0, and
                    // picking among states 0 to 3 needs a maximum of 4.
                    animator.SetInteger(AnimValueName, UnityEngine.Random.Range(IntValueMinimum, IntValueMaximum));
                break;
                case RandomAnimValueType.Bool:
                    // Range(0, 2) yields 0 or 1, which becomes false or true with equal odds.
                    animator.SetBool(AnimValueName, Convert.ToBoolean(UnityEngine.Random.Range(0, 2)));
                break;
            }
        }
	}
}
