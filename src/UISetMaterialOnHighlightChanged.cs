using UnityEngine;
using Playful.Events;
            
/// <summary>
/// Sets a renderers material when our local highlight component changes state from
/// highlighted to not or vice-versa.
/// </summary>
public class UISetMaterialOnHighlightChanged : Element 
{
    /// <summary>
    /// The target for swapping materials.
    /// </summary>
    public Renderer TargetRenderer;

    /// <summary>
    /// Show this when we are highlighted.
    /// </summary>
    public Material HighlightedMaterial;

    /// <summary>
    /// Show this when we are not highlighted.
    /// </summary>
    public Material NotHighlightedMaterial;

    /// <summary>
    /// Tracks whether Start has run for this component.
    /// </summary>
    bool _started;
}
