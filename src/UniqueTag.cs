using UnityEngine;

/// <summary>
/// Names a scene object so code can find it by that name (its ID, compared without regard to case
/// or surrounding spaces), whether it is active or not.
/// </summary>
public class UniqueTag : MonoBehaviour
{
    public string ID;

    /// <summary>
    /// The form of a tag that lookups compare; empty for no tag.
    /// </summary>
    public static string ConfigureTag(string tag)
    {
        return string.IsNullOrEmpty(tag) ? string.Empty : tag.Trim().ToLowerInvariant();
    }

    public static GameObject GetObject(string tag)
    {
        string wanted = ConfigureTag(tag);
        if (wanted.Length == 0)
        {
            return null;
        }
        foreach (var unique in FindObjectsOfType<UniqueTag>(true))
        {
            if (ConfigureTag(unique.ID) == wanted)
            {
                return unique.gameObject;
            }
        }
        return null;
    }

    public static Transform GetTransform(string tag)
    {
        GameObject found = GetObject(tag);
        return found != null ? found.transform : null;
    }

    public static void SetObjectActive(string tag, bool active)
    {
        GameObject found = GetObject(tag);
        if (found != null)
        {
            found.SetActive(active);
        }
    }
}
