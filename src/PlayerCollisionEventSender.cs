/*
 * Passes every ongoing collision on to the assigned player as a trigger contact with zero vectors.
 */
using UnityEngine;

using Playful.SuperLucky.Gameplay.Player;

public class PlayerCollisionEventSender : MonoBehaviour
{
    public PlayerController Player { get; private set; }
	// Use this for initialization
	void Start () {
	
	}

	
	void OnCollisionStay(Collision collision)
	{
		if(Player != null)
		{
			Player.TriggerOther(collision.collider.transform, collision.collider, Vector3.zero, true, Vector3.zero);
		}
	}
}
