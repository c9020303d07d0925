/*
 * Calls WorkAction when its GameObject is destroyed, letting DelayedWorkAction invalidate itself.
 */
using System;
using UnityEngine;

public class DelayedWorkComponent : MonoBehaviour
{
    public Action WorkAction;

    private void OnDestroy()
    {
        if (WorkAction != null)
        {
            WorkAction();
        }
    }
}
