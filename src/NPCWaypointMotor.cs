using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of an NPC's movement motors. The NPCElement takes the motor on its object as its ActiveMotor
/// and hands it the waypoint to move toward (ApplyMotor); the scene or a controller sets the speed to move at.
/// </summary>
public abstract class NPCWaypointMotor : Element
{
    [SerializeField]
    private float _acceleration = 20f;
    [SerializeField]
    private float _deceleration = 20f;
    [SerializeField]
    private bool _rotationEnabled = true;
    [SerializeField]
    private float _targetSpeed = 5f;

    private float _accelerationOverride = -1f;
    private readonly List<object> _rotationLocks = new List<object>();
    private NPCElement _npc;
    private Rigidbody _body;

    public NPCElement NPC
    {
        get
        {
            if (_npc == null)
                _npc = GetComponentInParent<NPCElement>();
            return _npc;
        }
    }

    /// <summary>Speed to move toward the waypoint at, in units per second.</summary>
    public float TargetSpeed
    {
        get { return _targetSpeed; }
        set { _targetSpeed = value; }
    }

    /// <summary>The override set by SetAccellerationOverride while it lasts, else the motor's own.</summary>
    public float Acceleration
    {
        get { return _accelerationOverride > 0f ? _accelerationOverride : _acceleration; }
    }

    public float Deceleration
    {
        get { return _deceleration; }
    }

    /// <summary>False while anything holds a rotation lock.</summary>
    public bool RotationEnabled
    {
        get { return _rotationEnabled && _rotationLocks.Count == 0; }
    }

    /// <summary>A knocked back NPC flies on its own velocity.</summary>
    public bool CanChangeVelocity
    {
        get { return NPC == null || !NPC.KnockedBack; }
    }

    public Vector3 Position
    {
        get { return Body != null ? Body.position : transform.position; }
        set
        {
            if (Body != null)
                Body.position = value;
            else
                transform.position = value;
        }
    }

    public Quaternion Rotation
    {
        get { return Body != null ? Body.rotation : transform.rotation; }
        set
        {
            if (Body != null)
                Body.rotation = value;
            else
                transform.rotation = value;
        }
    }

    private Rigidbody Body
    {
        get
        {
            if (_body == null)
                _body = GetComponent<Rigidbody>();
            return _body;
        }
    }

    public abstract void ApplyMotor(Vector3 targetPoint, float deltaTime);

    public void SetAccellerationOverride(float acceleration)
    {
        _accelerationOverride = acceleration;
    }

    public void ClearAccelerationOverride()
    {
        _accelerationOverride = -1f;
    }

    public void AddRotationLock(object owner)
    {
        if (!_rotationLocks.Contains(owner))
            _rotationLocks.Add(owner);
    }

    public void RemoveRotationLock(object owner)
    {
        _rotationLocks.Remove(owner);
    }
}
