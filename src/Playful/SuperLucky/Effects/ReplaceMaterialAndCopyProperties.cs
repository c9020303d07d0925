/*
 * At Start, walks every renderer on this object and its children, skipping listed ones, and
 * replaces each material slot with a fresh copy of _newMaterial that carries over the named
 * textures from the slot's old material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class ReplaceMaterialAndCopyProperties : MonoBehaviour
    {
        [SerializeField] Material _newMaterial;
        [SerializeField] List<string> _texturesToCopy = new List<string>();
        [SerializeField] List<Renderer> _ignoreRenderers;

        void Start()
        {
            List<Renderer> renderers = new List<Renderer>();
            GetComponentsInChildren(renderers);

            for (int i = 0; i < renderers.Count; i++)
            {
                Renderer r = renderers[i];

                if (_ignoreRenderers != null && _ignoreRenderers.Contains(r))
                {
                    continue;
                }

                // The getter returns a copy of the array, so the edited array must be assigned
                // back below for the change to take effect.
                Material[] mats = r.sharedMaterials;

                for (int j = 0; j < mats.Length; j++)
                {
                    mats[j] = CreateModifiedMaterial(mats[j]);
                }

                r.sharedMaterials = mats;
            }
        }

        Material CreateModifiedMaterial(Material source)
        {
            // Without a replacement material the slot keeps its original material.
            if (_newMaterial == null)
            {
                return source;
            }

            // Each slot gets its own copy, even when several slots share the same source.
            Material mat = Instantiate(_newMaterial);

            for (int i = 0; i < _texturesToCopy.Count; i++)
            {
                string prop = _texturesToCopy[i];

                if (string.IsNullOrEmpty(prop))
                {
                    continue;
                }

                // A property missing on either material is skipped silently.
                if (mat.HasProperty(prop) && source.HasProperty(prop))
                {
                    mat.SetTexture(prop, source.GetTexture(prop));
                }
            }

            return mat;
        }
    }
}
