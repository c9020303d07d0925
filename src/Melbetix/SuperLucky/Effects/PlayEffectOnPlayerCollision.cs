using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    /// <summary>
    /// Plays an effect when the player hits the collider, unless the player touched it within the
    /// delay.
    /// </summary>
    public class PlayEffectOnPlayerCollision : MonoBehaviour
    {
        [SerializeField] private string _effectToPlay;
        [SerializeField] private float _reTriggerDelay = 0.25f;
        private float _lastTrigger;

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.collider.CompareTag("Player"))
            {
                if (Time.time > _lastTrigger + _reTriggerDelay)
                {
                    EffectUtil.PlayEffect(this, _effectToPlay, false, false);
                }
                // Updated on every player contact, even one that played nothing, so quick repeat
                // hits keep the effect silent.
                _lastTrigger = Time.time;
            }
        }

        private void OnCollisionStay(Collision collision)
        {
            if (collision.collider.CompareTag("Player"))
            {
                //Basically the intention here is to stop the effect from playing if the player lingers on the collider rather than flys through it
                _lastTrigger = Time.time;
            }
        }
    }  
}
