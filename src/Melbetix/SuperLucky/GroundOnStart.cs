/*
 * Snaps the object down onto the first non-trigger collider found by a short vertical trace at
 * startup. If the trace hits nothing, the position stays unchanged.
 */
using UnityEngine;



namespace Playful.SuperLucky
{
public class GroundOnStart : MonoBehaviour
{
	
	private const float UpTraceHeight = 0.5f;
	private const float DownTraceDistance = 2f;
	
	
	void Start()
	{
		RaycastHit hit;
		bool didHit = Physics.Raycast( transform.position + Vector3.up * UpTraceHeight, Vector3.down, out hit, DownTraceDistance, ~0, QueryTriggerInteraction.Ignore );
		if ( didHit )
		{
			transform.position = hit.point;
		}
	}

}  // class GroundOnStart
}  // namespace
