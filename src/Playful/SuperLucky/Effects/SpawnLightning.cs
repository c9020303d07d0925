/*
 * While a player exists, counts down a timer. When it expires, it spawns the lightning prefab and
 * an optional unattached effect _distanceToSpawn units from the player, biased toward the camera's
 * view, at this object's height. It then picks the next interval. The first spawn comes after 5
 * seconds.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Effects
{
    public class SpawnLightning : MonoBehaviour
    {
        [SerializeField]
        private GameObject _lightningObject;

        [SerializeField]
        private string _playSpawnEffect;

        private float _timer = 5.0f;

        [SerializeField]
        private float _spawnTimeMin = 5.0f;

        [SerializeField]
        private float _spawnTimeMax = 10.0f;

        [SerializeField]
        private float _distanceToSpawn = 50.0f;

        void Start()
        {

        }

        void Update()
        {
            if (PlayerController.Instance == null)
            {
                return;
            }

            _timer -= Time.deltaTime;
            if (_timer <= 0.0f)
            {

                Vector3 pos = PlayerController.Instance.transform.position;
                Vector3 offset = new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f));
                Vector3 forward = UnityEngine.Camera.main.transform.forward;

                // A random x/z offset plus the flattened camera forward sets the direction; e.g.
                // forward (0,0,1) plus (0.5,0,-0.2) gives (0.5,0,0.8), about (0.53,0,0.85)
                // normalized, or about (26.5,0,42.4) at 50 units.
                offset += forward;
                offset.y = 0;
                offset.Normalize();

                pos += offset * _distanceToSpawn;
                pos.y = transform.position.y;

                if (_lightningObject != null)
                {
                    if (!string.IsNullOrEmpty(_playSpawnEffect))
                    {
                        Effect.PlayUnattached(_playSpawnEffect,
                            pos,
                            Quaternion.identity);
                    }

                    Instantiate(_lightningObject, pos, Quaternion.identity);
                }

                // The timer is reset even when no prefab is assigned, so the interval keeps
                // running.
                _timer = Random.Range(_spawnTimeMin, _spawnTimeMax);
            }
        }
    }
}
