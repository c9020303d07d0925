/*
 * Exposes a serialized list of PlayerCostume entries and has no behaviour of its own.
 */
namespace Playful.SuperLucky.Startup
{
    using Playful.SuperLucky.Player;
    using System.Collections.Generic;
    using UnityEngine;

    public class PlayerCostumeReference : MonoBehaviour
    {
        public List<PlayerCostume> PlayerCostumes;
    }
}
