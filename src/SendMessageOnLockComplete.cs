/*
 * Forwards an OnLockComplete message received here to Target and its parents, when Target is set.
 */
using UnityEngine;

public class SendMessageOnLockComplete : MonoBehaviour
{
    public GameObject Target;

    private void OnLockComplete()
    {
        if (this.Target == null)
        {
            return;
        }
        this.Target.SendMessageUpwards("OnLockComplete", SendMessageOptions.DontRequireReceiver);
    }
}
