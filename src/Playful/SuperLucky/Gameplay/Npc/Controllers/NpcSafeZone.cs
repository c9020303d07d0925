using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Controllers
{
    /// <summary>
    /// A shelter that holds one NPC at a time. While the occupant opens it for kicks (its animation
    /// events), a tail swipe on the occupant throws it out: the occupant then gets an
    /// ExitedSafeZoneEvent and the zone is free again.
    /// </summary>
    public class NpcSafeZone : MonoBehaviour
    {
        /// <summary>Sent on the occupant's local events when it is thrown out of its zone.</summary>
        public class ExitedSafeZoneEvent
        {
            public NpcSafeZone SafeZone { get; private set; }

            public ExitedSafeZoneEvent(NpcSafeZone safeZone)
            {
                SafeZone = safeZone;
            }
        }

        private NPCElement _occupant;
        private bool _kickEnabled;

        public NPCElement Occupant
        {
            get { return _occupant; }
        }

        public bool CanEnterSafeZone(NPCElement npc)
        {
            return npc != null && npc.IsAlive && (_occupant == null || _occupant == npc);
        }

        public bool TryEnterSafeZone(NPCElement npc)
        {
            if (!CanEnterSafeZone(npc))
                return false;

            if (_occupant != npc)
            {
                _occupant = npc;
                _kickEnabled = false;
                npc.Events.RegisterEventHandler<SwipeInteractionEvent>(OnOccupantSwiped);
            }
            return true;
        }

        public void EnableKickFromZone(bool enable)
        {
            _kickEnabled = enable;
        }

        private void OnOccupantSwiped(SwipeInteractionEvent e)
        {
            if (_kickEnabled && _occupant != null)
                ExitSafeZone();
        }

        private void ExitSafeZone()
        {
            NPCElement occupant = _occupant;
            _occupant = null;
            _kickEnabled = false;
            occupant.Events.RemoveEventHandler<SwipeInteractionEvent>(OnOccupantSwiped);
            occupant.Events.SendEvent(new ExitedSafeZoneEvent(this));
        }
    }
}
