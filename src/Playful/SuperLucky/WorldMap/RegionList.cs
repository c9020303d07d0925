using UnityEngine;

namespace Playful.SuperLucky.WorldMap
{
    [CreateAssetMenu]
    public class RegionList : ScriptableObject
    {
        //Used to create the region data variables
        [SerializeField]
        string[] _regions;

        public string[] Regions { get { return _regions; } }
    }
}
