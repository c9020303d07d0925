/*
 * Each frame turns this object to face the velocity of a Rigidbody found by
 * HelperFunctions.FindComponentUpwards, skipping speeds below about 0.32, then rotating by Angle
 * degrees around Axis when both are set.
 */
using Playful.SuperLucky.Global;
using UnityEngine;

public class FaceVelocity : MonoBehaviour
{
    public Vector3 Axis;
    public float Angle;
    private Rigidbody _body;

    void Start()
    {
        _body = HelperFunctions.FindComponentUpwards<Rigidbody>(this, false);
    }

    void Update()
    {
        if (_body == null)
        {
            return;
        }
        Vector3 v = _body.velocity;
        if (v.sqrMagnitude < 0.1f)
        {
            return;
        }
        Quaternion direction = Quaternion.LookRotation(v);
        if (Angle != 0 && Axis.sqrMagnitude > 0)
        {
            direction = direction * Quaternion.AngleAxis(Angle, Axis);
        }
        transform.rotation = direction;
    }
}
