/*
 * When the projectile sticks in world geometry, places a range indicator sized to the blast. When
 * the component is destroyed, it plays a destroy effect, removes the indicator and deals damage to
 * colliders within _range on _hitLayerMask. Damage goes through the entity manager resolved from
 * the type registry. A _range of zero or less turns off both the destroy effect and the damage,
 * though the indicator is still removed.
 */
#pragma warning disable 649
using Playful.Events;
using Playful.SuperLucky.Interactions;
using Playful.Unity;
using Playful.Unity.ProjectileSystem;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.ProjectileSystem
{
    public class AoeOnProjectileDestroy : MonoBehaviour
    {
        [SerializeField]
        private float _range = 0f;
        [SerializeField]
        private int _damageAmount = 1;
        [SerializeField]
        private string _destroyEffect = null;
        [SerializeField]
        private string _damageEffect = null;
        [SerializeField]
        private LayerMask _hitLayerMask = new LayerMask();
        [SerializeField]
        private GameObject _visualRangeIndicatorPrefab = null;
        private GameObject _visualRangeIndicator = null;

        void Start()
        {
            // Subscribes to the projectile's stuck-in-world event, which is what brings up the
            // range indicator.
            this.RegisterEventHandler<Playful.Unity.ProjectileSystem.Projectile.ProjectileStuckInWorldEvent>(OnProjectileStuckInWorldEvent, true);
        }

        private void OnProjectileStuckInWorldEvent(Playful.Unity.ProjectileSystem.Projectile.ProjectileStuckInWorldEvent e)
        {
            _visualRangeIndicator = _visualRangeIndicatorPrefab = Instantiate(_visualRangeIndicatorPrefab);
            _visualRangeIndicator.transform.position = transform.position;
            // X and Y are scaled by the diameter and Z stays at 1, so a _range of 3 gives a scale
            // of (6, 6, 1).
            _visualRangeIndicator.transform.localScale = new Vector3(_range * 2, _range * 2, 1);
        }

        void OnDestroy()
        {
            // The effect needs both a positive range and a non-empty effect name.
            if (_range > 0 && !string.IsNullOrEmpty(_destroyEffect))
            {
                EffectUtil.PlayEffectAt(this, _destroyEffect, transform.position);
            }
            if (_visualRangeIndicator != null)
            {
                Destroy(_visualRangeIndicator);
            }
            if (_range > 0)
            {
                // Only colliders on _hitLayerMask within _range of this object's position are
                // gathered.
                Collider[] cols = UnityEngine.Physics.OverlapSphere(transform.position, _range, _hitLayerMask);
                var hitBodies = new System.Collections.Generic.HashSet<Rigidbody>();
                foreach (Collider col in cols)
                {
                    // Triggers, this object's own collider and further colliders of a body already
                    // hit are skipped; every other hit collider takes damage.
                    if (col != null && !col.isTrigger && this.gameObject != col.gameObject && (col.attachedRigidbody == null || hitBodies.Add(col.attachedRigidbody)))
                    {
                        // The entity manager is resolved again for each collider that passes the
                        // filter.
                        Unity.Entities.IEntityManager entityManager = Unity.Config.TypeRegistry.Resolve<Unity.Entities.IEntityManager>();
                        // The direction argument is the unit vector from the hit collider toward
                        // the blast centre, and the collider's own position is passed as the hit
                        // point.
                        entityManager.TryDealDamage(this, col.gameObject, _damageAmount, _damageEffect, col.transform.position, (transform.position - col.transform.position).normalized, DamageType.Default);
                    }
                }
            }
        }
    }
}
