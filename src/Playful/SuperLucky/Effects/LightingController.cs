/*
 * Gathers scene lights every frame and hands up to 32 of them to shaders as global vector arrays.
 * In LateUpdate, each BaseLight adds its Light to the single BaseLightLister instance when the
 * light's intensity is above 0.001. In its own LateUpdate the lister packs the collected lights
 * into color, position and direction arrays, toggles USE_BASE_PASS_LIGHT, and clears the list for
 * the next frame. Which frame a light is packed in depends on the order in which these LateUpdates
 * run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Light))]
    public class BaseLight : MonoBehaviour
    {
        [SerializeField]
        private Light light;
        [SerializeField]
        private bool disableLight;

        void Start()
        {
            GetLight();
        }

        void GetLight()
        {
            light = GetComponent<Light>();
        }

        void AddLight()
        {
            if (light == null)
            {
                GetLight();
            }

            // Lights at or below 0.001 intensity are left out of the shader arrays.
            if (BaseLightLister.Instance != null && light != null && light.intensity > 0.001f)
            {
                BaseLightLister.Instance.AddLight(light);
            }

            // A disabled Unity light is still added on later frames, so it lights only through the
            // shader arrays.
            if (disableLight)
            {
                light.enabled = false;
            }
        }

        void LateUpdate()
        {
            AddLight();
        }
    }

    [ExecuteInEditMode]
    public class BaseLightLister : MonoBehaviour
    {
        public static BaseLightLister Instance;

        private List<Light> _lights;
        /// <summary>
        /// MUST match size of light arrays in Abstract-LightingPartial.cginc
        /// </summary>
        private const int MAX_LIGHTS = 32;

        private int _BaseLights;

        [SerializeField]
        private bool _enableBaseLights;

        private Vector4[] _BaseLightColor = new Vector4[MAX_LIGHTS];
        private Vector4[] _BaseLightPos = new Vector4[MAX_LIGHTS];
        private Vector4[] _BaseLightDir = new Vector4[MAX_LIGHTS];

        void Start()
        {

        }

        void OnEnable()
        {
            // Only the first enabled lister becomes Instance; any later one removes its own
            // component.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(this);
            }

            // The capacity is twice the shader limit, 64, before the list has to grow.
            _lights = new List<Light>(MAX_LIGHTS*2);
        }

        void OnDisable()
        {
            if (Instance == this)
            {
                Instance = null;
                // Only the registered instance switches the keyword off.
                Shader.DisableKeyword("USE_BASE_PASS_LIGHT");
            }
            _lights.Clear();
        }

        public void AddLight(Light light)
        {
            _lights.Add(light);
        }

        void LateUpdate()
        {
            if (_enableBaseLights)
            {
                Shader.EnableKeyword("USE_BASE_PASS_LIGHT");
                _BaseLights = 0;
                // All 32 slots are written each frame, and slots past the light count are zeroed
                // so no stale lights remain; lights beyond 32 are ignored.
                for (int i = 0; i < MAX_LIGHTS; ++i)
                {
                    if (i < _lights.Count)
                    {
                        _BaseLightColor[i] = new Vector4(_lights[i].color.r, _lights[i].color.g, _lights[i].color.b,
                            _lights[i].intensity);

                        // The w component holds 1/range, so a range of 10 gives 0.1.
                        _BaseLightPos[i] = new Vector4(_lights[i].transform.position.x, _lights[i].transform.position.y,
                            _lights[i].transform.position.z, (1f / _lights[i].range));

                        if (_lights[i].type == LightType.Spot)
                        {
                            // The w component is the cosine of half the spot angle, so a 60° spot
                            // gives cos 30° ≈ 0.866.
                            float spotCutoff = Mathf.Cos(_lights[i].spotAngle*0.5f*Mathf.Deg2Rad);
                            _BaseLightDir[i] = new Vector4(_lights[i].transform.forward.x, _lights[i].transform.forward.y,
                                _lights[i].transform.forward.z, spotCutoff);
                        }
                        else
                        {
                            _BaseLightDir[i] = Vector4.zero;
                        }
                        _BaseLights += 1;
                    }
                    else
                    {
                        _BaseLightColor[i] = Vector4.zero;
                        _BaseLightPos[i] = Vector4.zero;
                        _BaseLightDir[i] = Vector4.zero;
                    }
                }

                Shader.SetGlobalVectorArray("_BaseLightColor", _BaseLightColor);
                Shader.SetGlobalVectorArray("_BaseLightPos", _BaseLightPos);
                Shader.SetGlobalVectorArray("_BaseLightDir", _BaseLightDir);
                Shader.SetGlobalInt("_BaseLights", _BaseLights);
            }
            else
            {
                Shader.DisableKeyword("USE_BASE_PASS_LIGHT");
            }

            // Cleared even when base lights are off, so lights never pile up across frames.
            _lights.Clear();
        }
    }

}
