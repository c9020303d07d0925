/*
 * Component holding one inspector-editable flag, ShouldSplodeSourceOnBonk, whose property also
 * lets code change it at runtime.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public class BonkInteractionSettings : UnityEngine.MonoBehaviour
    {
        [SerializeField]
        private bool _shouldSplodeSourceOnBonk;

        public bool ShouldSplodeSourceOnBonk
        {
            get { return _shouldSplodeSourceOnBonk; }
            set { _shouldSplodeSourceOnBonk = value; }
        }
    }
}
