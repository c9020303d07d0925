/*
 * Base controller for NPCs that switch between chasing above ground and chasing underground. Each
 * Update, TickBurrowStateControl picks a desired state (_shouldBurrow) from the configured mode,
 * the target and stun state. It arms a countdown whenever that desire flips, and UpdateBurrowState
 * applies the change once the countdown drops below zero. BeginBurrow and EndBurrow switch
 * NPC.IsBurrowing, renderer visibility, burrow effects and ChaseSpeed together, and EndBurrow's
 * timestamp gates the next decision by _burrowCooldown. Subclasses react through
 * OnBurrowStateChanged, and DoUpdate uses NpcDamageBurrowInteraction to choose between passive
 * behaviour and chasing.
 */
using Playful.SuperLucky.Gameplay.Burrow;
using Playful.SuperLucky.Gameplay.Player;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc
{

    /// <summary>
    /// DoUpdate uses the NpcDamageBurrowInteraction without a null check, so this attribute keeps
    /// that component present.
    /// </summary>
    [RequireComponent(typeof(NpcDamageBurrowInteraction))]
    public class NpcBurrowChasingController : NPCChasingController
    {
        [SerializeField] protected BurrowStateControlType _burrowStateControlType;
        /// <summary>
        /// MirrorTarget copies a PlayerController target's burrow state, BurrowWhenHasTarget
        /// burrows while a target exists, AlwaysBurrowed burrows regardless, and
        /// BurrowUntilWithinAttackRange surfaces near the target and reburrows beyond its aggro
        /// radius.
        /// </summary>
        protected enum BurrowStateControlType
        {
            BurrowWhenHasTarget,
            MirrorTarget,
            AlwaysBurrowed,
            BurrowUntilWithinAttackRange
        }
        BurrowEffects _burrowEffects;
        [SerializeField] float _burrowCooldown = 3;
        [SerializeField] float _attackRange = 10;
        [SerializeField] float _delayBeforeChangingBurrowState = 0.5f;
        [SerializeField] float _aboveGroundChaseSpeed = 15;

        [SerializeField] float _burrowChaseSpeed = 15;
        /// <summary>
        /// Countdown before a desired change is applied: a positive value means armed, and zero or
        /// negative means idle.
        /// </summary>
        float _changeBurrowStateTimer;

        /// <summary>
        /// Filled once in Start, so renderers added later are not toggled by SetRenderState.
        /// </summary>
        List<Renderer> _renderers = new List<Renderer>();
        int _burrowedLayer;
        bool _shouldBurrow;
        /// <summary>
        /// Time.time of the last surfacing; mode decisions are frozen until _burrowCooldown has
        /// passed since then.
        /// </summary>
        float _lastTimeExitBurrow;
        NpcDamageBurrowInteraction _burrowDamageInteraction;

        protected override void Start()
        {
            base.Start();
            _burrowEffects = GetComponent<BurrowEffects>();
            _renderers.AddRange(GetComponentsInChildren<Renderer>());
            // The NPC starts above ground, so the above-ground speed applies first.
            ChaseSpeed = _aboveGroundChaseSpeed;
            _burrowDamageInteraction = GetComponent<NpcDamageBurrowInteraction>();
        }

        protected void SetRenderState(bool state)
        {
            // Null entries, such as destroyed renderers, are skipped.
            for (int i = 0; i < _renderers.Count; i++)
            {
                Renderer r = _renderers[i];
                if (r != null)
                {
                    r.enabled = state;
                }
            }
        }

        public bool IsBurrowing()
        {
            return NPC.IsBurrowing;
        }

        public void ForceUnBurrow(float forceUnburrowTime)
        {
            _shouldBurrow = false;
            EndBurrow();
            // Back-dates the exit time so decisions stay blocked for forceUnburrowTime seconds:
            // with cooldown 3, a force time of 5 and Time.time 10, this stores 12, and decisions
            // resume after 15.
            _lastTimeExitBurrow = Time.time + forceUnburrowTime - _burrowCooldown;
            // Passes forced = true so subclasses can tell this apart from a normal surfacing.
            OnBurrowStateChanged(true);
        }

        protected virtual void Update()
        {
            TickBurrowStateControl();

        }

        public override void DoUpdate(float deltaTime)
        {
            // When the burrow interaction reports it should not damage the player, the NPC runs
            // passive behaviour instead of chasing.
            if (!_burrowDamageInteraction.ShouldDamagePlayer())
            {
                UpdatePassive(deltaTime);
                return;
            }
            base.DoUpdate(deltaTime);
        }

        void TickBurrowStateControl()
        {
            // Mode decisions happen only when the NPC is not stunned and the cooldown since the
            // last surfacing has elapsed; otherwise _shouldBurrow keeps its value, apart from the
            // stun override below.
            if (!NPC.IsStunned && Time.time > _lastTimeExitBurrow + _burrowCooldown)
            {
                if (NPC.Target != null && _burrowStateControlType == BurrowStateControlType.MirrorTarget)
                {
                    PlayerController p = NPC.Target.GetComponent<PlayerController>();
                    // A target without a PlayerController counts as not burrowing.
                    bool targetIsBurrowing = p && p.ControllerState == PlayerControllerState.Burrowing;
                    // Re-arms the delay only when the target's state differs from the current
                    // wish; with the default 0.5 s, the NPC follows a player underground about
                    // half a second after they burrow.
                    _changeBurrowStateTimer = targetIsBurrowing != _shouldBurrow ? _delayBeforeChangingBurrowState : _changeBurrowStateTimer;
                    _shouldBurrow = targetIsBurrowing;
                }
                else if (NPC.Target != null && _burrowStateControlType == BurrowStateControlType.BurrowWhenHasTarget)
                {
                    _changeBurrowStateTimer = !_shouldBurrow ? _delayBeforeChangingBurrowState : _changeBurrowStateTimer;
                    _shouldBurrow = true;
                }
                else if (_burrowStateControlType == BurrowStateControlType.AlwaysBurrowed)
                {
                    _changeBurrowStateTimer = !_shouldBurrow ? _delayBeforeChangingBurrowState : _changeBurrowStateTimer;
                    _shouldBurrow = true;
                }
                else if (NPC.Target != null && _burrowStateControlType == BurrowStateControlType.BurrowUntilWithinAttackRange)
                {
                    // While underground, the NPC surfaces once within _attackRange, compared in
                    // squared form (10 becomes 100).
                    if (NPC.IsBurrowing)
                    {
                        Vector3 distance = NPC.Target.transform.position - transform.position;
                        if (distance.sqrMagnitude < Mathf.Pow(_attackRange, 2))
                        {
                            _changeBurrowStateTimer = _shouldBurrow ? _delayBeforeChangingBurrowState : _changeBurrowStateTimer;
                            _shouldBurrow = false;
                        }
                    }
                    else
                    {
                        NPCTargetPlayerElement target = NPC.GetComponent<NPCTargetPlayerElement>();
                        // Without an NPCTargetPlayerElement the whole tick ends here, so neither
                        // the stun override nor the countdown runs this frame.
                        if (target == null)
                            return;
                        Vector3 distance = NPC.Target.transform.position - transform.position;
                        // Above ground, only leaving the aggro radius sends the NPC back under;
                        // inside the radius it stays up.
                        if (distance.sqrMagnitude > Mathf.Pow(target.AggroRadius, 2))
                        {
                            _changeBurrowStateTimer = _shouldBurrow ? _changeBurrowStateTimer : _delayBeforeChangingBurrowState;
                            _shouldBurrow = true;
                        }
                    }
                }
                else
                {
                    // Reached when a mode that needs a target has none, so the NPC wants to be
                    // above ground.
                    _changeBurrowStateTimer = _shouldBurrow ? _delayBeforeChangingBurrowState : _changeBurrowStateTimer;
                    _shouldBurrow = false;
                }
            }

            if (NPC.IsStunned)
            {
                // Stun overrides every mode and asks to surface, arming the delay only if the NPC
                // wanted to be underground.
                _changeBurrowStateTimer = _shouldBurrow ? _delayBeforeChangingBurrowState : _changeBurrowStateTimer;
                _shouldBurrow = false;
            }

            if (_changeBurrowStateTimer > 0)
            {
                _changeBurrowStateTimer -= Time.deltaTime;
                // The change applies once the countdown crosses below zero; the timer then stays
                // negative until re-armed, so each flip is applied once.
                if (_changeBurrowStateTimer < 0)
                {
                    UpdateBurrowState();
                }
            }
            else if (_delayBeforeChangingBurrowState <= 0)
            {
                // With a delay of zero or less, the state is synced every tick instead of through
                // the countdown.
                UpdateBurrowState();
            }

        }
        /// <summary>
        /// Hook for subclasses, called after every UpdateBurrowState even when nothing changed, and
        /// by ForceUnBurrow with forced = true.
        /// </summary>
        protected virtual void OnBurrowStateChanged(bool forced)
        {

        }
        void UpdateBurrowState()
        {
            if (!NPC.IsBurrowing && _shouldBurrow)
            {
                BeginBurrow();
            }
            else if (NPC.IsBurrowing && !_shouldBurrow)
            {
                EndBurrow();
            }

            // Runs whether or not a transition happened above.
            OnBurrowStateChanged(false);
        }

        public void BeginBurrow()
        {
            SetRenderState(false);
            NPC.IsBurrowing = true;
            _burrowEffects.OnBurrowBegin(false, null);
            ChaseSpeed = _burrowChaseSpeed;
        }

        public void EndBurrow()
        {
            SetRenderState(true);
            NPC.IsBurrowing = false;
            _burrowEffects.OnBurrowEnd();
            // Starts the cooldown window that TickBurrowStateControl checks.
            _lastTimeExitBurrow = Time.time;
            ChaseSpeed = _aboveGroundChaseSpeed;
        }
    }
}
