/*
 * Turns a target into a row clearer. When its own target is hit, it sends a damage event, with
 * itself as the source, to every other child of the enclosing row spawner.
 */
using System.Linq;
using Playful.Events;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    public class ShootingGalleryTargetRowDestroyer : MonoBehaviour
    {
        private ShootingGalleryTargetRowSpawner _parentRowSpawner;

        private void Start()
        {
            _parentRowSpawner = GetComponentInParent<ShootingGalleryTargetRowSpawner>();

            this.RegisterEventHandler<ShootingGalleryTarget.LocalHitEvent>(OnTargetHitEvent);
        }

        private void OnTargetHitEvent(ShootingGalleryTarget.LocalHitEvent e)
        {
            // Damage from any row destroyer is ignored, not only damage from this one, so a
            // destroyer hit by another destroyer's event does not start a second sweep.
            if (e.DamageEvent != null && e.DamageEvent.SourceComponent is ShootingGalleryTargetRowDestroyer)
            {
                return; //Don't infinitely destroy from self firing.
            }

            if (_parentRowSpawner != null)
            {
                Transform row = _parentRowSpawner.transform;
                for (int i = 0; i < row.childCount; ++i)
                {
                    Transform child = row.GetChild(i);
                    if (child != transform) //Ignore self
                    {
                        DamageInteractionEvent damageEvent = new DamageInteractionEvent(this);
                        child.SendExplicitEvent(damageEvent);
                    }
                }
            }
        }
    }
}
