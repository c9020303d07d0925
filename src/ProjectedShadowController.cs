using UnityEngine;

/// <summary>
/// Drives a blob shadow projector itself, so the player's shadow setup leaves the projector alone.
/// </summary>
public class ProjectedShadowController : MonoBehaviour
{
}
