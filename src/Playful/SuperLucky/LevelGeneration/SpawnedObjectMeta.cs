using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// What generation recorded about a piece it placed.
    /// </summary>
    public class SpawnedObjectMeta : MonoBehaviour
    {
        public string Slot;
        public Transform StartConnector;
        public Transform EndConnector;

        public PlatformSnapPlacer.PlacementRegion Region { get; private set; }

        /// <summary>
        /// False once the piece has been rejected; its boxes no longer block other pieces.
        /// </summary>
        public bool IsValid { get { return !_invalid; } }

        [SerializeField] private bool _invalid;

        public void SetRegion(PlatformSnapPlacer.PlacementRegion region)
        {
            Region = region;
        }

        public void Invalidate()
        {
            _invalid = true;
        }
    }
}
