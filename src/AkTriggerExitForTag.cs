/*
 * Passes exiting objects to the inherited delegate only when they carry the configured tag.
 */
using UnityEngine;

public class AkTriggerExitForTag : AkTriggerExit
{
	[SerializeField] string _tagName = "PlayerTrigger";

	void OnTriggerExit(Collider in_other)
	{
		if(triggerDelegate != null &&
			in_other.gameObject.CompareTag(_tagName))
		{
			triggerDelegate(in_other.gameObject);
		}
	}
}
