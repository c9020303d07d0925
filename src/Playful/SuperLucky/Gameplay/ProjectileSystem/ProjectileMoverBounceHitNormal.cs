/*
 * Makes the projectile bounce: each collision it survives reflects its velocity about the surface
 * normal from the event.
 */
#pragma warning disable 649
using Playful.Unity;
using Playful.Unity.ProjectileSystem;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.ProjectileSystem
{

public class ProjectileMoverBounceHitNormal : Element
    {
        void Start()
        {
            Events.RegisterEventHandler<Unity.ProjectileSystem.Projectile.CollisionStayAliveEvent>(OnCollisionStayAlive);
        }

        void OnCollisionStayAlive(Unity.ProjectileSystem.Projectile.CollisionStayAliveEvent e)
        {
            // Looked up on every event; without a Projectile on this object the event is ignored.
            Projectile projectile = GetComponent<Projectile>();
            if (projectile != null)
            {
                // Reflect flips the velocity component along the normal and keeps the speed.
                projectile.Velocity = Vector3.Reflect(projectile.Velocity, e.HitNormal);
            }
        }
    }
}
