using UnityEngine;
using Playful.Events;
using Playful.SuperLucky.UI;

/// <summary>
/// Simply maintains a value that indicates whether this object -or- one of its children
/// is highlighted in the UI.
/// </summary>
public class UIStoreHighlightChanged : Element
{
    /// <summary>
    /// Whether our object is highlighted
    /// </summary>
    public bool IsHighlighted;

    void OnSelectEvent(UISelectEvent e)
    {
        // Only the latest select event counts; there is no tracking of several selected children.
        IsHighlighted = e.Selected;
    }

    void Awake()
    {
        Events.RegisterEventHandler<UISelectEvent>(OnSelectEvent);
    }

    /// <summary>
    /// Given a game object, attempts to determine if that object (or its parent / grandparent)
    /// is highlighted -- if so, returns true.
    /// </summary>
    public static bool IsObjectHighlighted(GameObject go)
    {
        var changeListener = HelperFunctions.FindComponentUpwards<UIStoreHighlightChanged>(go);
        if (changeListener != null)
        {
            // The nearest UIStoreHighlightChanged upward decides; with none found the object
            // counts as not highlighted.
            return changeListener.IsHighlighted;
        }
        return false;
    }
}
