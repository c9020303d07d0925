using System.Collections.Generic;
using Playful.SuperLucky;
using Playful.SuperLucky.Utilities;
using UnityEngine;

/// <summary>
/// <c>TimedSequenceItem</c>s are all <see cref="TimedSequenceChallenge"/> platforms. The point
/// is to be able to cycle through materials when the sequence is starting.
/// </summary>
public class TimedSequenceItem : MonoBehaviour
{
    public List<Material> MaterialsByIndex = new List<Material>();

    /// <summary>
    /// An empty list leaves the renderers untouched. Otherwise the index wraps, so with three
    /// materials, index 4 uses material 1.
    /// </summary>
    public void ApplyMaterials(int index)
    {
        if (MaterialsByIndex.Count == 0)
        {
            return;
        }

        // Use the absolute value for negative indices.
        if (index < 0)
        {
            index = -index;
        }

        Material material = MaterialsByIndex[index % MaterialsByIndex.Count];
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            MaterialInstanceController controller = MaterialInstanceController.EnsureController(renderers[i], null);
            controller.ReplaceOriginalMaterial(material);
        }
    }
}
