/*
 * An NPC starts hidden and springs out the first time it gets a target. Start saves and turns off
 * FlipsWhenStunned, holds the NPC in the Stunned state and makes its rigidbody kinematic, then
 * listens for target and state changes. On the first non-null target, colliders are off for
 * ColliderOffDuration while physics resumes, the NPC jumps, returns to its previous state and
 * plays debris. DoUpdate does nothing.
 */
using LT;
using UnityEngine;

public class NPCAmbushController : NPCControllerElement
{
    public const string DefaultAmbushEffect = "Enemy/UnburrowDebris";

    public const float AmbushHeight = 2f;

    public const float StunDuration = 0.5f;

    public const float ColliderOffDuration = 0.25f;

    public const float AngularVelocity = 8f;

    private bool _flipsWhenStunned;

    private bool _underGround = true;

    private void Start()
    {
        _flipsWhenStunned = NPC.FlipsWhenStunned;
        NPC.FlipsWhenStunned = false;
        NPC.State = NPCState.Stunned;
        NPC.GetComponent<Rigidbody>().isKinematic = true;
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChange);
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
    }

    private void OnStateChange(NPCStateChangedEvent e)
    {
        if (NPC.State != NPCState.Stunned)
        {
            // The saved flag comes back only once the NPC leaves Stunned, so the emergence jump is
            // never flipped.
            NPC.FlipsWhenStunned = _flipsWhenStunned;
        }
    }

    private void OnTargetChange(NPCTargetChangedEvent e)
    {
        // _underGround stops a second ambush when the target changes again later.
        if (!_underGround || !NPC.Target)
        {
            return;
        }
        _underGround = false;
        HelperFunctions.ToggleAllColliders(base.transform);
        HelperFunctions.DelayAction(this, delegate
        {
            // Colliders come back 0.25 s later, once the jump has lifted the NPC clear.
            HelperFunctions.ToggleAllColliders(base.transform, state: true);
        }, ColliderOffDuration);
        NPC.GetComponent<Rigidbody>().isKinematic = false;
        NPC.Jump(AmbushHeight);
        NPC.State = NPC.PreviousState;
        NPC.WaitFor(1f);
        GameObject debris = EffectUtil.PlayEffect(NPC, DefaultAmbushEffect);
        if ((bool)debris)
        {
            // Raised one unit from where the effect was placed.
            debris.transform.position += Vector3.up;
        }
    }

    public override void DoUpdate(float deltaTime)
    {
    }
}
