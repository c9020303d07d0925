using System;
using UnityEngine;

/// <summary>
/// Receives the key-frame events of the animations on its object and hands their names on to
/// whoever listens through AnimationCallback.
/// </summary>
public class AnimationEffects : MonoBehaviour
{
    public Action<string> AnimationCallback;

    // Called by animation events.
    public void KeyFrameEvent(string eventName)
    {
        if (AnimationCallback != null)
        {
            AnimationCallback(eventName);
        }
    }
}
