/*
 * Keeps one object pool of GameObjects per registered prefab, inside a lazily created singleton
 * that persists across scenes. RegisterPrefab builds a pool whose create and reset callbacks wrap
 * the caller's functions. Both callbacks deactivate the instance and put it under the pooler.
 * GetPooledPrefab activates an instance and moves it under a separate scene-level root at the
 * requested pose. ReturnPooledPrefab sends it back to its pool. A prefab must be registered before
 * it is fetched, and the same prefab reference must be used as the key for fetching and returning.
 */
using UnityEngine;
using System.Collections.Generic;
using Playful.Core.Pool;
using System;
using Playful.SuperLucky.Global;

namespace Playful.Unity.Utility
{
    public class PrefabPooler : MonoBehaviour
    {
        /// <summary>
        /// The key is the prefab's hash code, not the prefab itself, so lookups depend on passing
        /// the same prefab object each time.
        /// </summary>
        private Dictionary<int, ObjectPool<GameObject>> _projectilePools = new Dictionary<int, ObjectPool<GameObject>>();

        /// <summary>
        /// Note that the GameObject pool is stored under here, but spawned
        /// projectile instances will appear at the top-level.
        /// </summary>
        public static PrefabPooler Instance
        {
            get
            {
                // The first access creates a hidden "_PrefabPooler" object that survives scene
                // loads and is not saved.
                if (_instance == null)
                {
                    var poolerObj = new GameObject("_PrefabPooler");

                    DontDestroyOnLoad(poolerObj);
                    poolerObj.hideFlags = HideFlags.DontSave;
                    _instance = poolerObj.AddComponent<PrefabPooler>();
                }
                return _instance;
            }
        }

        public PrefabPooler() { }
        private static PrefabPooler _instance = null;
        private static Transform _temporaryRoot;

        void Awake()
        {
            _projectilePools = new Dictionary<int, ObjectPool<GameObject>>(10);

            // The root is rebuilt after scene loads, and only if it is null, since a destroyed
            // scene object compares equal to null in Unity.
            GameConfiguration.OnAllScenesLoaded += CreateTempRootObject;
            CreateTempRootObject();
        }

        private void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= CreateTempRootObject;
        }

        /// <summary>
        /// Each pool's objects are destroyed through Shutdown and the pools are dropped, so every
        /// prefab must be registered again. Clearing the root lets the next CreateTempRootObject
        /// call make a fresh one.
        /// </summary>
        public void CleanUpPools()
        {
            foreach (var pool in _projectilePools)
            {
                pool.Value.Shutdown((go) => { Destroy(go); });
            }
            _projectilePools = new Dictionary<int, ObjectPool<GameObject>>();
            _temporaryRoot = null;
        }

        private void CreateTempRootObject()
        {
            if (_temporaryRoot == null)
            {
                GameObject root = new GameObject("PrefabPoolerSceneObject");
                _temporaryRoot = root.transform;
            }
        }

        public void RegisterPrefab(
            GameObject prefab,
            Func<GameObject, GameObject> createFunction,
            Action<GameObject> resetFunction,
            int defaultSize = 10,
            int growSize = 5,
            bool isProjectile = false)
        {
            // When the current scene needs it, projectile pools start at 100 instead of the
            // requested size.
            if (Game.CurrentSceneNeedsProjectileHacks && isProjectile)
            {
                defaultSize = 100;
            }

            int index = prefab.GetHashCode();
            // A second registration for the same prefab is ignored, and the first create and reset
            // functions stay in use.
            if (_projectilePools.ContainsKey(index))
            {
                return;
            }

            Func<GameObject> createNewObj = () =>
            {
                var instance = createFunction(prefab);
                SetupPrefabInstance(instance);
                return instance;
            };

            // Null instances are skipped before the caller's reset runs. The pooler's own reset
            // runs after the caller's, so the instance always ends up inactive under the pooler.
            Action<GameObject> cleanupObj = (go) => {
                if (go == null)
                {
                    return;
                }
                resetFunction(go);
                ResetPrefabInstance(go);
            };
            
            var pool = new ObjectPool<GameObject>(createNewObj, cleanupObj, defaultSize, growSize);
            _projectilePools.Add(index, pool);
        }

        public GameObject GetPooledPrefab(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            int index = prefab.GetHashCode();
            ObjectPool<GameObject> pool = null;
            // An unregistered prefab yields null, so callers must register first or check the
            // result.
            if (_projectilePools.TryGetValue(index, out pool))
            {
                var instance = pool.GetObject();
                instance.gameObject.SetActive(true);
                // Active instances live under the scene root rather than under the persistent
                // pooler.
                instance.transform.parent = _temporaryRoot; //(p) as prefabs are globally referenced, not scene-qualified
                instance.transform.position = position;
                instance.transform.rotation = rotation;
                return instance;
            }
            return null;
        }
        
        private void SetupPrefabInstance(GameObject go)
        {
            go.SetActive( false );
            go.transform.parent = transform;
        }
        
        private void ResetPrefabInstance(GameObject p)
        {
            p.transform.parent = transform;
            p.SetActive(false);
        }

        /// <summary>
        /// WARNING: Do not call destroy on the object you pass in, as it will be referenced later.
        /// It is still safe to disable or manipulate it outside of the OnReset and OnSpawn functions
        /// passed in to the RegisterPrefab function though.
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="instance"></param>
        public void ReturnPooledPrefab(GameObject prefab, GameObject instance)
        {
            // If the prefab has no pool, the instance is destroyed instead of pooled.
            int index = prefab.GetHashCode();
            ObjectPool<GameObject> pool = null;
            if (_projectilePools.TryGetValue(index, out pool))
            {
                pool.ReleaseObject(instance);
            }
            else
            {
                Destroy(instance);
            }
        }
    }
}
