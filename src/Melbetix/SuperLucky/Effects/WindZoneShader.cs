/*
 * Feeds the WindZone's direction, main strength and turbulence to shaders every frame, in edit
 * mode too. It also sends two accumulated values: WindTime, which advances by windMain per second,
 * and an offset that moves along the wind direction. The first instance becomes Instance, and
 * later instances immediately destroy their GameObject.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    [RequireComponent(typeof(WindZone))]
    [ExecuteInEditMode]
    public class WindZoneShader : MonoBehaviour
    {
        public static WindZoneShader Instance;

        public WindZone ThisWindZone;
        public float WindTime;
        private Vector3 _windOffset = Vector3.zero;

        void Start()
        {
            ThisWindZone = gameObject.GetComponent<WindZone>();
            
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                DestroyImmediate(gameObject);
            }
        }

        void Update()
        {
            if (ThisWindZone == null)
            {
                return;
            }

            WindTime += Time.deltaTime * ThisWindZone.windMain;
            // Example: with windMain 1 and turbulence 1, the offset moves 0.1 units per second,
            // about 1/600 of a unit per frame at 60 fps.
            _windOffset += ThisWindZone.transform.forward * Time.deltaTime * ThisWindZone.windMain * 0.1f * ThisWindZone.windTurbulence;
            
            Shader.SetGlobalVector("_WindDir", ThisWindZone.transform.forward);
            Shader.SetGlobalFloat("_WindSpeed", ThisWindZone.windMain);
            Shader.SetGlobalFloat("_WindTurn", ThisWindZone.windTurbulence);
            Shader.SetGlobalFloat("_WindTime", WindTime);
            Shader.SetGlobalVector("_WindOffset", _windOffset);
        }
    }
}
