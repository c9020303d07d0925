/*
 * Exposes PlayTheEffect, which hands the serialized effect name to EffectUtil.PlayEffect with both
 * flags false.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class PlayEffect : MonoBehaviour
    {
        [SerializeField] private string _effectToPlay;

        public void PlayTheEffect()
        {
            EffectUtil.PlayEffect(this, _effectToPlay, false, false);
        }
    }
}
