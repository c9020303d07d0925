// Stand-in for UnityEngine.Cursor: keeps the cursor state that is set.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }
}
