/*
 * Plays a collection flourish for a Trinket on the same GameObject. Start subscribes OnCollect to
 * the trinket's OnCollectCallback. OnCollect disables the listed behaviours and fires the animator
 * trigger. After _splodeDelay seconds, Splode plays the effect and destroys the whole object.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Effects;
using Playful.Unity.Effects;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Trinkets
{
    public class FlourishOnTrinketCollect : MonoBehaviour
    {
        [SerializeField] private Animator                  _animator;
        [SerializeField] private string                    _animTrigger      = "Activate";
        [SerializeField] private float                     _splodeDelay      = 1.1f;
        [SerializeField] private EffectData                _effectData;
        [SerializeField] private List<Behaviour>           _componentsToDisable;
        
        private void OnCollect()
        {
            for (var i = 0; i < _componentsToDisable.Count; i++)
            {
                var componentToDisable = _componentsToDisable[i];
                // Null entries in the list are skipped, not treated as errors.
                if (componentToDisable == null) continue;
                componentToDisable.enabled = false;
            }
            
            if (_animator != null)
            {
                // Any AutoRotate on the animator's object is turned off before the animator is
                // enabled and triggered.
                var autoRotate = _animator.GetComponent<AutoRotate>();
                if (autoRotate != null) autoRotate.enabled = false;

                _animator.enabled = true;
                _animator.SetTrigger(_animTrigger);
            }
            
            HelperFunctions.DelayAction(this, Splode, _splodeDelay);
        }

        void Splode()
        {
            // The effect is placed at the animator's position when there is one, and otherwise at
            // this object's own position.
            if (_effectData != null) _effectData.DoEffects(_animator != null ? _animator.transform.position : transform.position);
            Destroy(gameObject);
        }

        // Use this for initialization
		private void Start()
		{
            Trinket trinket = GetComponent<Trinket>();            
            // Without a Trinket on this object, OnCollect is never subscribed and no flourish
            // happens.
            if (trinket != null) trinket.OnCollectCallback += OnCollect;
		}
    }
}
