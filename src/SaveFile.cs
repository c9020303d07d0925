using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using UnityEngine;

/// <summary>
/// A profile's progress as the profile buttons read it from the profile's JSON save file: the item
/// ids collected in each level, under the level's name. Keys are the special coins, presents are
/// the ids a level's meta data lists, and the maximums come from the world map.
/// </summary>
public class SaveFile
{
	public Dictionary<string, List<string>> CollectedItems = new Dictionary<string, List<string>>();

	public bool HasCollectedItem(string id)
	{
		foreach (List<string> items in CollectedItems.Values)
		{
			if (items.Contains(id))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// With capToLevelMaximum a level counts no more keys than the world map gives it.
	/// </summary>
	public int CalculateTotalKeys(bool capToLevelMaximum)
	{
		IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
		int total = 0;
		foreach (KeyValuePair<string, List<string>> level in CollectedItems)
		{
			int keys = level.Value.FindAll(id => id.StartsWith(WorldPickup.SPECIAL_COIN_ID_PREFIX)).Count;
			LevelInfo info = capToLevelMaximum && worldMap != null ? worldMap.GetLevelInfo(level.Key) : null;
			total += info != null ? Mathf.Min(keys, info.Keys) : keys;
		}
		return total;
	}

	public int CalculateTotalPresents()
	{
		IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
		int total = 0;
		foreach (KeyValuePair<string, List<string>> level in CollectedItems)
		{
			LevelMeta meta = worldMap != null ? worldMap.GetCachedMetaData(level.Key) : null;
			if (meta != null)
			{
				total += level.Value.FindAll(meta.Presents.Contains).Count;
			}
		}
		return total;
	}

	public int CalculateMaximumKeys()
	{
		return Maximum(CollectibleType.Key);
	}

	public int CalculateMaximumPresents()
	{
		return Maximum(CollectibleType.Present);
	}

	private static int Maximum(CollectibleType type)
	{
		IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
		return worldMap != null ? worldMap.GetMaximumCollectibleCount(type) : 0;
	}
}
