/*
 * Resolution applied not at all, per segment, or per line.
 */
namespace UnityEngine.UI.Extensions
{
    public enum ResolutionMode { None, PerSegment, PerLine };
}
