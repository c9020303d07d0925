// Stand-in for TextMeshPro's TMP_Asset: the base of its font and sprite assets.
using UnityEngine;

namespace TMPro
{
    public class TMP_Asset : ScriptableObject
    {
        public Material material;
    }
}
