/*
 * Draws an editor wire cube of CubeSize and CubeColor centred on the object, following its
 * position, rotation and scale.
 */
using UnityEngine;


public class DrawWireCube : MonoBehaviour {

    public Vector3 CubeSize = Vector3.one;
    public Color CubeColor = Color.white;

    void OnDrawGizmos()
    {
        Gizmos.color = CubeColor;
        Gizmos.matrix = transform.localToWorldMatrix;

        Gizmos.DrawWireCube(Vector3.zero, CubeSize);
    }
}
