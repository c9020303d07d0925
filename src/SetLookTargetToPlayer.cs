using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

public class SetLookTargetToPlayer : MonoBehaviour
{
	public string LookAtBone = "Bone Head";
	
	private LookAtTarget _target;

	private void Start()
	{
		// Find the target if it isn't set
		if (_target == null)
		{
			_target = GetComponent<LookAtTarget>();
		}
		if (_target == null) return;
		
		// Find the player if it exists and target the head
		if (PlayerController.Instance != null)
		{
			// Targets the named bone, which is null when the player has no child by that name.
			_target.LookTarget = PlayerController.Instance.gameObject.transform.FindChildObjectRecursive(LookAtBone);
		}
	}
}
