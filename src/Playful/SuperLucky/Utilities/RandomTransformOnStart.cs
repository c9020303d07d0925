/*
 * At Start, overwrites the local rotation, position and scale with values drawn uniformly and
 * independently per axis between each min and max. These are absolute values, not offsets from the
 * authored transform. With the defaults the object sits unrotated at its parent's origin, and each
 * scale axis is a separate random value from 0 to 1.
 */
using UnityEngine;


namespace Playful.SuperLucky.Utilities
{
    public class RandomTransformOnStart : MonoBehaviour
    {
        [Header("Rotation")]
        [SerializeField]
        Vector3 _minRotation = new Vector3(0.0f, 0.0f, 0.0f);
        [SerializeField]
        Vector3 _maxRotation = new Vector3(0.0f, 0.0f, 0.0f);

        [Header("Position")]
        [SerializeField]
        Vector3 _minPosition = new Vector3(0.0f, 0.0f, 0.0f);
        [SerializeField]
        Vector3 _maxPosition = new Vector3(0.0f, 0.0f, 0.0f);

        [Header("Scale")]
        [SerializeField]
        Vector3 _minScale = new Vector3(0.0f, 0.0f, 0.0f);
        [SerializeField]
        Vector3 _maxScale = new Vector3(1.0f, 1.0f, 1.0f);

        void Start()
        {
            transform.localEulerAngles = new Vector3(Random.Range(_minRotation.x, _maxRotation.x),
                Random.Range(_minRotation.y, _maxRotation.y),
                Random.Range(_minRotation.z, _maxRotation.z));
            transform.localPosition = new Vector3(Random.Range(_minPosition.x, _maxPosition.x),
                Random.Range(_minPosition.y, _maxPosition.y),
                Random.Range(_minPosition.z, _maxPosition.z));
            transform.localScale = new Vector3(Random.Range(_minScale.x, _maxScale.x),
                Random.Range(_minScale.y, _maxScale.y),
                Random.Range(_minScale.z, _maxScale.z));
        }
    }
}
