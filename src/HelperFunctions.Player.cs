using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// HelperFunctions' pieces for the player and what it touches: blinking, surfaces, child lookups.
/// </summary>
public static partial class HelperFunctions
{
    /// <summary>How fast an object's materials blink; the value is the shader's blink speed.</summary>
    public enum BlinkRate
    {
        Off = 0,
        Slow = 1,
        Medium = 2,
        Fast = 3
    }

    /// <summary>The shader float that makes a material blink; 0 stops it.</summary>
    public const string BlinkParamName = "_BlinkSpeed";

    /// <summary>Sets the blink speed on every material of the object and its children.</summary>
    public static void SetBlinkParam(GameObject gameObject, float blinkSpeed)
    {
        if (gameObject == null)
            return;
        foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            foreach (Material material in renderer.materials)
                if (material != null)
                    material.SetFloat(BlinkParamName, blinkSpeed);
    }

    public static void SetBlinkParam(GameObject gameObject, BlinkRate blinkRate)
    {
        SetBlinkParam(gameObject, (float)blinkRate);
    }

    /// <summary>The combined settings of the surface's SurfaceModifier (on it or a parent), else those of a normal surface.</summary>
    public static SurfaceSettings GetSurfaceSettings(Transform surface)
    {
        SurfaceModifier modifier = surface != null ? surface.GetComponentInParent<SurfaceModifier>() : null;
        return modifier != null ? modifier.CombinedSettings : SurfaceModifier.GetSurfaceSettings(SurfaceType.Normal);
    }

    /// <summary>The first transform of the name under parent, at any depth; parent itself is not a match.</summary>
    public static Transform FindChildObject(Transform parent, string name)
    {
        return parent == null ? null : FindChildObjectRecursive(parent, name, false);
    }

    /// <summary>The nearest T on the object or up its parents, at most maxLevels parents up (no limit when negative).</summary>
    public static T FindFirstComponentsUpwards<T>(Component component, int maxLevels = -1) where T : Component
    {
        Transform current = component != null ? component.transform : null;
        for (int level = 0; current != null && (maxLevels < 0 || level <= maxLevels); level++, current = current.parent)
        {
            T found = current.GetComponent<T>();
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>The first T on the object or below it, inactive children included.</summary>
    public static T FindComponentInChildren<T>(this Component component)
    {
        return component == null ? default(T) : component.GetComponentInChildren<T>(true);
    }

    /// <summary>Every component of the object and its children that implements T.</summary>
    public static List<T> GetInterfacesInChildren<T>(GameObject gameObject) where T : class
    {
        var found = new List<T>();
        if (gameObject != null)
            foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
                if (behaviour is T match)
                    found.Add(match);
        return found;
    }
}
