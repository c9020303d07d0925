using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// An encounter object that places itself on a generated platform.
    /// </summary>
    public abstract class SubObjectPlacer : MonoBehaviour
    {
        [SerializeField, Tooltip("Tried when this placer finds no place of its own.")]
        private SubObjectPlacer _fallbackPlacer;

        /// <summary>
        /// Places this object on the platform; false when it found no safe place.
        /// </summary>
        public abstract bool TryPlacement(GameObject platform);

        protected bool TryFallbackPlacer(GameObject platform)
        {
            return _fallbackPlacer != null && _fallbackPlacer != this && _fallbackPlacer.TryPlacement(platform);
        }
    }
}
