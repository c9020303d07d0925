using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

/// <summary>
/// Drop any carried objects from the player when active.  Best used when entering a fun game that
/// the player is not currently holding the objects in question.
/// </summary>
public class ForceDropCarriedObject : MonoBehaviour
{
    /// <summary>
    /// Drops in Start; with no player instance yet, nothing is dropped and this never retries.
    /// </summary>
    private void Start()
    {
        if(PlayerController.Instance != null)
        {
            PlayerController.Instance.TryDropPickup(false, false);
        }
    }
}
