/*
 * Holds the reticle's world position and active flag, shared by reference through events.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
    public class AimReticleState
    {
        public Vector3 ReticleWorldPosition;
        public bool IsReticleActive;
    }
}
