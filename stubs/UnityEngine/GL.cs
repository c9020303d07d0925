// Stand-in for UnityEngine.GL: no graphics device, so these calls do nothing.
namespace UnityEngine
{
    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public static void IssuePluginEvent(System.IntPtr callback, int eventID) { }
    }
}
