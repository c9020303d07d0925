/*
 * Fills the area of this object's box collider with a grid of ghost prefabs and parents each
 * spawned ghost to this object. The ghosts are spaced by the ghost collider's radius times
 * distanceApart, and all sit at the box's lowest height.
 */
using UnityEngine;
using Playful.Unity.Debug;
using System.Collections.Generic;

public class GhostMoshSpawner : MonoBehaviour
{
    private BoxCollider _groundCollider;

    [SerializeField]
    private CapsuleCollider _ghostCollider;

	[SerializeField]
	private GameObject _ghostPrefab;

    [SerializeField]
    private float distanceApart = 6.5f;

    private List<GameObject> _ghosts = new List<GameObject>();

	void Start()
    {
		if(_ghostPrefab == null || _ghostCollider == null)
        {
            DebugPlayful.LogError("Ghost reference(s) unset");

			return;
        }

        _groundCollider = GetComponent<BoxCollider>();

        // The cell count per axis is the scaled box width divided by the spacing, rounded up. For
        // example, width 10 at scale 2 with radius 0.5 and distanceApart 6.5 gives 20 / 3.25 =
        // 6.15, so there are 7 ghosts per row.
        int numGhostsInRow = Mathf.CeilToInt((_groundCollider.size.x * transform.localScale.x) / (_ghostCollider.radius * distanceApart));
        int numGhostsInCol = Mathf.CeilToInt((_groundCollider.size.z * transform.localScale.z) / (_ghostCollider.radius * distanceApart));

        // We store the rotation of this object so we can set it to zero for easier calculations and then apply it at the end.
        Quaternion origialRotation = this.transform.rotation;
        this.transform.rotation = Quaternion.identity;
        // The bounds line up with the box only while it is unrotated, and syncing makes the
        // collider report them before the loop reads them.
        Physics.SyncTransforms();

        for (int col = 0; col < numGhostsInCol; col++)
        {
            for (int row = 0; row < numGhostsInRow; row++)
            {
                float x = _groundCollider.bounds.min.x + ((_ghostCollider.radius * distanceApart) * row);
                float z = _groundCollider.bounds.min.z + ((_ghostCollider.radius * distanceApart) * col);
                float y = _groundCollider.ClosestPointOnBounds(new Vector3(x, -10000, z)).y;

				GameObject ghost = Instantiate(_ghostPrefab, new Vector3(x, y, z), Quaternion.identity);
				
                if (ghost != null)
                {
                    ghost.transform.parent = this.transform;

                    _ghosts.Add(ghost);
                }
            }
        }

        // The ghosts are children by now, so restoring the rotation turns the whole grid with this
        // object.
        this.transform.rotation = origialRotation;
    }
}
