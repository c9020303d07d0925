/*
 * Counts clone deaths reported through a shared trigger and switches the animator to the real
 * death animation once enough clones in the round have died. The trigger is subscribed in Start.
 */
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    public class BossMittensClone : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("All clones should have component that sends this trigger on damage")]
        [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
        private string _cloneDiedRoundTrigger;

        [SerializeField]
        private Animator _animator;

        private string _animatorBoolDoRealDeath = "DoRealDeath";

        [SerializeField]
        private int _numClonesInRound;
        private int _deadClones = 0;

        void Start()
        {
            SharedTrigger.Listen(this, CloneDied, _cloneDiedRoundTrigger);
        }

        private void CloneDied()
        {
            _deadClones++;
            // With _numClonesInRound at 4, the third death sets the bool. Later deaths set it
            // again, which has no further effect.
            if (_deadClones >= _numClonesInRound - 1) // - 1 so normally we don't use the clone animation
            {
                _animator.SetBool(_animatorBoolDoRealDeath, true);
            }
        }
    }
}
