/*
 * Records the starting local position and writes it back as the world position on every late
 * update.
 */
using UnityEngine;

public class SetPositionAsLocalPosition : MonoBehaviour
{
    void Start()
    {
        this._localPosition = base.transform.localPosition;
    }

    void LateUpdate()
    {
        base.transform.position = this._localPosition;
    }

    private Vector3 _localPosition;

}
