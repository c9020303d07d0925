/*
 * A map node that is always unlocked, whatever its requirements say, and does nothing when used.
 */
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Ui.MapScreen
{
    // Default behavior.
    public class MapLandingSpot : MapNode
    {
        public override void UpdateUnlockStatus()
        {
            base.UpdateUnlockStatus();

            IsUnlocked = true;
        }

        protected override void OnUseConfirm()
        {
            // Do nothing
        }
    }
}
