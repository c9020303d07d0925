using UnityEngine;

/// <summary>
/// Base of the game's scene components (players, NPCs, interactables, ...).
/// </summary>
public class Element : MonoBehaviour
{
}
