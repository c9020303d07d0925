using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the game's shared pickups by type. Each type's prefab is the resource
/// Prefabs/Pickups/&lt;type&gt;, loaded on first use.
/// </summary>
public class PrefabManager
{
	public enum PrefabType
	{
		CollectableStar
	}

	public const string PrefabFolder = "Prefabs/Pickups/";

	private static PrefabManager _instance;

	private readonly Dictionary<PrefabType, GameObject> _prefabs = new Dictionary<PrefabType, GameObject>();

	public static PrefabManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PrefabManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// A new object of the type at the position; null when the type has no prefab.
	/// </summary>
	public GameObject CreateObject(PrefabType type, Vector3 position)
	{
		if (!_prefabs.TryGetValue(type, out GameObject prefab) || prefab == null)
		{
			prefab = Resources.Load<GameObject>(PrefabFolder + type);
			_prefabs[type] = prefab;
		}
		return prefab != null ? Object.Instantiate(prefab, position, Quaternion.identity) : null;
	}
}
