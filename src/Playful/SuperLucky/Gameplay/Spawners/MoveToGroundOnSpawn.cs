/*
 * Snaps a newly started object down onto the surface found by a downward raycast within
 * _maxDistance, then raises it by _groundOffset.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Spawners
{
    public class MoveToGroundOnSpawn : MonoBehaviour
    {
        [SerializeField] private float _groundOffset = 0.075f;
        [SerializeField] private float _maxDistance = 1f;
        [SerializeField] private bool _destroyOnFail = true;

        [SerializeField] private bool _destroyOnSameLayer = true;
        
        private void Start()
        {
            if (UnityEngine.Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, _maxDistance))
            {
                // A hit on this object's own layer removes the object when _destroyOnSameLayer is
                // set. A miss removes it only when _destroyOnFail is set; otherwise the object
                // stays where it was.
                if (_destroyOnSameLayer && hit.transform.gameObject.layer == gameObject.layer)
                {
                    Destroy(gameObject);
                    return;
                }
                
                transform.position = hit.point + (Vector3.up * _groundOffset);
            }
            else if (_destroyOnFail)
            {
                Destroy(gameObject);
            }
        }
    }
}
