using System;
using System.Collections.Generic;

/// <summary>
/// One object of each type kept for the whole run, across scene loads: Get makes it on first use
/// and Clear drops it, so the next Get starts fresh.
/// </summary>
public static class StaticData
{
    private static readonly Dictionary<Type, object> _data = new Dictionary<Type, object>();

    public static T Get<T>() where T : new()
    {
        if (!_data.TryGetValue(typeof(T), out var value))
        {
            value = new T();
            _data[typeof(T)] = value;
        }
        return (T)value;
    }

    public static void Clear<T>()
    {
        _data.Remove(typeof(T));
    }
}
