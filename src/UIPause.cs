using UnityEngine;

/// <summary>
/// The pause prompt on the HUD; scripted sequences that must not be paused hide its object.
/// </summary>
public class UIPause : MonoBehaviour
{
}
