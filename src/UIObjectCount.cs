using TMPro;
using UnityEngine;

/// <summary>
/// Shows how many of a set of objects were collected, as "current/maximum".
/// </summary>
public class UIObjectCount : MonoBehaviour
{
    public TMP_Text Label;

    private int _currentCount;
    private int _maximumCount;

    public int CurrentCount
    {
        get { return _currentCount; }
        set { _currentCount = value; Refresh(); }
    }

    public int MaximumCount
    {
        get { return _maximumCount; }
        set { _maximumCount = value; Refresh(); }
    }

    private void Refresh()
    {
        if (Label != null)
            Label.text = _currentCount + "/" + _maximumCount;
    }
}
