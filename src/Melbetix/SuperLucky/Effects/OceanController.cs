/*
 * Pushes one set of wave parameters (speeds, scale, displacement, push, three tiling vectors and a
 * wave texture) into the ocean material and every splash material, so all of them animate from the
 * same values. Start can first load these values from the ocean material, which replaces the
 * inspector values. It then writes them to all the materials. Update writes them again each frame
 * while _updateEveryFrame is set, so runtime inspector edits reach the shaders.
 */
using Playful.SuperLucky.Global;
using UnityEngine;


namespace Playful.SuperLucky.Effects
{
    public class OceanController : MonoBehaviour
    {
        [SerializeField] private Material OceanMaterial;
        [SerializeField] private Material[] SplashMaterials;
        [SerializeField] private Texture _WaveTex;
        [SerializeField] private float _Speed = 2f;
        [SerializeField] private float _Scale = 4f;
        [SerializeField] private float _Disp = 2.5f;
        [SerializeField] private float _Push = -0.7f;
        [SerializeField] private Vector4 _Tiling1 = new Vector4(0.5f, 0.5f, 0.02f, 0f);
        [SerializeField] private Vector4 _Tiling2 = new Vector4(0.7f, 0.7f, 0.01f, 0.01f);
        [SerializeField] private Vector4 _Tiling3 = new Vector4(1.3f, 1.3f, 0.01f, 0.02f);
        /// <summary>
        /// When true and OceanMaterial is assigned, the material's current values overwrite every
        /// inspector value at Start, including _WaveTex.
        /// </summary>
        [SerializeField] private bool _getInitialValuesFromMaterial = true;
        /// <summary>
        /// When false, the materials are written only once, in Start.
        /// </summary>
        [SerializeField] private bool _updateEveryFrame = true;

        private void Start()
        {
            if (_getInitialValuesFromMaterial && OceanMaterial != null)
            {
                _Speed = OceanMaterial.GetFloat("_Speed");
                _Scale = OceanMaterial.GetFloat("_Scale");
                _Disp = OceanMaterial.GetFloat("_Disp");
                _Push = OceanMaterial.GetFloat("_Push");
                _Tiling1 = OceanMaterial.GetVector("_Tiling1");
                _Tiling2 = OceanMaterial.GetVector("_Tiling2");
                _Tiling3 = OceanMaterial.GetVector("_Tiling3");
                _WaveTex = OceanMaterial.GetTexture("_WaveTex");
            }

            UpdateMaterials();
        }

        private void UpdateMaterials()
        {
            if (OceanMaterial != null)
                UpdateMaterial(OceanMaterial);

            // The splash materials get exactly the same values as the ocean. Setting properties on
            // these Material references changes them for every renderer that shares them.
            for (var i = 0; i < SplashMaterials.Length; i++)
            {
                UpdateMaterial(SplashMaterials[i]);
            }
        }

        /// <summary>
        /// The property names here must match the ones read in Start, so a value read from the
        /// ocean material goes back out under the same name.
        /// </summary>
        private void UpdateMaterial(Material material)
        {
            material.SetFloat("_Speed", _Speed);
            material.SetFloat("_Scale", _Scale);
            material.SetFloat("_Disp", _Disp);
            material.SetFloat("_Push", _Push);
            material.SetVector("_Tiling1", _Tiling1);
            material.SetVector("_Tiling2", _Tiling2);
            material.SetVector("_Tiling3", _Tiling3);
            material.SetTexture("_WaveTex", _WaveTex);
        }


        private void Update()
        {
            if (_updateEveryFrame)
                UpdateMaterials();
        }
    }
}
