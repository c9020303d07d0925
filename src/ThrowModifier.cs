/*
 * Redirects a thrown rigidbody when its ThrownEvent fires. The horizontal part of its velocity
 * sets the heading, which is pitched by Angle and relaunched at Speed with a fixed spin about the
 * world x axis.
 */
using Playful.Events;
using Playful.SuperLucky.Gameplay.Pickups;
using UnityEngine;

public class ThrowModifier : MonoBehaviour
{
    public float Angle = -45.0f;
    public float Speed = 10.0f;
    public float RotationSpeed = -360 * Mathf.Deg2Rad;

    public void OnThrow(PickupController.ThrownEvent e)
    {
        if (GetComponent<Rigidbody>() != null)
        {
            Vector3 vel = GetComponent<Rigidbody>().velocity;
            vel.y = 0;
            Quaternion q = Quaternion.LookRotation(vel);

            // Pitch the horizontal throw direction by Angle and relaunch at Speed.
            q *= Quaternion.AngleAxis(Angle, Vector3.right);
            // With Angle -45 and Speed 10, the new velocity is about 7.07 forward and 7.07 up.
            GetComponent<Rigidbody>().velocity = q * Vector3.forward * Speed;
            GetComponent<Rigidbody>().angularVelocity = new Vector3(RotationSpeed, 0, 0);
        }
    }

    private void Start()
    {
        this.RegisterEventHandler<PickupController.ThrownEvent>(OnThrow, true);
    }
}
