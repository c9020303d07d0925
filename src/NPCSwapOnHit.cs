/*
 * Replaces an NPC with a spawned object when it is tail-swiped or changes state, depending on
 * which Only flags are set. Both event handlers route to OnHit, which runs at most once per
 * component. OnHit swaps either at once or after SwapDelay, with an optional animator trigger on
 * the delayed path. DoSwap plays effects, destroys the NPC and spawns ToSpawn at the offset pose.
 * It then briefly toggles the spawn's damage and squish responses, copies the old velocity, and
 * knocks the new NPC back with a stun.
 */
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

/// <summary>
/// Swaps this NPC for a new one when something hits it
/// </summary>
public class NPCSwapOnHit : NPCModifier
{
    public GameObject ToSpawn;
    public Vector3 LocalOffset;
    public string SwapEffect;
    public string SwapEffect2;
    public bool EnableDeathEffect = false;
    public bool OnlySwapOnDeath = false;
    public bool OnlySwapOnSquish = false;
    public float SwapDelay = 0;
    public string SwapAnimationTrigger = null;

    [Tooltip("Takes priority over OnlySwapOnDeath")]
    public bool OnlySwapOnKick = false;

    bool _hit = false;

    void OnHit()
    {
        // Later hits and state changes return here, so only one swap happens.
        if (_hit)
            return;

        _hit = true;

        if (SwapDelay > 0)
        {
            HelperFunctions.DelayAction(this, DoSwap, SwapDelay);
            // The animator trigger is only set on the delayed path.
            if (!string.IsNullOrEmpty(SwapAnimationTrigger))
            {
                Animator animator = GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    animator.SetTrigger(SwapAnimationTrigger);
                }
            }
        }
        else
        {
            DoSwap();
        }
    }

    void DoSwap()
    {
        // The pose is captured before the NPC is destroyed below.
        Vector3 position = transform.TransformPoint(LocalOffset);
        Quaternion rotation = transform.rotation;

        EffectUtil.PlayEffect(this, SwapEffect);
        EffectUtil.PlayEffect(this, SwapEffect2);

        // The NPC is destroyed even when ToSpawn is null and nothing replaces it.
        Destroy(NPC.gameObject);

        if (ToSpawn == null)
            return;

        GameObject newThing = GameObject.Instantiate(ToSpawn, position, rotation);
        var droppable = newThing.GetComponent<ResponseDiesBySquishingElement>();
        var damager = newThing.GetComponent<ResponseKillsPlayerOnHitElement>();

        if (damager != null)
        {
            // Passing false and 0.25 s toggles the spawn's player-killing and squish responses for
            // a quarter second after it appears.
            HelperFunctions.TemporaryStateToggle(damager, false, 0.25f);
        }
        if (droppable != null)
        {
            HelperFunctions.TemporaryStateToggle(droppable, false, 0.25f);
        }

        // pass on velocity plz
        var rigidbody = GetComponent<Rigidbody>();
        if (rigidbody != null && !rigidbody.isKinematic)
        {
            var spawnedRb = newThing.GetComponent<Rigidbody>();
            // Velocity is copied only when both bodies are non-kinematic.
            if (spawnedRb != null && !spawnedRb.isKinematic)
            {
                spawnedRb.velocity = rigidbody.velocity;
                spawnedRb.angularVelocity = rigidbody.angularVelocity;
            }
        }

        var npc = newThing.GetComponent<NPCElement>();
        if (npc != null)
        {
            // This runs 0.1 s later on the new NPC.
            HelperFunctions.DelayAction(npc, () =>
            {
                // if the npc is stunned and can die, it will die instantly when knocked back
                npc.KnockedBack = true;
                npc.StunFor(2, false); // probably a smarter way to do this, we want to guarantee the npc will launch, then can die
            }, 0.1f);
        }
    }

    void OnPlayerCollision(PlayerCollisionEvent e)
    {
        // OnlySwapOnKick outranks OnlySwapOnDeath. A tail swipe gets through when OnlySwapOnKick
        // is set or when neither flag is set; OnlySwapOnDeath on its own blocks it.
        if (!OnlySwapOnKick && OnlySwapOnDeath)
            return;

        if (e.CollisionType == PlayerCollisionType.TailSwipe)
        {
            OnHit();
        }
    }

    void OnStateChange(NPCStateChangedEvent e)
    {
        // Kick-only swaps never react to state changes.
        if (OnlySwapOnKick)
            return;

        if (OnlySwapOnDeath)
        {
            // With squish-only set, a death of any other type never swaps.
            if (OnlySwapOnSquish && NPC.DeathType != DeathType.Squished)
                return;

            if (e.NPC.State == NPCState.Dying)
            {
                // NPCElement defaults to have these be disabled while dying, but we want to enable (and react to) the death effect, if necessary
                NPC.KillScoreEnabled = EnableDeathEffect;
                if (NPC.Visual != null)
                    NPC.Visual.DeathEffectEnabled = EnableDeathEffect;
            }

            // In death mode the swap waits for Dead; the Dying state only sets kill score and
            // death effect.
            if (e.NPC.State != NPCState.Dead)
                return;
        }
        else
        {
            // Without death mode, Dying, Stunned or Dead all trigger the swap.
            if (e.NPC.State != NPCState.Dying && e.NPC.State != NPCState.Stunned && e.NPC.State != NPCState.Dead)
                return;

            // same deal as above, enable (or disable!) death animation
            NPC.KillScoreEnabled = EnableDeathEffect;
            if (NPC.Visual != null)
                NPC.Visual.DeathEffectEnabled = EnableDeathEffect;

        }
        
        OnHit();
    }

    private void Start()
    {
        Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
    }

}
