using System;
using Playful.SuperLucky.Global;
using UnityEngine;

[Serializable]
public class EffectSettings
{
    /// <summary>
    /// Whether or not this effect should treat itself as a child of the attachment parent. Normally, it plays its sound but doesn't move to follow the parent.
    /// </summary>
    public bool Attached = false;

    public bool UseSpawnerRotation = false;

    public bool CopySourceLayer = false;

    /// <summary>
    /// Without the component, each call returns fresh defaults with every option off.
    /// </summary>
    public static EffectSettings Get(GameObject obj)
    {
        EffectSettingsComponent esc = obj.GetComponent<EffectSettingsComponent>();
        if (esc != null)
        {
            return esc.Settings;
        }
        return new EffectSettings();
    }

    public static EffectSettings Get(Component comp)
    {
        return Get(comp.gameObject);
    }
}

public class EffectSettingsComponent : MonoBehaviour
{
    public EffectSettings Settings = new EffectSettings();
}
