#pragma warning disable 649
using Playful.SuperLucky.Gameplay.Trinkets;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Spawners
{
    /// <summary>
    /// Will spawn a new trinket instantly if the previous one is destroyed.
    /// Used for demo to keep spawning pickups on button press
    /// </summary>
    public class DemoInstantRespawner : MonoBehaviour
    {
        [SerializeField]
        private GameObject _prefab;
        [SerializeField]
        private GameObject _spawnedObject;
        [SerializeField]
        private float _spawnDelay = 0.25f;
        private float _spawnRemaining = 0.0f;

        private void Update()
        {
            if(_spawnedObject == null && _prefab != null)
            {
                // The wait begins only after the spawned object is gone, so each respawn is
                // delayed by _spawnDelay; the very first spawn is immediate.
                if(_spawnRemaining > 0.0f)
                {
                    _spawnRemaining -= Time.deltaTime;
                    return;
                }

                _spawnRemaining = _spawnDelay;
                _spawnedObject = Instantiate(_prefab, transform.position, transform.rotation);
                Trinket trinket = _spawnedObject.GetComponent<Trinket>();
                // Respawned trinkets are set to IgnorePermanence so they can be collected
                // repeatedly.
                if(trinket != null) { trinket.IgnorePermanence = true; }
            }
        }
    }
}
