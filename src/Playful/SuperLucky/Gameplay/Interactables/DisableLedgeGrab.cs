/*
 * Declares DisableLedgeGrab, a MonoBehaviour with no members of its own.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Interactables
{
    public class DisableLedgeGrab : MonoBehaviour
    {
    }
}
