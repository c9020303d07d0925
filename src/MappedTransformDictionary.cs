/*
 * Keeps a static map from id to the MappedTransforms registered under it, for lookup of the whole
 * list or of the nearest one to a point. Add creates a list on first use and skips duplicates.
 * Remove drops an id once its list empties, so GetExistingList gives null rather than an empty
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's MappedTransforms listed by id.
/// </summary>
public static class MappedTransformDictionary
{
    private static readonly Dictionary<string, List<MappedTransform>> _byId = new Dictionary<string, List<MappedTransform>>();

    public static void Add(string id, MappedTransform mapped)
    {
        List<MappedTransform> list;
        if (!_byId.TryGetValue(id, out list))
            _byId[id] = list = new List<MappedTransform>();
        if (!list.Contains(mapped))
            list.Add(mapped);
    }

    public static void Remove(string id, MappedTransform mapped)
    {
        List<MappedTransform> list;
        // A null id is ignored, since a dictionary lookup with a null key throws.
        if (id != null && _byId.TryGetValue(id, out list))
        {
            list.Remove(mapped);
            if (list.Count == 0)
                _byId.Remove(id);
        }
    }

    /// <summary>The transforms listed under the id, or null when there are none.</summary>
    public static List<MappedTransform> GetExistingList(string id)
    {
        List<MappedTransform> list;
        return id != null && _byId.TryGetValue(id, out list) ? list : null;
    }

    /// <summary>The nearest live transform listed under the id, within maxDistance when that is above zero.</summary>
    public static MappedTransform FindNearest(string id, Vector3 position, float maxDistance)
    {
        List<MappedTransform> list = GetExistingList(id);
        if (list == null)
            return null;

        MappedTransform nearest = null;
        // Example: maxDistance 5 gives a bound of 25, so an entry 6 away (36) is skipped; zero or
        // less means no limit.
        float best = maxDistance > 0f ? maxDistance * maxDistance : float.MaxValue;
        foreach (MappedTransform mapped in list)
        {
            // Destroyed objects compare equal to null here and are skipped, though they stay in
            // the list.
            if (mapped == null)
                continue;
            float sqr = (mapped.transform.position - position).sqrMagnitude;
            // With <=, the last of several equally near entries wins.
            if (sqr <= best)
            {
                best = sqr;
                nearest = mapped;
            }
        }
        return nearest;
    }
}
