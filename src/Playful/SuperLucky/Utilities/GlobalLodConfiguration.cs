/*
 * Editor-created asset holding a distance table with one entry per cell depth, coarsest first.
 */
using UnityEngine;

namespace Playful.SuperLucky.Utilities
{
    [CreateAssetMenu(fileName = "GlobalLodConfiguration", menuName = "Global Lod Configuration")]
    public class GlobalLodConfiguration : ScriptableObject
    {
        [Tooltip("Distances start from the largest objects and go to the smallest. Make sure the list count stays unchanged.\nSmallest object size is 1, largest is 24.")]
        [SerializeField]
        private float[] _distances;

        /// <summary>
        /// Copies the defaults instead of sharing the array, so editing the asset leaves
        /// GlobalLod.DefaultDistances unchanged.
        /// </summary>
        private void Reset()
        {
            _distances = new float[GlobalLod.DefaultDistances.Length];
            System.Array.Copy(GlobalLod.DefaultDistances, _distances, _distances.Length);
        }

        public float[] GetDistances()
        {
            return _distances;
        }
    }
}
