/*
 * Counts the balls left in a shooting gallery, starting at _startingAmmo. The count drops by one
 * for each player DroppedEvent whose DropTarget has a BallPhysics component. Targets raise or
 * lower it through ChangeAmmo. Every change goes out as a global AmmoAmountChangedEvent, and a
 * count of zero calls Finish on the scene's ShootingGalleryManager.
 */
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    /// <summary>
    /// The gallery's balls: each ball the player throws uses one, targets give or take some, and
    /// running out ends the gallery.
    /// </summary>
    public class ShootingGalleryAmmoManager : MonoBehaviour
    {
        [SerializeField] private int _startingAmmo = 10;

        private int _ammo;
        private PlayerController _player;

        public int GetAmmoCount()
        {
            return _ammo;
        }

        private void Awake()
        {
            _ammo = _startingAmmo;
        }

        private void Start()
        {
            _player = PlayerController.Instance;
            if (_player != null)
            {
                // If no player exists at Start, drops never spend balls; OnDestroy unregisters
                // from the same stored player.
                _player.Events.RegisterEventHandler<PickupController.DroppedEvent>(OnDropped);
            }
        }

        private void OnDestroy()
        {
            if (_player != null)
            {
                _player.Events.RemoveEventHandler<PickupController.DroppedEvent>(OnDropped);
            }
        }

        private void OnDropped(PickupController.DroppedEvent e)
        {
            if (e.DropTarget != null && e.DropTarget.GetComponent<BallPhysics>() != null)
            {
                ChangeAmmo(-1, null);
            }
        }

        /// <summary>
        /// The count never drops below zero; reaching zero finishes the gallery.
        /// </summary>
        public void ChangeAmmo(int amount, ShootingGalleryTarget source)
        {
            // Clamped at zero: with 1 ball and a change of -3 the count becomes 0, yet the event
            // still reports -3.
            _ammo = Mathf.Max(0, _ammo + amount);
            GlobalEvents.Node.SendExplicitEvent(new ShootingGalleryManager.AmmoAmountChangedEvent(source, amount));
            if (_ammo == 0)
            {
                // Finish returns early once the gallery is over, so later changes at zero don't
                // end it again.
                var manager = FindObjectOfType<ShootingGalleryManager>();
                if (manager != null)
                {
                    manager.Finish();
                }
            }
        }
    }
}
