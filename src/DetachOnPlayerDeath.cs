/*
 * Subscribes in Start to the player's "player_died" event and then detaches the required
 * FollowPositionAsIfChild so the object stops following. PlayerController.Instance must already
 * exist when Start runs.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

[RequireComponent(typeof(FollowPositionAsIfChild))]
public class DetachOnPlayerDeath : MonoBehaviour
{
	private FollowPositionAsIfChild _follow;

    void Start()
    {
        _follow = GetComponent<FollowPositionAsIfChild>();
        
        var player = PlayerController.Instance;
        player.Events.RegisterEventHandler("player_died", OnPlayerDied);
    }

    void OnPlayerDied()
    {
        if(_follow != null)
        {
            _follow.Detach();
        }
    }
}
