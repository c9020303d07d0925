/*
 * Builds a row-wrapping grid of preview selectors, one for each non-null entry in _prefabs, and
 * keeps one of them active. When the player's trigger touches a selector, that selector becomes
 * active. The shared indicator moves above it, and its previewed prefab goes to every listed
 * RefreshablePrefabSpawner through SetPrefabToSpawn. The first selector created becomes active at
 * once, so the spawners already have a prefab by the end of Start.
 */
using Playful.SuperLucky.Ui;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Spawners
{
    public class MonsterPlaygroundSpawnerSelectionArray : MonoBehaviour
    {
        [SerializeField] private int _maximumPerRow = 10;

        [SerializeField] private GameObject _previewPrefab;
        [SerializeField] private GameObject _selectionIndicator;

        [SerializeField] private Vector3 _indicatorHoverOffset = Vector3.up * 2f;

        [SerializeField] private Vector3 _selectorSpacing = Vector3.forward * 3f;
        [SerializeField] private Vector3 _spacingAfterWrap = Vector3.forward * 3f;

        [SerializeField] private List<GameObject> _prefabs = new List<GameObject>();
        [SerializeField] private List<RefreshablePrefabSpawner> _spawners = new List<RefreshablePrefabSpawner>();

        private SpawnerInteractable _activeSpawner;

        private void Start()
        {
            Vector3 origin = transform.position;
            
            for (int i = 0; i < _prefabs.Count; i++)
            {
                GameObject prefab = _prefabs[i];
                if (prefab == null)
                {
                    continue;
                }
                
                // The column is i % _maximumPerRow and the row is i / _maximumPerRow. With 10 per
                // row, i = 13 sits at origin + 3 × _selectorSpacing + 1 × _spacingAfterWrap. A
                // skipped null entry still takes up its slot.
                CreateSelector(prefab, origin + _selectorSpacing * (i % _maximumPerRow) + _spacingAfterWrap * (i / _maximumPerRow));
            }
        }

        private void CreateSelector(GameObject prefab, Vector3 position)
        {
            GameObject instance = Instantiate(_previewPrefab, position, Quaternion.identity);
            // On an active instance, Awake runs inside AddComponent, so PreviewController has
            // already been found in the children when it is used below.
            SpawnerInteractable spawner = instance.AddComponent<SpawnerInteractable>();
            spawner.Parent = this;
            
            spawner.PreviewController.SetPreviewPrefab(prefab);
            instance.transform.SetParent(transform);

            if (_activeSpawner == null)
            {
                SetActiveSelection(spawner);
            }
        }

        private void SetSpawnPrefab(GameObject prefab)
        {
            for (int i = 0; i < _spawners.Count; i++)
            {
                RefreshablePrefabSpawner spawner = _spawners[i];
                if (spawner == null)
                {
                    continue;
                }
                
                spawner.SetPrefabToSpawn(prefab);
            }
        }
        
        private void SetActiveSelection(SpawnerInteractable spawner)
        {
            // Selecting the selector that is already active does nothing, so the same prefab is
            // not pushed to the spawners a second time.
            if (spawner == null || spawner == _activeSpawner)
            {
                return;
            }

            _selectionIndicator.transform.position = spawner.transform.position + _indicatorHoverOffset;
            _activeSpawner = spawner;
            
            SetSpawnPrefab(spawner.PreviewController.GetPrefabToPreview());
        }

        private class SpawnerInteractable : MonoBehaviour
        {
            public MonsterPlaygroundSpawnerSelectionArray Parent;
            public UiPrefabPreview PreviewController;
            
            private void Awake()
            {
                PreviewController = GetComponentInChildren<UiPrefabPreview>();
            }

            /// <summary>
            /// Because this class is nested, it can call the parent's private SetActiveSelection.
            /// </summary>
            private void OnTriggerEnter(Collider hitCollider)
            {
                if (TriggerOnPlayerTrigger.IsPlayerTrigger(hitCollider))
                {
                    Parent.SetActiveSelection(this);
                }
            }
        }
    }
}
