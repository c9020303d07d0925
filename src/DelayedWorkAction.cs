/*
 * Pairs a callback with a target component and tracks whether it may still run. The constructor
 * gets a DelayedWorkComponent for the target's GameObject through HelperFunctions.EnsureComponent
 * and subscribes to it. Destroying that GameObject then calls InvalidateTargetObject, and the
 * schedulers drop the action.
 */
using System;
using UnityEngine;

public class DelayedWorkAction
{
    private Func<bool> _validator;
    private GameObject _targetGo;

    public DelayedWorkAction(Component target, Action workCallback, Func<bool> validator = null)
    {
        TargetObject = target;
        if (TargetObject != null)
        {
            _targetGo = TargetObject.gameObject;
            DelayedWorkComponent workComponent = HelperFunctions.EnsureComponent<DelayedWorkComponent>(_targetGo);
            if (workComponent != null)
            {
                workComponent.WorkAction += () =>
                {
                    InvalidateTargetObject();
                };
            }
        }
        // A null target is invalid from the start, so CyclingWorkList removes the action the first
        // time it reaches it.
        ValidTargetObject = TargetObject != null;
        WorkCallback = workCallback;
        Enabled = true;
        _validator = validator;
    }

    public Component TargetObject { get; private set; }

    public bool ValidTargetObject { get; private set; }

    public bool Enabled { get; set; }

    public Action WorkCallback { get; set; }

    /// <summary>
    /// Enabled and a valid target are both required. A validator, when given, replaces the
    /// active-in-hierarchy check rather than adding to it.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (!Enabled)
            {
                return false;
            }
            if (!ValidTargetObject)
            {
                return false;
            }
            if (_validator != null)
            {
                return _validator();
            }
            return _targetGo != null && _targetGo.activeInHierarchy;
        }
    }

    public void InvalidateTargetObject()
    {
        TargetObject = null;
        _targetGo = null;
        ValidTargetObject = false;
    }

    public void DoWork()
    {
        WorkCallback();
    }
}
