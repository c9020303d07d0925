/*
 * Draws the object's mesh a second time with a material built from _outlineShader, and animates
 * that material's _Color and _Thickness. Awake creates the material and caches the mesh from a
 * MeshFilter on the same object. Update turns Time.time into a 0–1 blend for each property using
 * that property's own mode and period, then lerps between its start and end values. OnRenderObject
 * draws the mesh only if a MeshFilter was found, and OnDestroy frees the material.
 */
using System;

using Playful.Unity.Utility;

using UnityEngine;
using UnityEngine.Rendering;

namespace Playful.SuperLucky.Effects
{
    public class OutlineHighlight : MonoBehaviour
    {

        [SerializeField] private Shader _outlineShader;

        [Header("Color Over Time")]
        [SerializeField] private float _colorUpdatePeriod = 2f;
        [SerializeField] private Color _startColor = Color.white;
        [SerializeField] private Color _endColor = Color.clear;
        [SerializeField] private UpdateMode _colorUpdateMode;

        [Header("Thickness Over Time")]
        [SerializeField] private float _thicknessUpdatePeriod = 2f;
        [Range(0f, 0.5f)]
        [SerializeField] private float _startThickness = 0.05f;
        [Range(0f, 0.5f)]
        [SerializeField] private float _endThickness = 0.05f;
        [SerializeField] private UpdateMode _thicknessUpdateMode;

        private Material _mat;
        private Mesh _mesh;
        
        private void Awake()
        {
            // Each component owns its own material, so the per-frame colour and thickness changes
            // stay local to it; OnDestroy destroys it.
            _mat = new Material(_outlineShader);
            if (GetComponent<MeshFilter>() != null)
            {
                _mesh = GetComponent<MeshFilter>().mesh;
            }
        }
        
        private void OnRenderObject()
        {
            if(_mesh != null)
            {
                // SetPass must run before DrawMeshNow so the draw uses the outline shader's first
                // pass; the mesh is drawn in world space through localToWorldMatrix.
                _mat.SetPass(0);
                Graphics.DrawMeshNow(_mesh, transform.localToWorldMatrix);
            }
        }
        
        /// <summary>
        /// Returns a blend in 0–1 for the given mode. For PingPong with period 2 at time 1.5:
        /// 1.5/2*2 = 1.5, which bounces back to 0.5. Step with period 2 at time 3: 3 % 2 / 2 = 0.5,
        /// so the result is 1 (first half of each period 0, second half 1).
        /// </summary>
        private float CalculateBlend(UpdateMode mode, float period)
        {
            switch(mode)
            {
                case UpdateMode.None:
                    return 0f;
                case UpdateMode.PingPong:
                    return Mathf.PingPong(Time.time / period * 2f, 1f);
                case UpdateMode.Sine:
                    // One full sine cycle per period, scaled from -1..1 into 0..1, so the blend is
                    // 0.5 at time 0.
                    return (Mathf.Sin(Time.time * Mathf.PI * 2f / period) * 0.5f) + 0.5f;
                case UpdateMode.Step:
                    var blend = Time.time % period / period;
                    return (blend < 0.5f) ? 0f : 1f;
                default:
                    return 0f;
            }
        }

        private void Update()
        {
            var colorBlend = CalculateBlend(_colorUpdateMode, _colorUpdatePeriod);
            var color = Color.Lerp(_startColor, _endColor, colorBlend);
            _mat.SetColor("_Color", color);

            var thicknessBlend = CalculateBlend(_thicknessUpdateMode, _thicknessUpdatePeriod);
            var thickness = Mathf.Lerp(_startThickness, _endThickness, thicknessBlend);
            _mat.SetFloat("_Thickness", thickness);
        }
        
        private void OnDestroy()
        {
            Destroy(_mat);
        }
        
        /// <summary>
        /// None keeps the start value, because the blend stays 0.
        /// </summary>
        private enum UpdateMode : int
        {  
            None,
            PingPong, 
            Sine, 
            Step, 
        }
    }
}
