/*
 * Makes a shooting-gallery target react to damage events on its colliders. Spawn, hit and destroy
 * are announced on the global event node for the manager. Each accepted hit is also sent as a
 * LocalHitEvent on this object, and that event's handlers decide whether the target is removed.
 * Accepted hits are rate-limited by a cooldown, and penalty targets accept hits only from a ball.
 */
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.UI;
using Playful.Unity.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    public class ShootingGalleryTarget : MonoBehaviour
    {
        [SerializeField] private ParticleSystem _spark;
        [SerializeField] private ParticleSystem _flash;

        /// <summary>
        /// Exposed read-only through the properties below; the penalty defaults are negative
        /// amounts.
        /// </summary>
        [Header("Rewards / Penalties")]
        [SerializeField] private int _pointReward = 5;
        [SerializeField] private int _ballReward = 1;
        [SerializeField] private int _pointPenalty = -10;
        [SerializeField] private int _ballPenalty = -2;
        [SerializeField] private bool _isPenalty;

        /// <summary>
        /// Time.time of the last accepted hit; hits within _cooldown seconds of it are ignored.
        /// </summary>
        private float _lastHitTime;
        private float _cooldown = 0.4f;
        /// <summary>
        /// Set once by DestroyTarget; it blocks further hits and repeat destruction during the
        /// delayed destroy.
        /// </summary>
        private bool _isDestroyed;

        public int PointReward { get { return _pointReward; } }
        public int BallReward { get { return _ballReward; } }
        public int PointPenalty { get { return _pointPenalty; } }
        public int BallPenalty { get { return _ballPenalty; } }
        public bool IsPenalty { get { return _isPenalty; } set { _isPenalty = value; } }

        private void Start()
        {
            // The handler is registered on every collider found, so a hit on any of them reaches
            // OnHit.
            List<Collider> colliders = HelperFunctions.FindComponentsInChildren<Collider>(this);
            for (int i = 0; i < colliders.Count; ++i)
            {
                colliders[i].RegisterEventHandler<DamageInteractionEvent>(OnHit);
            }

            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.SendExplicitEvent(new ShootingGalleryManager.TargetSpawnedEvent(this));
            }
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.SendExplicitEvent(new ShootingGalleryManager.TargetDestroyedEvent(this));
            }

            // Mirrors the registration in Start so this target's OnHit is removed from its
            // colliders' local events.
            List<Collider> colliders = HelperFunctions.FindComponentsInChildren<Collider>(this);
            for (int i = 0; i < colliders.Count; ++i)
            {
                LocalEvents events = colliders[i].FindLocalEvents();
                events.Events.RemoveEventHandler<DamageInteractionEvent>(OnHit);
            }
        }


        private void DestroyTarget()
        {
            if(_isDestroyed)
            {
                return;
            }
            _isDestroyed = true;
            // The mesh is hidden at once, while the object itself is destroyed one second later.
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            if(meshRenderer != null)
            {
                meshRenderer.enabled = false;
            }
            Destroy(gameObject, 1);
        }
    
        /// <summary>
        /// Sent locally on the target for each accepted hit. DestroyTarget starts true, and a
        /// handler can set it false to keep the target alive.
        /// </summary>
        public class LocalHitEvent : CoreEvent
        {
            public LocalHitEvent(ShootingGalleryTarget target, DamageInteractionEvent damageEvent)
            {
                Target = target;
                DestroyTarget = true;
                DamageEvent = damageEvent;
            }

            public ShootingGalleryTarget Target { get; private set; }
            public DamageInteractionEvent DamageEvent { get; private set; }
            public bool DestroyTarget { get; set; }
        }

        private void OnHit(DamageInteractionEvent damageEvent)
        {
            if(IsPenalty)
            {
                BallPhysics ball = damageEvent.SourceComponent.GetComponent<BallPhysics>();
                if (ball == null)
                {
                    return; //Penalty targets should only destroy when hit by a ball.
                }
            }
            // Example: a hit accepted at t=2.0 blocks hits until after 2.4, so a hit at 2.3 is
            // ignored and one at 2.5 counts. Because _lastHitTime starts at 0, hits before t
            // passes 0.4 are ignored too.
            if(Time.time > _lastHitTime + _cooldown && !_isDestroyed)
            {
                _lastHitTime = Time.time;
                if (GlobalEvents.HasInstance)
                {
                    GlobalEvents.Node.SendExplicitEvent(new ShootingGalleryManager.HitTargetEvent(this));
                }
                // Every accepted hit flashes; only non-penalty targets also spark.
                _flash.Play();
                if (!_isPenalty)
                {
                    _spark.Play();
                }

                LocalHitEvent localEvent = new LocalHitEvent(this, damageEvent);
                // The flag is read right after sending, so only changes made during the send take
                // effect.
                this.SendExplicitEvent(localEvent);
                if (localEvent.DestroyTarget)
                {
                    DestroyTarget();
                }
            }
        }
    }
}
