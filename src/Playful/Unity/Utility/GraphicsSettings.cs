using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Playful.Unity.Utility
{
    /// <summary>
    /// The player's graphics options: a quality preset and the detail values it starts from,
    /// resolution and full screen, vsync and the frame and physics rates. Instance is null until
    /// Load; Save writes it as JSON under the persistent data path. ApplyAllSettings hands the
    /// values to the engine and tells OnGraphicsSettingsApplied; the resolution and full screen
    /// are only changed by a clean-start apply.
    /// </summary>
    public class GraphicsSettings
    {
        public enum Preset { Low, Medium, High, Ultra }

        public enum FullScreen { Off, On }

        /// <summary>
        /// Full is zero, full-size textures; each step halves them.
        /// </summary>
        public enum TextureQuality { Full, Half, Quarter, Eighth }

        public enum EffectQuality { Low, Medium, High }

        public enum ResolutionType { Low, Medium, High, VeryHigh }

        public enum SSAOQuality { Off, Low, Medium, High }

        public enum TargetVSyncFPS { SixtyHz, ThirtyHz, OneHundredTwentyHz }

        /// <summary>
        /// Default leaves the engine's fixed step as it is.
        /// </summary>
        public enum TargetPhysicsStep { Default, SixtyHz, ThirtyHz, FifteenHz }

        [Serializable]
        public struct SResolution
        {
            public int Width;
            public int Height;
            public int RefreshRate;

            public SResolution(UnityEngine.Resolution resolution)
            {
                Width = resolution.width;
                Height = resolution.height;
                RefreshRate = resolution.refreshRate;
            }
        }

        public const Preset DefaultPreset = Preset.High;

        public static GraphicsSettings Instance { get; set; }

        public static event Action OnGraphicsSettingsApplied;

        public Preset CurrentPreset;
        public FullScreen FullScreenSetting = FullScreen.On;
        public SResolution Resolution;
        public TextureQuality TextureQualitySetting;
        public EffectQuality EffectQualitySetting;
        public ShadowQuality Shadows;
        public ResolutionType ShadowResolution;
        public SSAOQuality AmbientOcclusionQuality;
        public int Antialiasing;
        public bool VSyncEnabled = true;
        public TargetVSyncFPS TargetVSyncFPSSetting;
        public TargetPhysicsStep TargetPhysicsStepSetting;

        [JsonConstructor]
        private GraphicsSettings()
        {
        }

        /// <summary>
        /// The preset's detail values. With useCurrentResolution the screen's present size is kept,
        /// otherwise the largest mode the display offers is taken.
        /// </summary>
        public GraphicsSettings(Preset preset, bool useCurrentResolution)
        {
            CurrentPreset = preset;
            TextureQualitySetting = preset == Preset.Low ? TextureQuality.Half : TextureQuality.Full;
            EffectQualitySetting = preset == Preset.Low ? EffectQuality.Low : preset == Preset.Medium ? EffectQuality.Medium : EffectQuality.High;
            Shadows = preset == Preset.Low ? ShadowQuality.Disable : preset == Preset.Medium ? ShadowQuality.HardOnly : ShadowQuality.All;
            ShadowResolution = (ResolutionType)(int)preset;
            AmbientOcclusionQuality = (SSAOQuality)(int)preset;
            FullScreenSetting = Screen.fullScreen ? FullScreen.On : FullScreen.Off;
            UnityEngine.Resolution[] modes = Screen.resolutions;
            Resolution = useCurrentResolution || modes.Length == 0
                ? new SResolution { Width = Screen.width, Height = Screen.height, RefreshRate = 60 }
                : new SResolution(modes[modes.Length - 1]);
        }

        static string SavePath
        {
            get { return Path.Combine(Application.persistentDataPath, "graphics.json"); }
        }

        /// <summary>
        /// Reads the saved settings, or starts from the default preset when there are none or they
        /// cannot be read, and applies them.
        /// </summary>
        public static void Load()
        {
            GraphicsSettings loaded = null;
            try
            {
                if (File.Exists(SavePath))
                    loaded = JsonConvert.DeserializeObject<GraphicsSettings>(File.ReadAllText(SavePath));
            }
            catch (JsonException e)
            {
                UnityEngine.Debug.LogWarning("Graphics settings could not be read: " + e.Message);
            }
            Instance = loaded ?? new GraphicsSettings(DefaultPreset, true);
            Instance.ApplyAllSettings(true);
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            File.WriteAllText(SavePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public void ApplyAllSettings(bool cleanStart)
        {
            if (cleanStart && Resolution.Width > 0 && Resolution.Height > 0)
                Screen.SetResolution(Resolution.Width, Resolution.Height, FullScreenSetting == FullScreen.On);
            QualitySettings.shadows = Shadows;
            QualitySettings.shadowResolution = (UnityEngine.ShadowResolution)(int)ShadowResolution;
            QualitySettings.antiAliasing = Antialiasing;
            QualitySettings.vSyncCount = VSyncEnabled ? 1 : 0;
            QualitySettings.masterTextureLimit = (int)TextureQualitySetting;
            if (OnGraphicsSettingsApplied != null)
                OnGraphicsSettingsApplied();
        }

        public int GetMaxParticles()
        {
            return EffectQualitySetting == EffectQuality.Low ? 250 : EffectQualitySetting == EffectQuality.Medium ? 500 : 1000;
        }

        public float GetMaxParticleScale()
        {
            return EffectQualitySetting == EffectQuality.Low ? 0.25f : EffectQualitySetting == EffectQuality.Medium ? 0.5f : 1f;
        }

        public float GetEmissionRateOverTime()
        {
            return EffectQualitySetting == EffectQuality.Low ? 0.5f : EffectQualitySetting == EffectQuality.Medium ? 0.75f : 1f;
        }

        public float GetEmissionRateOverDistance()
        {
            return GetEmissionRateOverTime();
        }

        /// <summary>
        /// Cameras always render depth; ambient occlusion also needs normals.
        /// </summary>
        public static DepthTextureMode GetDepthTextureMode()
        {
            bool ssao = Instance != null && Instance.AmbientOcclusionQuality != SSAOQuality.Off;
            return ssao ? DepthTextureMode.Depth | DepthTextureMode.DepthNormals : DepthTextureMode.Depth;
        }

        /// <summary>
        /// The minimum is two processor cores.
        /// </summary>
        public static bool ValidateCurrentMachineMeetsMinSpec()
        {
            return Environment.ProcessorCount >= 2;
        }
    }
}
