/*
 * Spawns one copy of the current prefab at each entry of _spawnLocations whenever the shared
 * trigger fires or DoSpawn is called. It destroys the previous batch first, so only one batch
 * exists at a time. SetPrefabToSpawn swaps the prefab and its preview without spawning, and the
 * new prefab appears on the next spawn. The selection array in this document drives it through
 * that method.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.LevelGeneration;
using Playful.SuperLucky.Records.Helpers;
using Playful.SuperLucky.Ui;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Spawners
{
    public class RefreshablePrefabSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject _prefab;

        [SerializeField] private UiPrefabPreview _prefabPreview;
        [SerializeField] private EffectData _spawnEffect;
        [SerializeField, SharedTrigger(type: VisualLinkType.Trigger, allowMultipleInstances:false)] private string _spawnTrigger;
        [SerializeField] private bool _spawnAttached = false;

        [SerializeField] private List<Transform> _spawnLocations = new List<Transform>();
        /// <summary>
        /// Holds only the instances this component created. Entries destroyed elsewhere become null
        /// in Unity's sense and are skipped when clearing.
        /// </summary>
        private readonly List<GameObject> _spawnedObjects = new List<GameObject>();

        private void ClearSpawnedObjects()
        {
            for (int i = 0; i < _spawnedObjects.Count; i++)
            {
                GameObject spawned = _spawnedObjects[i];
                if (spawned == null)
                {
                    continue;
                }
                
                Destroy(spawned);
            }
            
            _spawnedObjects.Clear();
        }
        
        public void DoSpawn()
        {
            // Clearing runs before the null-prefab check, so spawning with no prefab just removes
            // the previous batch.
            ClearSpawnedObjects();

            if (_prefab == null)
            {
                return;
            }
            
            
            for (int i = 0; i < _spawnLocations.Count; i++)
            {
                Transform location = _spawnLocations[i];
                if (location == null)
                {
                    continue;
                }

                if (_spawnEffect != null)
                {
                    // The effect plays at the location itself, before the ground offset is added.
                    _spawnEffect.DoEffects(location.position);
                }

                Vector3 position = location.position;
                
                SpawnConstraints constraints = _prefab.GetComponent<SpawnConstraints>();
                if (constraints != null)
                {
                    // Only the height shifts: a prefab with GroundOffset 0.5 at a location with y
                    // = 2 spawns at y = 2.5.
                    position.y += constraints.GroundOffset;
                }
                GameObject spawned = Instantiate(_prefab, position, location.rotation);
                _spawnedObjects.Add(spawned);

                Trinket trinket = spawned.GetComponent<Trinket>();
                if (trinket != null)
                {
                    // These changes apply only to the spawned instance; the prefab asset is left
                    // as it is.
                    trinket.IgnorePermanence = true;
                }

                RememberDestruction rememberDestruction = spawned.GetComponent<RememberDestruction>();
                if (rememberDestruction != null)
                {
                    rememberDestruction.enabled = false;
                }
                
                if (_spawnAttached)
                {
                    // The copy is parented after it is instantiated, so it keeps its world pose
                    // and then follows the location.
                    spawned.transform.SetParent(location);
                }
            }
        }

        private void OnSpawnTrigger()
        {
            DoSpawn();
        }

        public void SetPrefabToSpawn(GameObject prefab)
        {
            _prefab = prefab;

            if (_prefabPreview != null)
            {
                _prefabPreview.SetPreviewPrefab(prefab);
            }
        }
        private void Start()
        {            
            SharedTrigger.Listen(this, DoSpawn, _spawnTrigger);

            // This shows an inspector-assigned prefab in the preview from the start, since
            // SetPrefabToSpawn may never be called.
            if (_prefabPreview != null && _prefab != null)
            {
                _prefabPreview.SetPreviewPrefab(_prefab);
            }
        }

        /// <summary>
        /// In the editor, this draws a red line from the spawner to each location while the spawner
        /// is selected.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;

            for (int i = 0; i < _spawnLocations.Count; i++)
            {
                Transform location = _spawnLocations[i];
                if (location == null)
                {
                    continue;
                }

                Gizmos.DrawLine(transform.position, location.position);
            }
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(_spawnTrigger, this);
        }
    }
}
