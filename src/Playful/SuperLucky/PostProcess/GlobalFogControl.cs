/*
 * Each frame, inspector fields for fog, sky, sun, character lights, light-probe limits and sand or
 * mud colors are pushed into global shader properties, and the bloom and god-ray fields are copied
 * onto the main camera's PostProcess. The static Instance holds the active controller: Awake
 * claims it unless another enabled controller already holds it, and SwapInstance hands it over
 * explicitly. Start is a coroutine. In play mode it waits until the camera motor is ready, then
 * caches the shader property IDs and default character-light values that DoNormalFog uses. Update
 * writes either fixed fog values, when fog is forced off, or the clamped live values followed by
 * the trilight ambient colors.
 */
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Effects;
using Playful.Unity.Debug;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.PostProcess
{
    /// <summary>
    /// Because of ExecuteInEditMode, this also runs in the editor, so inspector edits reach the
    /// shaders without entering play mode; Start then skips the camera wait.
    /// </summary>
    [ExecuteInEditMode]
    public class GlobalFogControl : MonoBehaviour
    {
        /// <summary>
        /// When set, Update writes the fixed values from DisableFog instead of the inspector
        /// values; the bloom, god-ray and sand writes still happen.
        /// </summary>
        [HideInInspector]
        public bool ForceDisableFog;

        /// <summary>
        /// Holds the active controller, assigned by Awake or SwapInstance. In play mode, Awake
        /// disables any other controller found while this one is active and enabled.
        /// </summary>
        public static GlobalFogControl Instance;

        [Tooltip("The color of the fog")]
        public Color FogColor;
        Color _defaultFogColor;

        [Tooltip("The color of the sky")]
        public Color SkyColor;

        Color _defaultSkyColor;

        [Tooltip("The color of the horizon")]
        public Color HorizonColor;

        Color _defaultHorizonColor;

        /// <summary>
        /// DoNormalFog replaces a negative value with its absolute value, so -0.3 becomes 0.3.
        /// </summary>
        [Tooltip("The density of the fog in the scene")]
        [Range(0, 10)]
        public float FogDensity = 0.1f;

        /// <summary>
        /// The _default* values are what DisableFog writes in place of the live fields.
        /// </summary>
        float _defaultFogDensity = 0.1f;

        [Tooltip("The min density of the fog in the sky")]
        [Range(0, 1)]
        public float FogSkyDensity = 0.1f;

        float _defaultFogSkyDensity = 0.1f;

        /// <summary>
        /// DoNormalFog clamps this to zero or above every frame.
        /// </summary>
        [Tooltip("The distance at which the fog color will become the sun color due to atmospheric scattering")]
        public float SunFade = 50;

        float _defaultSunFade = 50;

        /// <summary>
        /// DoNormalFog keeps this at least 0.01 below FogSkyEnd. For example, start 0.8 with end
        /// 0.5 becomes start 0.49, and the end stays 0.5.
        /// </summary>
        [Tooltip("the angle at which skybox fog should start ( -1 is down +1 is up )")]
        [Range(-1, 1)]
        public float FogSkyStart;

        float _defaultFogSkyStart;

        [Tooltip("the angle at which skybox fog should end ( -1 is down +1 is up )")]
        [Range(-1, 1)]
        public float FogSkyEnd = 1;

        float _defaultFogSkyEnd = 1;

        [Tooltip("the amount of glow the sun disc has in the sky")]
        [Range(0, 1)]
        public float SkySunGlow = 1;

        float _defaultSkySunGlow = 1;

        [Tooltip("the actual sun disc brightness")]
        [Range(0, 1)]
        public float SkySunDisc = 1;

        [Tooltip("how much influence the sun color has on the fog color")]
        [Range(0, 1)]
        public float SunFogInfluence = 1;

        float _defaultSunFogInfluence = 1;

        /// <summary>
        /// When false, DoNormalFog sets _HeightFogFactor to 0, pushes the height-fog start down to
        /// -10000 and sets the falloff to 0.1, ignoring the height fields below.
        /// </summary>
        public bool UseHeightFog;

        /// <summary>
        /// DoNormalFog raises values below 0.1 to 0.1.
        /// </summary>
        [Tooltip("The falloff of the height fog")]
        public float HeightFogFalloff = 5;

        float _defaultHeightFogFalloff = 5;
        
        /// <summary>
        /// While UseHeightFog is on and _cloudFloor is set, DoNormalFog overwrites this and the
        /// displacement and tiling fields each frame.
        /// </summary>
        [Header("These values will be filled in if there is a Cloud Floor object specified")]
        public float HeightFogStart = 5;

        float _defaultHeightFogStart = 5;

        public float HeightFogDisplace = 5;

        public Vector3 HeightFogTiling1 = new Vector3(1, 1, 1);

        public Vector3 HeightFogTiling2 = new Vector3(0, 0, 0);

        /// <summary>
        /// The bloom and god-ray fields are copied to the PostProcess every Update, including while
        /// fog is forced off. BloomAmount and GodRayAmount are clamped to 0..5 only inside
        /// DoNormalFog.
        /// </summary>
        [Header("These values will modulate the value of the post process")]
        [SerializeField]
        public bool BloomEnabled;

        [SerializeField]
        [Range(0, 5)]
        public float BloomAmount = 1;

        [Header("Bloom:")]
        [Range(0, 3)]
        public float BloomThreshold = 1;

        [Range(0, 1)]
        public float BloomExtra = 0.1f;

        [Range(1, 8)]
        public float BloomSpread = 6;

        [Header("God rays:")]
        [SerializeField]
        public bool GodRaysEnabled;

        [SerializeField]
        [Range(0, 5)]
        public float GodRayAmount = 1;

        /// <summary>
        /// When this is assigned and height fog is on, it supplies the height, displacement and
        /// tiling each frame and sets _HeightFogNoise to 1.
        /// </summary>
        [SerializeField]
        private CloudFloor _cloudFloor;

        /// <summary>
        /// DoNormalFog replaces this with SunLight.Instance.Light whenever a SunLight instance
        /// exists. If it ends up null, the main sun color and direction are not written.
        /// </summary>
        [Header("The main directional light in the scene, this will be automatically filled in if a Sunlight instance exists")]
        [SerializeField]
        private Light _sunLight;

        /// <summary>
        /// When null, the main sun's color and direction are written to the particle properties as
        /// well.
        /// </summary>
        [Header("Separate sun light for lit particles in the scene.  If not specified, _sunLight is used instead")]
        [SerializeField]
        private Light _sunLightForParticles;

        /// <summary>
        /// Only the first three slots are read. A null slot gets the default values from Start;
        /// slots beyond a shorter array are not written at all.
        /// </summary>
        [Header("Extra character lights")]
        [SerializeField]
        private Light[] _extraCharacterLight = new Light[3];

        /// <summary>
        /// Start fills these three slots. Each direction is already in the form sent to the shader,
        /// so it is not negated the way real light directions are.
        /// </summary>
        Color[] _defaultCharacterLightColors = new Color[3];
        Vector3[] _defaultCharacterLightDir = new Vector3[3];

        /// <summary>
        /// Taken from Camera.main in Start. If there is no main camera it stays null, and the bloom
        /// and god-ray settings are not forwarded.
        /// </summary>
        PostProcess _postProcess;

        /// <summary>
        /// In play mode, Start writes the DisableFog values once and then disables this component,
        /// so Update never runs.
        /// </summary>
        [SerializeField]
        private bool _disableGlobalFog;

        /// <summary>
        /// The three clamps are sent together as one vector (fog, sky, cloud, 1) to the
        /// _FogDensityClamps property.
        /// </summary>
        [Range(0, 1)]
        public float FogDensityClamp = 1.0f;

        [Range(0, 1)]
        public float SkyFogDensityClamp = 1.0f;

        [Range(0, 1)]
        public float CloudFogDensityClamp = 1.0f;

        #region Light Probe color clamping

        /// <summary>
        /// These HDR limits are uploaded as raw vector components, so the default maximum of 100
        /// per channel reaches the shader unchanged.
        /// </summary>
        [Header("Light Probe Clamp")]
        [ColorUsage(true, true, 0.0f, 9999.0f, 0.125f, 3f)]
        public Color MinLightProbeColor = new Color(0, 0, 0);
        [ColorUsage(true, true, 0.0f, 9999.0f, 0.125f, 3f)]
        public Color MaxLightProbeColor = new Color(100f, 100f, 100f);

        #endregion

        #region Sand controls

        /// <summary>
        /// The sand color is written by name in every Update. The splat mud color is written only
        /// inside DoNormalFog.
        /// </summary>
        [Header("Sand And Dirt Controls")]
        [SerializeField]
        private Color _sandColor = new Color(0.925f, 0.804f, 0.619f, 1.0f);

        [SerializeField]
        private Color _splatMudColor = new Color(0.109804f, 0.066667f, 0.066667f, 1.0f);

        [SerializeField]
        public Color CharacterMudColor = new Color(0.1999f, 0.0976f, 0.0507f, 1.0f);

        #endregion

        #region shader property hashes

        /// <summary>
        /// Start fills these IDs using Shader.PropertyToID, so the writes each frame use integer
        /// IDs instead of looking up names.
        /// </summary>
        private int _hashFogDensity;
        private int _hashFogSkyDensity;
        private int _hashFogColor;
        private int _hashSunColor;
        private int _hashSunDir;
        private int _hashSunColorForParticles;
        private int _hashSunDirForParticles;
        private int _hashSkySunGlow;
        private int _hashSkySunDisc;
        private int _hashSunFogInfluence;
        private int _hashSunFade;
        private int _hashSkyColor;
        private int _hashSkyColorHorizon;
        private int _hashFogSkyStart;
        private int _hashFogSkyEnd;
        private int _hashHeightFogStart;
        private int _hashHeightFogDisplace;
        private int _hashHeightFogTiling1;
        private int _hashHeightFogTiling2;
        private int _hashHeightFogFalloff;
        private int _hashHeightFogNoise;
        private int _hashFogDensityClamp;
        private int _hashMinLightProbeColor;
        private int _hashMaxLightProbeColor;
        private int _hashEnvironmentMudSplatColor;

        /// <summary>
        /// Index i corresponds to the properties _charLight{i}Dir and _charLight{i}Color, for i = 0
        /// to 2.
        /// </summary>
        private int[] _hashExtraCharacterLightsDir = new int[3];
        private int[] _hashExtraCharacterLightsColor = new int[3];

        #endregion

        /// <summary>
        /// Sets ambient lighting to trilight. The sky and equator colors are the sky and horizon
        /// colors passed through Desaturate with exponent 0.5. The ground color is 30% of their
        /// sum: a sky of (0.2,0.4,0.6) and a horizon of (0.6,0.4,0.2) give a ground of
        /// (0.24,0.24,0.24). This is called at the end of every DoNormalFog.
        /// </summary>
        public void ApplyRuntimeSettings()
        {
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = Desaturate(SkyColor, .5f);
            RenderSettings.ambientEquatorColor = Desaturate(HorizonColor, .5f);
            RenderSettings.ambientGroundColor = (SkyColor + HorizonColor) * .3f;
        }

        /// <summary>
        /// Acts on the static Instance rather than on this object. It disables the current holder,
        /// if there is one, then registers and enables newInstance. newInstance cannot be null,
        /// because enabled is set on it.
        /// </summary>
        public void SwapInstance(GlobalFogControl newInstance)
        {
            if (Instance != null)
            {
                Instance.enabled = false;
            }
            Instance = newInstance;
            Instance.enabled = true;
        }

        private void Awake()
        {
            // A component that starts disabled returns here and leaves Instance untouched.
            if (!enabled)
            {
                return;
            }
            
            // Another enabled controller already owns Instance, so an error is logged. In play
            // mode this controller is disabled; in edit mode it stays enabled but does not take
            // Instance.
            if (Instance != this && Instance != null && Instance.isActiveAndEnabled)
            {
                DebugPlayful.LogError("There is already a GlobalFogControl object in the scene");

                if (Application.isPlaying)
                {
                    enabled = false;
                }
            }
            else
            {
                // Takes over Instance when it is null, already this object, or held by an inactive
                // or disabled controller.
                Instance = this;
            }
        }

        private IEnumerator Start()
        {
            if (Application.isPlaying)
            {
                // This path writes the defaults once and stops the coroutine before any shader IDs
                // are cached.
                if (_disableGlobalFog)
                {
                    DisableFog();
                    enabled = false;
                    yield break;
                }

                // Waits frame by frame until a CameraMotor exists and reports ReadyToGo, and only
                // then looks up the camera. In edit mode there is no wait.
                while (CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo)
                {
                    yield return null;
                }
            }

            if (UnityEngine.Camera.main != null)
            {
                _postProcess = UnityEngine.Camera.main.GetComponent<PostProcess>();
            }

            #region Set up shader geometry hashes

            _hashFogDensity = Shader.PropertyToID("_FogDensity");
            _hashFogSkyDensity = Shader.PropertyToID("_FogSkyDensity");
            _hashFogColor = Shader.PropertyToID("_FogColor");
            _hashSunColor = Shader.PropertyToID("_SunColor");
            _hashSunDir = Shader.PropertyToID("_SunDir");
            _hashSunColorForParticles = Shader.PropertyToID("_SunColorForParticles");
            _hashSunDirForParticles = Shader.PropertyToID("_SunDirForParticles");
            _hashSkySunGlow = Shader.PropertyToID("_SkySunGlow");
            _hashSkySunDisc = Shader.PropertyToID("_SkySunDisc");
            _hashSunFogInfluence = Shader.PropertyToID("_SunFogInfluence");
            _hashSunFade = Shader.PropertyToID("_SunFade");
            _hashSkyColor = Shader.PropertyToID("_SkyColor");
            _hashSkyColorHorizon = Shader.PropertyToID("_SkyColorHorizon");
            _hashFogSkyStart = Shader.PropertyToID("_FogSkyStart");
            _hashFogSkyEnd = Shader.PropertyToID("_FogSkyEnd");
            _hashHeightFogStart = Shader.PropertyToID("_HeightFogStart");
            _hashHeightFogDisplace = Shader.PropertyToID("_HeightFogDisplace");
            _hashHeightFogTiling1 = Shader.PropertyToID("_HeightFogTiling1");
            _hashHeightFogTiling2 = Shader.PropertyToID("_HeightFogTiling2");
            _hashHeightFogFalloff = Shader.PropertyToID("_HeightFogFalloff");
            _hashHeightFogNoise = Shader.PropertyToID("_HeightFogNoise");
            // The field is named in the singular, but the property name ends in "s".
            _hashFogDensityClamp = Shader.PropertyToID("_FogDensityClamps");
            _hashEnvironmentMudSplatColor = Shader.PropertyToID("_EnvironmentMudDecalColor");

            // Builds the names _charLight0Dir and _charLight0Color through _charLight2Dir and
            // _charLight2Color.
            for (int i = 0; i < 3; i++)
            {
                var s = "_charLight" + i + "Dir";
                _hashExtraCharacterLightsDir[i] = Shader.PropertyToID(s);
                s = "_charLight" + i + "Color";
                _hashExtraCharacterLightsColor[i] = Shader.PropertyToID(s);
            }

            _hashMinLightProbeColor = Shader.PropertyToID("_MinLightProbeColor");
            _hashMaxLightProbeColor = Shader.PropertyToID("_MaxLightProbeColor");

            // cache default character light values
            _defaultCharacterLightColors[0] = new Color(.4f, .2f, .08f, 1.0f);
            // The direction is normalized: (.5,.5,1) has a length of about 1.225, so it becomes
            // about (0.408, 0.408, 0.816).
            _defaultCharacterLightDir[0] = Vector3.Normalize(new Vector3(.5f, .5f, 1.0f));

            _defaultCharacterLightColors[1] = new Color(.25f, .125f, .05f, 1.0f);
            _defaultCharacterLightDir[1] = Vector3.Normalize(new Vector3(-2f, .5f, 1.0f));

            _defaultCharacterLightColors[2] = new Color(.09f, .06f, .15f);
            _defaultCharacterLightDir[2] = Vector3.Normalize(new Vector3(0f, -1f, .2f));

            #endregion
        }
        
        /// <summary>
        /// Runs every frame in play mode, and in the editor when the scene changes, because of
        /// ExecuteInEditMode.
        /// </summary>
        private void Update()
        {
            if (ForceDisableFog)
            {
                DisableFog();
            }
            else
            {
                DoNormalFog();
            }

            if (_postProcess != null)
            {
                _postProcess.BloomEnabled = BloomEnabled;
                _postProcess.BloomThreshold = BloomThreshold;
                _postProcess.BloomExtra = BloomExtra;
                _postProcess.BloomAmount = BloomAmount;
                _postProcess.BloomSpread = BloomSpread;
                _postProcess.GodRaysEnabled = GodRaysEnabled;
                _postProcess.GodRayAmount = GodRayAmount;
            }

            // Written by name every frame, whether or not fog is forced off.
            Shader.SetGlobalColor("_SandColor", _sandColor);
        }

        /// <summary>
        /// Clamps the public fields in place, so the corrected values persist on the component. It
        /// then writes every fog, sun, character-light, probe and height-fog global, and finally
        /// refreshes the ambient colors.
        /// </summary>
        private void DoNormalFog()
        {
            if (SunLight.Instance != null)
            {
                _sunLight = SunLight.Instance.Light;
            }

            FogDensity = Mathf.Abs(FogDensity);
            FogSkyDensity = Mathf.Clamp01(FogSkyDensity);
            SunFade = Mathf.Max(0, SunFade);
            // The start is adjusted first so the end line only enforces the 0.01 gap; after the
            // first line the end usually stays as it was.
            FogSkyStart = Mathf.Min(FogSkyEnd - 0.01f, FogSkyStart);
            FogSkyEnd = Mathf.Max(FogSkyStart + 0.01f, FogSkyEnd);
            SkySunGlow = Mathf.Clamp01(SkySunGlow);
            SkySunDisc = Mathf.Clamp01(SkySunDisc);
            SunFogInfluence = Mathf.Clamp01(SunFogInfluence);
            HeightFogFalloff = Mathf.Max(0.1f, HeightFogFalloff);
            BloomAmount = Mathf.Clamp(BloomAmount, 0, 5);
            GodRayAmount = Mathf.Clamp(GodRayAmount, 0, 5);

            Shader.SetGlobalFloat(_hashFogDensity, FogDensity);
            Shader.SetGlobalVector(_hashFogDensityClamp, new Vector4(FogDensityClamp, SkyFogDensityClamp, CloudFogDensityClamp, 1.0f));
            Shader.SetGlobalFloat(_hashFogSkyDensity, FogSkyDensity);

            // Colors are converted to linear before upload.
            Shader.SetGlobalColor(_hashFogColor, FogColor.linear);

            if (_sunLight != null)
            {
                // The sun color is sent as linear RGB with the light's intensity in alpha, so a
                // white light at intensity 1.5 writes (1,1,1,1.5).
                Shader.SetGlobalColor(_hashSunColor, new Color(_sunLight.color.linear.r, _sunLight.color.linear.g, _sunLight.color.linear.b, _sunLight.intensity));
                Shader.SetGlobalVector(_hashSunDir, _sunLight.transform.forward);
                // if no sun light for particles, use the main sun
                if (_sunLightForParticles == null)
                {
                    Shader.SetGlobalColor(_hashSunColorForParticles, new Color(_sunLight.color.linear.r, _sunLight.color.linear.g, _sunLight.color.linear.b, _sunLight.intensity));
                    Shader.SetGlobalVector(_hashSunDirForParticles, _sunLight.transform.forward);
                }

            }

            // A dedicated particle light overrides whatever the main-sun branch wrote for
            // particles.
            if (_sunLightForParticles != null)
            {
                Shader.SetGlobalColor(_hashSunColorForParticles, new Color(_sunLightForParticles.color.linear.r, _sunLightForParticles.color.linear.g, _sunLightForParticles.color.linear.b, _sunLightForParticles.intensity));
                Shader.SetGlobalVector(_hashSunDirForParticles, _sunLightForParticles.transform.forward);
            }

            for (int i = 0; i < 3 && i < _extraCharacterLight.Length; i++)
            {
                if (_extraCharacterLight[i] != null)
                {
                    // Alpha is fixed at 1, so the light's intensity is not passed to the shader.
                    Shader.SetGlobalColor(_hashExtraCharacterLightsColor[i], new Color(_extraCharacterLight[i].color.linear.r, _extraCharacterLight[i].color.linear.g, _extraCharacterLight[i].color.linear.b, 1.0f));
                    // The negated forward is the direction toward the light, unlike _SunDir, which
                    // receives the forward direction itself.
                    Shader.SetGlobalVector(_hashExtraCharacterLightsDir[i], -_extraCharacterLight[i].transform.forward);
                }
                else
                {
                    // set default values
                    Shader.SetGlobalColor(_hashExtraCharacterLightsColor[i], _defaultCharacterLightColors[i]);
                    Shader.SetGlobalVector(_hashExtraCharacterLightsDir[i], _defaultCharacterLightDir[i]);
                }
            }

            Shader.SetGlobalVector(_hashMinLightProbeColor, MinLightProbeColor);
            Shader.SetGlobalVector(_hashMaxLightProbeColor, MaxLightProbeColor);

            Shader.SetGlobalFloat(_hashSunFade, SunFade);

            Shader.SetGlobalColor(_hashSkyColor, SkyColor.linear);
            Shader.SetGlobalColor(_hashSkyColorHorizon, HorizonColor.linear);
            Shader.SetGlobalFloat(_hashFogSkyStart, FogSkyStart);
            Shader.SetGlobalFloat(_hashFogSkyEnd, FogSkyEnd);
            Shader.SetGlobalFloat(_hashSkySunGlow, SkySunGlow);
            Shader.SetGlobalFloat(_hashSkySunDisc, SkySunDisc);
            Shader.SetGlobalFloat(_hashSunFogInfluence, SunFogInfluence);

            if (UseHeightFog)
            {
                // This property is set by name; no cached ID exists for it.
                Shader.SetGlobalFloat("_HeightFogFactor", 1.0f);

                if (_cloudFloor != null)
                {
                    // These public fields are overwritten from the cloud floor, so inspector
                    // values for them are replaced while a floor is assigned.
                    HeightFogStart = _cloudFloor.GetHeight();
                    HeightFogDisplace = _cloudFloor.GetDisplacement();
                    HeightFogTiling1 = _cloudFloor.GetTiling1();
                    HeightFogTiling2 = _cloudFloor.GetTiling2();

                    Shader.SetGlobalInt(_hashHeightFogNoise, 1);
                }
                else
                {
                    Shader.SetGlobalInt(_hashHeightFogNoise, 0);
                }

                Shader.SetGlobalFloat(_hashHeightFogStart, HeightFogStart);
                Shader.SetGlobalFloat(_hashHeightFogDisplace, HeightFogDisplace);
                Shader.SetGlobalVector(_hashHeightFogTiling1, HeightFogTiling1);
                Shader.SetGlobalVector(_hashHeightFogTiling2, HeightFogTiling2);
                Shader.SetGlobalFloat(_hashHeightFogFalloff, HeightFogFalloff);
            }
            else
            {
                // With height fog off, the start is pushed far below the scene and the
                // displacement is zeroed; the tiling vectors keep their last values.
                Shader.SetGlobalFloat("_HeightFogFactor", 0);
                Shader.SetGlobalFloat(_hashHeightFogStart, -10000);
                Shader.SetGlobalFloat(_hashHeightFogDisplace, 0);
                Shader.SetGlobalFloat(_hashHeightFogFalloff, .1f);
            }

            Shader.SetGlobalColor(_hashEnvironmentMudSplatColor, _splatMudColor);

            ApplyRuntimeSettings();
        }

        /// <summary>
        /// Raises each RGB channel to the power saturation, then rescales so the RGB length is
        /// unchanged; alpha is kept. With exponent 0.5, (0.8,0.2,0) has a length of about 0.825;
        /// the square roots (0.894,0.447,0) have a length of 1.0. The result is about
        /// (0.738,0.369,0), so the channel ratio falls from 4:1 to 2:1.
        /// </summary>
        private Color Desaturate(Color color, float saturation)
        {
            Vector3 targetVec = new Vector3(color.r, color.g, color.b);
            float mag = targetVec.magnitude;
            // Black is returned as it is, because the rescale below would divide by a zero length.
            if (mag == 0)
            {
                return color;
            }
            targetVec.x = Mathf.Pow(targetVec.x, saturation);
            targetVec.y = Mathf.Pow(targetVec.y, saturation);
            targetVec.z = Mathf.Pow(targetVec.z, saturation);
            targetVec *= mag / targetVec.magnitude;

            color.r = targetVec.x;
            color.g = targetVec.y;
            color.b = targetVec.z;

            return color;
        }

        /// <summary>
        /// Writes fixed values instead of the inspector values: fog density, colors and sky range
        /// come from the _default* fields, the sun is black with direction (1,1,1), glow, disc and
        /// influence are 0, height fog is off, and _FogViewDir is zeroed. Character lights,
        /// light-probe limits and ambient keep whatever was last written.
        /// </summary>
        private void DisableFog()
        {
            Shader.SetGlobalFloat("_FogDensity", _defaultFogDensity);
            Shader.SetGlobalVector(_hashFogDensityClamp, new Vector4(1, 1, 1, 1));
            Shader.SetGlobalFloat("_FogSkyDensity", _defaultFogSkyDensity);

            Shader.SetGlobalColor("_FogColor", _defaultFogColor.linear);

            Shader.SetGlobalColor("_SunColor", Color.black);
            Shader.SetGlobalVector("_SunDir", Vector3.one);
            Shader.SetGlobalColor(_hashSunColorForParticles, Color.black);
            Shader.SetGlobalVector(_hashSunDirForParticles, Vector3.one);

            Shader.SetGlobalFloat("_SkySunGlow", 0);
            Shader.SetGlobalFloat("_SkySunDisc", 0);
            Shader.SetGlobalFloat("_SunFogInfluence", 0);

            Shader.SetGlobalFloat("_SunFade", _defaultSunFade);

            Shader.SetGlobalColor("_SkyColor", _defaultSkyColor.linear);
            Shader.SetGlobalColor("_SkyColorHorizon", _defaultHorizonColor.linear);
            Shader.SetGlobalFloat("_FogSkyStart", _defaultFogSkyStart);
            Shader.SetGlobalFloat("_FogSkyEnd", _defaultFogSkyEnd);

            Shader.SetGlobalFloat("_HeightFogFactor", 0);
            Shader.SetGlobalVector("_FogViewDir", Vector4.zero);
        }
    }
}
