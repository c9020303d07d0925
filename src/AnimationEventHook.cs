using UnityEngine;

// send an event from an animation to parent, useful for quadruped control
public class AnimationEventHook : MonoBehaviour
{
    public void Send(string methodName)
    {
        // Goes to every component on this object and its parents; it is not an error if no
        // receiver exists.
        gameObject.SendMessageUpwards(methodName, null, SendMessageOptions.DontRequireReceiver);
    }
}
