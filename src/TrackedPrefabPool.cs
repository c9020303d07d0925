using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An object pooling utility that helps track objects that are
/// instantiated from a prefab by a specific user. For example
/// a mechanic, or behaviour. The idea is to instantiate an object
/// that is not destroyed, but rather activated and deactivated.
/// </summary>
public class TrackedPrefabPool
{
    /// <summary>
    /// Object pool used per pass: Begin, then GrabObject once for each object needed, then End to
    /// hide whatever this pass did not use.
    /// </summary>
    protected GameObject _prefab;
    protected int _topIndex;

    protected List<GameObject> _activeObjects = new List<GameObject>();

    public TrackedPrefabPool(GameObject prefab)
    {
        _prefab = prefab;
    }

    public GameObject Prefab { get { return _prefab; } }

    public void Begin()
    {
        _topIndex = 0;
    }

    public GameObject GrabObject()
    {
        // Objects are reused in list order; _topIndex counts how many were handed out since Begin.
        if (_topIndex < _activeObjects.Count)
        {
            var candidate = _activeObjects[_topIndex];
            if (candidate != null)
            {
                _topIndex++;
                candidate.SetActive(true);
                return candidate;
            }

            // We need to remove this and try again
            _activeObjects.RemoveAt(_topIndex);
            return GrabObject();
        }

        // With no prefab, null comes back once the pooled objects run out.
        if (Prefab == null)
        {
            return null;
        }

        _topIndex++;
        // New objects appear at the origin; GrabObject calls SetActive(true) on objects it
        // reuses.
        var pooledObject = GameObject.Instantiate(Prefab, Vector3.zero, Quaternion.identity);
        _activeObjects.Add(pooledObject);
        return pooledObject;
    }

    public void End()
    {
        // Only the objects not grabbed this pass are hidden; the ones that were grabbed stay as
        // they are.
        for (int i = _topIndex; i < _activeObjects.Count; i++)
        {
            var pooledObject = _activeObjects[i];

            if (pooledObject != null)
            {
                pooledObject.SetActive(false);
            }
        }
    }
}
