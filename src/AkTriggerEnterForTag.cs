/*
 * Passes entering objects to the inherited delegate only when they carry the configured tag.
 */
using UnityEngine;

public class AkTriggerEnterForTag : AkTriggerEnter
{
	[SerializeField] string _tagName = "PlayerTrigger";

	void OnTriggerEnter(Collider in_other)
	{
		if(triggerDelegate != null &&
			in_other.gameObject.CompareTag(_tagName))
		{
			triggerDelegate(in_other.gameObject);
		}
	}
}
