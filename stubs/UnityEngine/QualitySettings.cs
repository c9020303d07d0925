// Stand-in for UnityEngine.QualitySettings: the engine's quality values; keeps what is set.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;

        public static int pixelLightCount { get; set; } = 4;

        public static int antiAliasing { get; set; }

        public static int vSyncCount { get; set; } = 1;

        public static int masterTextureLimit { get; set; }
    }
}
