/*
 * Lets a game object swap the effect name used for given event types: the serialized Overrides
 * list is copied into a lookup dictionary on Start, and GetEffect consults that dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectOverride : MonoBehaviour
{
    [Serializable]
    public class EffectOverridePair
    {
        public EffectEventType Type;
        public string Effect;
    }

    public List<EffectOverridePair> Overrides = new List<EffectOverridePair>();
    private Dictionary<EffectEventType, string> _overrides = new Dictionary<EffectEventType, string>();

    /// <summary>
    /// Returns currentEffect unchanged when the object has no EffectOverride or no entry for type.
    /// </summary>
    public static string GetEffect(GameObject go, EffectEventType type, string currentEffect)
    {
        EffectOverride eo = go.GetComponent<EffectOverride>();
        string value;
        if (eo != null && eo._overrides.TryGetValue(type, out value))
        {
            currentEffect = value;
        }
        return currentEffect;
    }

    /// <summary>
    /// Updates both the list and the dictionary, so the override is visible to GetEffect at once,
    /// even before Start.
    /// </summary>
    public void AddOverride(EffectEventType type, string effect)
    {
        int indexOf = Overrides.FindIndex(a => a.Type == type);
        if (indexOf >= 0)
        {
            Overrides[indexOf].Effect = effect;
        }
        else
        {
            Overrides.Add(new EffectOverridePair() { Type = type, Effect = effect });
        }
        _overrides[type] = effect;
    }

    public void RefreshOverrides()
    {
        // Later list entries with the same type overwrite earlier ones.
        _overrides.Clear();
        for (int i = 0; i < Overrides.Count; i++)
        {
            _overrides[Overrides[i].Type] = Overrides[i].Effect;
        }
    }

    // Use this for initialization
    void Start()
    {
        RefreshOverrides();
    }
}
