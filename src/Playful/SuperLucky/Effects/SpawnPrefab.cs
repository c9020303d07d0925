/*
 * Instantiates _prafab at this object's position exactly once, then disables and removes this
 * component. With waitForMeshRender set, Start and then each Update check the MeshRenderer on the
 * same object, and the spawn happens on the first frame it is enabled; otherwise the spawn happens
 * in Start.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class SpawnPrefab : MonoBehaviour
    {
        [SerializeField]
        private GameObject _prafab;
        [SerializeField]
        private bool spawnAsChild;
        [SerializeField]
        private bool inheritRotation = true;
        [SerializeField]
        private bool waitForMeshRender = true;

        void Start()
        {
            if (waitForMeshRender)
            {
               

                if (GetComponent<MeshRenderer>().enabled == true)
                {
                    Spawn();
                }
                return;
            }

            Spawn();
        }

        void Spawn()
        {

            // Spawned with identity rotation, then optionally given this object's world rotation.
            GameObject go = Instantiate(_prafab, transform.position, Quaternion.identity);
            if (inheritRotation)
            {
                go.transform.rotation = this.transform.rotation;
            }

            if (spawnAsChild)
            {
                go.transform.parent = this.transform;
            }
            // Destroy takes effect only at the end of the frame, so disabling first keeps Update
            // from running and spawning a second copy before then.
            enabled = false;
            Destroy(this);
        }

        void Update()
        {
            if (waitForMeshRender)
            {
              
                if (GetComponent<MeshRenderer>().enabled == true)
                {
                    Spawn();
                }
                return;
            }
            Spawn();
        }
    }
}
