/*
 * Whether a gradient is applied globally or locally.
 */
namespace UnityEngine.UI.Extensions
{
    public enum GradientMode { Global, Local };
}
