/*
 * Feeds a light's data to this renderer's shader through a property block: the linear colour, with
 * intensity in w, is captured once in Start, while the position is refreshed and reapplied every
 * LateUpdate.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class GhostShaderLight : MonoBehaviour
    {
        public Light light;
        Color _color;

        Renderer _renderer;
        MaterialPropertyBlock _mpb;

        void Start()
        {
            _renderer = GetComponent<Renderer>();
            _mpb = new MaterialPropertyBlock();

            _color = light.color.linear;

            _mpb.SetVector("_GhostLightColor", new Vector4(_color.r, _color.g, _color.b, light.intensity));
        }

        void LateUpdate()
        {
            _mpb.SetVector("_GhostLightPos", light.transform.position);

            _renderer.SetPropertyBlock(_mpb);
        }
    }
}
