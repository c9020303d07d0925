/*
 * Awake copies this object's event handlers into the relay target's node, then uses that node.
 */
using UnityEngine;
using Playful.Unity.Events;

public class LocalEventsRelay : LocalEvents 
{
	[SerializeField]
	private LocalEvents _relayTarget;

	private void Awake()
	{
		if (_relayTarget != null)
		{
			RouteTo(_relayTarget.Events);
		}
	}
}
