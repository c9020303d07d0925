/*
 * Abstract base for components that supply a target Transform on request.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    public abstract class TargetProvider : MonoBehaviour
    {
        public abstract Transform GetTargetTransform();
    }
}
