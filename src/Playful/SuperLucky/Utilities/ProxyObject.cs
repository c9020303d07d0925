/*
 * Instantiates _proxyPrefab as a child at local origin, destroying any instance spawned before. In
 * the editor Start always spawns, and in play mode only when _spawnOnStart is set. SetProxyPrefab
 * only stores the prefab, so SpawnProxyObject must be called to see it.
 */
using UnityEngine;

namespace Playful.SuperLucky.Utilities
{
    [ExecuteInEditMode]
    public class ProxyObject : MonoBehaviour
    {
        [SerializeField]
        GameObject _proxyPrefab;
        [SerializeField, HideInInspector]
        GameObject _previousProxyPrefab;
        [SerializeField, HideInInspector]
        GameObject _spawnedProxyObject;
        [SerializeField]
        bool _spawnOnStart = true;

        public void SetProxyPrefab(GameObject proxyPrefab)
        {
            _proxyPrefab = proxyPrefab;
        }

        public void SpawnProxyObject()
        {
            if (_spawnedProxyObject != null)
            {
                DestroyImmediate(_spawnedProxyObject);
            }

            // Recorded even when the new prefab is null, so it always names the prefab of the last
            // spawn attempt.
            _previousProxyPrefab = _proxyPrefab;

            if (_proxyPrefab == null)
                return;

            _spawnedProxyObject = Instantiate(_proxyPrefab, Vector3.zero, Quaternion.identity);
            // worldPositionStays false turns the zero position and identity rotation into local
            // values under this object.
            _spawnedProxyObject.transform.SetParent(transform, worldPositionStays: false);
        }

        void Start()
        {
            if (_spawnOnStart || !Application.isPlaying)
            {
                SpawnProxyObject();
            }
        }
    }
}
