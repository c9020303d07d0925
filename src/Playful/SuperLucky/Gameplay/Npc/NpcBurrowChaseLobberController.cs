/*
 * Drives a burrowing NPC that surfaces to throw projectiles at its target and leaves a mound where
 * it comes up. Each Update first lets the base class settle burrow state. While above ground, it
 * then turns toward the target and fires the attack animation whenever _nextAction has passed,
 * which arms _beganBurrowAnim. That flag makes later frames poll the animator until a state tagged
 * Transitioning shows up, then fire the burrow trigger and push _nextAction forward by
 * _burrowFinishDuration. Chase movement from DoUpdate runs only while burrowed, the mound is
 * placed on normal surfacing, and any health state change clears it.
 */
using Playful.SuperLucky.Gameplay.Npc.Behaviors;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Gameplay.ProjectileSystem;
using UnityEngine;

using Playful.Unity.Debug;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Npc;

namespace Playful.SuperLucky.Gameplay.Npc
{
    public class NpcBurrowChaseLobberController : NpcBurrowChasingController
    {
        public Transform ProjectileLaunchAnchor;
        public float MinimumLaunchSpeed = 20;
        public float ProjectileLaunchDelay = 0.25f;
        public float RotationSpeed = 360 * 2;
        public GameObject Projectile;
        public Vector3 RayToTargetTraceOffset = Vector3.up;
        public GameObject MoundPrefab;
        public float DelayAfterProjectileLaunch = 0.5f;
        public float MaximumWaitDurationWhenTargetIsHidden = 3;
        /// <summary>
        /// The mound spawned at the last surfacing point, held here until ClearMound hands it to
        /// SelfDestruct.
        /// </summary>
        GameObject _currentMound;

        /// <summary>
        /// Time.time after which the next above-ground attack may start; it is 0 at spawn, so the
        /// first surfaced frame with a target attacks at once.
        /// </summary>
        float _nextAction;
        bool _launchedProjectile;
        /// <summary>
        /// Set when an attack is triggered and cleared once the animator reports the Transitioning
        /// tag; while it is set, Update polls the animator every frame.
        /// </summary>
        bool _beganBurrowAnim;
        bool _failedToSeeTarget;
        float _failTime;
        [SerializeField] float _burrowFinishDuration;
        [SerializeField] string BurrowIntoGroundAnimTrigger;
        string _projectileSfx = "Mole_Attack_Projectile_Throw";
        Rigidbody _rb;

        #region MonoBehaviour
        protected override void Start()
        {
            base.Start();

            // May be null; OnBurrowStateChanged checks before touching constraints.
            _rb = GetComponent<Rigidbody>();
            // we need to listen to the OnHealthStateChanged event
            if (NPC != null)
                Events.RegisterEventHandler<HealthStateChangeEvent>(OnHealthStateChanged);

            CreateMound();

        }

        public void CreateMound()
        {
            // Clearing first keeps at most one mound tracked; the previous one is handed to
            // SelfDestruct before the new one spawns.
            ClearMound();
            if (MoundPrefab != null)
            {
                // Spawned unparented at the NPC's current pose, so it stays where the NPC surfaced
                // when the NPC moves.
                _currentMound = Instantiate(MoundPrefab, transform.position, transform.rotation);
            }
        }

        public void ClearMound()
        {
            if (_currentMound != null)
            {
                // Enables a SelfDestruct component on the mound obtained through EnsureComponent
                // instead of destroying it directly, then drops the reference so a second call
                // does nothing.
                HelperFunctions.EnsureComponent<SelfDestruct>(_currentMound).enabled = true;
                _currentMound = null;
            }
        }

        /// <summary>
        /// True only when layer 0's current state carries the Transitioning tag; a missing Visual
        /// or Animator reads as not transitioning, which keeps UpdateBurrowingAnim waiting.
        /// </summary>
        bool CheckIfAnimIsTransitioning()
        {
            var visual = NPC.Visual;
            if (visual == null)
            {
                return false;
            }
            var animator = NPC.Visual.Animator;
            if (animator == null)
            {
                return false;
            }
            var currentState = animator.GetCurrentAnimatorStateInfo(0);
            if (currentState.IsTag("Transitioning"))
            {
                return true;
            }
            return false;
        }

