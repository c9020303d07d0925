using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// A card source for generation: the platform, jump and placement sets of one type within a
    /// category, with its weight among the sockets of that category.
    /// </summary>
    public class GenerationSocket : MonoBehaviour
    {
        public string CategoryID;
        public string TypeID;
        public int Tickets = 1;

        public ObjectSet Platforms;
        public ObjectSet Jumps;
        public ObjectSet PlacementItems;

        /// <summary>
        /// The slot this copy of the socket fills in the level being generated.
        /// </summary>
        public string Slot { get; private set; }

        public void SetSlot(string slot)
        {
            Slot = slot;
        }

        /// <summary>
        /// Records this socket as the pick for its slot, so the selection lists what the level is
        /// built from.
        /// </summary>
        public void RandomizeForSlot(GenerationSelection selection)
        {
            if (selection != null && !string.IsNullOrEmpty(Slot))
            {
                selection.SocketsBySlot[Slot] = name;
            }
        }
    }
}
