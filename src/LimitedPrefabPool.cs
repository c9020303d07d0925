using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of one prefab, at most Size of them. A copy is handed out again once it is inactive;
/// when all are in use and the pool is full, the copy handed out longest ago is taken back.
/// </summary>
public class LimitedPrefabPool
{
	private static readonly Dictionary<GameObject, LimitedPrefabPool> _pools = new Dictionary<GameObject, LimitedPrefabPool>();

	private readonly GameObject _prefab;
	private readonly List<GameObject> _copies = new List<GameObject>();
	private int _oldest;

	private LimitedPrefabPool(GameObject prefab, int size)
	{
		_prefab = prefab;
		Size = Mathf.Max(1, size);
	}

	public int Size { get; private set; }

	/// <summary>
	/// The pool of the prefab; asking with a larger size enlarges it.
	/// </summary>
	public static LimitedPrefabPool GetPool(GameObject prefab, int size)
	{
		if (!_pools.TryGetValue(prefab, out var pool))
		{
			_pools[prefab] = pool = new LimitedPrefabPool(prefab, size);
		}
		pool.Size = Mathf.Max(pool.Size, size);
		return pool;
	}

	public static GameObject GetPooledObject(GameObject prefab, Vector3 position, Quaternion rotation, bool activate, int poolSize)
	{
		return prefab == null ? null : GetPool(prefab, poolSize).Get(position, rotation, activate);
	}

	/// <summary>
	/// Makes the missing copies now, inactive, so none has to be made later.
	/// </summary>
	public void Fill()
	{
		Prune();
		while (_copies.Count < Size)
		{
			GameObject copy = Object.Instantiate(_prefab);
			copy.SetActive(false);
			_copies.Add(copy);
		}
	}

	public GameObject Get(Vector3 position, Quaternion rotation, bool activate)
	{
		Prune();
		GameObject copy = _copies.Find(c => !c.activeSelf);
		if (copy == null)
		{
			if (_copies.Count < Size)
			{
				copy = Object.Instantiate(_prefab);
				_copies.Add(copy);
			}
			else
			{
				_oldest %= _copies.Count;
				copy = _copies[_oldest++];
				copy.SetActive(false);
			}
		}

		copy.transform.SetPositionAndRotation(position, rotation);
		copy.SetActive(activate);
		return copy;
	}

	private void Prune()
	{
		_copies.RemoveAll(c => c == null);
	}
}
