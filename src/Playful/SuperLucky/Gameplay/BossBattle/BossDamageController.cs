/*
 * Gates boss damage behind a flag. When damage is allowed, TryDamage forwards a configured
 * response string to the sibling AnimationActionController. The flag can be set directly or
 * reopened with OnDamageReady; TryDamage itself does not close it.
 */
using Playful.SuperLucky.Sequences;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    public class BossDamageController : MonoBehaviour
    {
        [SerializeField]
        private string _reallyTookDamageResponse = "on_damage";

        [SerializeField]
        private bool _canTakeDamage = true;

        private AnimationActionController _actionController;

        public void SetCanTakeDamage(bool state)
        {
            _canTakeDamage = state;
        }

        public void OnDamageReady()
        {
            _canTakeDamage = true;
        }

        public void TryDamage()
        {
            if (_canTakeDamage == false)
            {
                return;
            }

            _actionController.RespondTo(_reallyTookDamageResponse);
        }

        void Start()
        {
            // Fetched in Start, so TryDamage depends on Start having run first.
            _actionController = GetComponent<AnimationActionController>();
        }

        public void DestroySelf()
        {
            Destroy(gameObject);
        }
    }
}
