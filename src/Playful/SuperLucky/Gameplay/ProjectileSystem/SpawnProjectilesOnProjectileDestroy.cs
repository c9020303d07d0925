/*
 * When this object is destroyed, resets the assigned spawner's rotation, raises it by
 * _heightOffset and has it spawn.
 */
#pragma warning disable 649
using Playful.Unity.ProjectileSystem;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.ProjectileSystem
{
    public class SpawnProjectilesOnProjectileDestroy : MonoBehaviour
    {
        [SerializeField]
        private ProjectileSpawner _spawner = null;
        [SerializeField]
        float _heightOffset = 0.0f;

        void OnDestroy()
        {
            _spawner.transform.rotation = Quaternion.identity;
            // The height offset is added to the spawner's current position, so each call raises it
            // further.
            _spawner.transform.position += Vector3.up * _heightOffset;
            _spawner.Spawn(-1);
        }
    }
}
