/*
 * Stores a lightmap index and scale-offset for each renderer in two index-aligned lists and writes
 * them onto the renderers in Start, including in edit mode. Add appends to both lists together, so
 * entry i of _lightmapData belongs to entry i of _renderers, and GetOverrideData relies on that
 * pairing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Config
{
    [ExecuteInEditMode]
    public class LightmapOverride : MonoBehaviour
    {
        [System.Serializable]
        public class LightmapOverrideData
        {
            public int LightmapIndex;
            public Vector4 ScaleOffset;

            public LightmapOverrideData(int index, Vector4 scaleOffset)
            {
                LightmapIndex = index;
                ScaleOffset = scaleOffset;
            }
        }

        public const string LightmapOverrideFileName = "ScaleOffsetOverride.asset";

        [SerializeField]
        List<MeshRenderer> _renderers;

        [SerializeField]
        List<LightmapOverrideData> _lightmapData;

        private void Start()
        {
            ApplyOverrideData();
        }

        public void ApplyOverrideData()
        {
            foreach (var renderer in _renderers)
            {
                var data = GetOverrideData(renderer);
                if (data != null)
                {
                    renderer.lightmapScaleOffset = data.ScaleOffset;
                    renderer.lightmapIndex = data.LightmapIndex;
                }
            }
        }

        /// <summary>
        /// IndexOf returns the first match, so a renderer added twice only ever gets its first
        /// data; a renderer that is not in the list gives null.
        /// </summary>
        public LightmapOverrideData GetOverrideData( MeshRenderer renderer )
        {
            int index = _renderers.IndexOf( renderer );
            if (index == -1)
            {
                return null;
            }

            return _lightmapData[index];
        }

        public void Add( MeshRenderer renderer, LightmapOverrideData data )
        {
            // If either list is missing, Reset replaces both, dropping any entries in the other
            // list so the two stay aligned.
            if (_renderers == null || _lightmapData == null)
            {
                Reset();
            }

            _renderers.Add( renderer );
            _lightmapData.Add(data);
        }

        /// <summary>
        /// The Unity editor also calls a MonoBehaviour method named Reset when the component is
        /// added or reset, which clears all stored data.
        /// </summary>
        public void Reset()
        {
            _renderers = new List<MeshRenderer>();
            _lightmapData = new List<LightmapOverrideData>();
        }
    }
}
