using UnityEngine;

/// <summary>
/// HelperFunctions' prefab counts by prefab name, for the player's interactions.
/// </summary>
public static partial class HelperFunctions
{
    /// <summary>The coins in the prefab of the name (see GameDB.GetPrefab); 0 when there is none.</summary>
    public static int CountShimmersInPrefab(string prefabName)
    {
        return string.IsNullOrEmpty(prefabName) ? 0 : CountShimmersInPrefab(GameDB.GetPrefab(prefabName));
    }

    /// <summary>The special collectibles in the prefab of the name; 0 when there is none.</summary>
    public static int CountSpecialsInPrefab(string prefabName)
    {
        return string.IsNullOrEmpty(prefabName) ? 0 : CountSpecialsInPrefab(GameDB.GetPrefab(prefabName));
    }
}
