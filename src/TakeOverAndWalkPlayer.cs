using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

/// <summary>
/// Takes the player's controls away while a scripted move runs, walking the player toward
/// WalkTarget when one is set, and gives them back on ReleaseControl.
/// </summary>
public class TakeOverAndWalkPlayer : MonoBehaviour
{
	public Transform WalkTarget;
	public float WalkSpeed = 3f;

	public bool HasControl { get; private set; }

	public void TakeControl()
	{
		if (HasControl || PlayerController.Instance == null)
		{
			return;
		}

		HasControl = true;
		PlayerController.Instance.AddControlOverride(this);
	}

	public void ReleaseControl()
	{
		if (!HasControl)
		{
			return;
		}

		HasControl = false;
		if (PlayerController.Instance != null)
		{
			PlayerController.Instance.RemoveControlOverride(this);
		}
	}

	private void Update()
	{
		if (!HasControl || WalkTarget == null || PlayerController.Instance == null)
		{
			return;
		}

		Transform player = PlayerController.Instance.transform;
		Vector3 toTarget = WalkTarget.position - player.position;
		toTarget.y = 0f;
		if (toTarget.sqrMagnitude > 0.0001f)
		{
			player.position += Vector3.ClampMagnitude(toTarget, WalkSpeed * Time.deltaTime);
			player.rotation = Quaternion.LookRotation(toTarget);
		}
	}
}
