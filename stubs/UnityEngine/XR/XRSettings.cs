// Stand-in for UnityEngine.XR.XRSettings: no headset is present, so the eye texture is the screen.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static float eyeTextureResolutionScale { get; set; } = 1f;
        public static int eyeTextureWidth { get { return Mathf.RoundToInt(Screen.width * eyeTextureResolutionScale); } }
        public static int eyeTextureHeight { get { return Mathf.RoundToInt(Screen.height * eyeTextureResolutionScale); } }
    }
}