        void LaunchProjectile()
        {
            // No throw without a target or while underground.
            if (NPC.Target == null || IsBurrowing())
                return;

            // Falls back to the NPC's own transform and keeps that assignment for later throws.
            if (ProjectileLaunchAnchor == null)
                ProjectileLaunchAnchor = transform;

            if (Projectile != null)
            {
                GameObject go = Instantiate(Projectile, ProjectileLaunchAnchor.position, ProjectileLaunchAnchor.rotation);
                // Aims at where the target is at the moment of the throw, passing
                // MinimumLaunchSpeed to LaunchAt.
                HelperFunctions.LaunchAt(go.transform, NPC.Target.transform.position, true, MinimumLaunchSpeed);
                EffectUtil.PlayEffect(this, _projectileSfx);
            }
        }

        /// <summary>
        /// Only forwards to LaunchProjectile, which repeats the target and burrow checks itself.
        /// </summary>
        void OnAttack()
        {
            LaunchProjectile();
        }
        /// <summary>
        /// Drops the mound whatever the new health state is.
        /// </summary>
        protected void OnHealthStateChanged(HealthStateChangeEvent e)
        {
            ClearMound();
        }

        void UpdateBurrowingAnim()
        {
            var isAnimTransitioning = CheckIfAnimIsTransitioning();
            if (isAnimTransitioning)
            {
                _beganBurrowAnim = false;
                // The next attack is delayed by _burrowFinishDuration counted from when the
                // transition tag is seen, overwriting the DelayAfterProjectileLaunch gap set at
                // the attack.
                _nextAction = Time.time + _burrowFinishDuration;

                NPC.Visual.TriggerAnim(BurrowIntoGroundAnimTrigger);


            }
        }
        void UpdateAboveGround(float deltaTime)
        {

            if (NPC.Target != null)
            {
                // With LookRotationIsHorizontal the Y difference is zeroed so the NPC only turns
                // about the vertical axis.
                Vector3 desiredDir =
                    NPC.Target.transform.position - NPC.transform.position;
                // rotate towards the target Y , then look in the XZ direction
                if (NPC.LookRotationIsHorizontal)
                    desiredDir.y = 0;
                // Turns at most RotationSpeed degrees per second; with the default 720, a
                // 180-degree turn takes 0.25 s.
                NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation,
                    Quaternion.LookRotation(desiredDir),

                    RotationSpeed * Time.deltaTime);


                // Rotation runs every frame, but an attack fires only once _nextAction has passed.
                if (Time.time > _nextAction)
                {
                    _launchedProjectile = true;
                    _nextAction = Time.time + DelayAfterProjectileLaunch;

                    NPC.Visual.TriggerAttack();
                    _beganBurrowAnim = true;
                }
            }



        }

        protected override void OnBurrowStateChanged(bool forced)
        {
            // Renderers follow burrow state on every call, including calls the base class makes
            // without an actual state change.
            SetRenderState(!IsBurrowing());
            // Forced surfacing (from ForceUnBurrow) releases all rigidbody constraints and turns
            // the child animator off, leaving the body to physics.
            if (!IsBurrowing() && forced)
            {
                if (_rb != null)
                {
                    _rb.constraints = RigidbodyConstraints.None;
                    GetComponentInChildren<Animator>().enabled = false;
                }
            }
            else if (!IsBurrowing())
            {
                // Normal surfacing places a fresh mound and freezes the rigidbody so the NPC holds
                // still while throwing; each base state update while above ground recreates the
                // mound.
                CreateMound();
                if (_rb != null)
                {
                    _rb.constraints = RigidbodyConstraints.FreezeAll;
                }
            }
        }

        protected override void Update()
        {
            base.Update();
            // while not burrowed, look at player        
            if (!IsBurrowing())
            {
                // Aiming and attack timing only happen above ground; underground movement is left
                // to DoUpdate.
                UpdateAboveGround(Time.deltaTime);
            }
            if (_beganBurrowAnim)
            {
                UpdateBurrowingAnim();
            }
        }

        public override void DoUpdate(float deltaTime)
        {
            // Skips base chasing, including its passive fallback, while above ground, so the
            // surfaced NPC holds its position and only rotates.
            if (!IsBurrowing())
            {
                return;
            }
            base.DoUpdate(deltaTime);
        }
        #endregion
    }
}
