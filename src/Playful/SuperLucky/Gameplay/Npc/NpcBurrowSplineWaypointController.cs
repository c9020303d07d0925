/*
 * Adds no members, so it behaves as NpcSplineWaypointController under its own component type.
 */
using Playful.SuperLucky.Gameplay.Npc;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc
{
    public class NpcBurrowSplineWaypointController : NpcSplineWaypointController
    {
    }
}
