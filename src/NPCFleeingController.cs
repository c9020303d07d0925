/*
 * An NPC runs from its target. While it has a target, it heads 2 units directly away each update.
 * Once the target is lost, it walks back toward its start position and returns to passive
 * behaviour within SafeClosingDistance.
 */
using LT;
using UnityEngine;

public class NPCFleeingController : NPCControllerElement
{
    public float SafeClosingDistance = 1f;

    private bool _hasFled;

    private Vector3 _initialPosition;

    private void Start()
    {
        _initialPosition = base.transform.position;
    }

    public override void DoUpdate(float deltaTime)
    {
        if ((bool)NPC.Target || _hasFled)
        {
            Vector3 heading;
            if ((bool)NPC.Target)
            {
                _hasFled = true;
                heading = base.transform.position - NPC.Target.transform.position;
            }
            else
            {
                heading = _initialPosition - base.transform.position;
            }
            heading.y = 0f;
            // Squared lengths are compared. With a distance of 1, being under 1 unit from the
            // start ends the return, though this update still moves.
            if (!NPC.Target && heading.sqrMagnitude < SafeClosingDistance * SafeClosingDistance)
            {
                _hasFled = false;
            }
            heading.Normalize();
            // The waypoint is placed 2 units out along the horizontal heading.
            heading *= 2f;
            NPC.Waypoint = base.transform.position + heading;
            NPC.ApplyMotor(deltaTime);
        }
        else
        {
            UpdatePassive(deltaTime);
        }
    }
}
