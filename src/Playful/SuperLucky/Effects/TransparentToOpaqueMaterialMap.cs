/*
 * A data asset that pairs transparent materials with opaque counterparts and answers lookups in
 * both directions. The forward lookup uses a dictionary keyed by the transparent material's name,
 * rebuilt from MaterialMappings on Awake and whenever the asset is edited. The reverse lookup
 * scans the list in order. Both strip the " (Instance)" suffix so runtime material copies match
 * their source assets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    [CreateAssetMenu(fileName = "TransparentToOpaqueMaterialMap", menuName = "Effects/TransparentToOpaqueMaterialMap", order = 2)]
    public class TransparentToOpaqueMaterialMap : ScriptableObject
    {
        [System.Serializable]
        public struct TransparentToOpaqueMap
        {
            public Material TransparentMaterial;
            public Material OpaqueMaterial;
        }

        public List<TransparentToOpaqueMap> MaterialMappings;

        /// <summary>
        /// Keyed by name rather than by reference, so a copied material still finds its pair.
        /// </summary>
        private Dictionary<string, Material> _lookUpTableMaterials = new Dictionary<string, Material>();

        private void Awake()
        {
            InitializeAll();
        }

        void OnValidate()
        {
            InitializeAll();
        }

        public void InitializeAll()
        {
            _lookUpTableMaterials.Clear();
            for (int i = 0; i < MaterialMappings.Count; i++)
            {
                // Half-filled pairs are skipped, so they take part in neither lookup.
                if (MaterialMappings[i].OpaqueMaterial == null || MaterialMappings[i].TransparentMaterial == null)
                {
                    continue;
                }

                // Add throws on a repeated name, so two pairs whose transparent materials share a
                // name leave the table filled only up to the first of them.
                _lookUpTableMaterials.Add(MaterialMappings[i].TransparentMaterial.name, MaterialMappings[i].OpaqueMaterial);
            }
        }

        public Material GetOpaqueMaterial(Material transparentMat)
        {
            // E.g. "Glass (Instance)" becomes "Glass". An unknown name returns null.
            string name = transparentMat.name.Replace(" (Instance)", string.Empty);
            Material mat;
            _lookUpTableMaterials.TryGetValue(name, out mat);
            return mat;
        }

        public Material GetTransparentMaterialForOpaqueMaterial(Material opaqueMat)
        {
            string matName = opaqueMat.name.Replace(" (Instance)", string.Empty);
            for (int m = 0; m < MaterialMappings.Count; m++) 
            {
                if (MaterialMappings[m].OpaqueMaterial == null)
                {
                    continue;
                }

                // Exact ordinal match, and the first matching pair in list order wins.
                if (string.CompareOrdinal(MaterialMappings[m].OpaqueMaterial.name, matName) == 0)
                {
                    return MaterialMappings[m].TransparentMaterial;
                }
            }
            return null;
        }
    }
}
