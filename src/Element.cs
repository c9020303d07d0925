using Playful.Events;
using Playful.Unity.Events;
using UnityEngine;

/// <summary>
/// Base of the game's scene components (players, NPCs, interactables, ...).
/// </summary>
public class Element : MonoBehaviour
{
    /// <summary>
    /// The local event node of this element's object: the nearest LocalEvents up the hierarchy, added when missing.
    /// </summary>
    public EventNode Events
    {
        get { return this.FindLocalEvents(true).Events; }
    }
}
