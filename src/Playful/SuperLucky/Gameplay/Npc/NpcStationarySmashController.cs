/*
 * Runs a rooted enemy that waits in place, turns toward the player once they come within range and
 * slams its head down. When set up as a sneezer, it instead fires a ring of projectiles at
 * intervals. DoUpdate drives an Idle → Attacking → Recovering cycle through SetState, which starts
 * and stops the attack and recover coroutines. Those coroutines time the short invulnerable swing
 * window (_isAttacking) and the longer lowered period (_beganSwing). Contact, swipe, bonk, burrow
 * and damage events registered in Start decide whether the player squishes it, kicks it, takes
 * damage or stuns it, and a second hit on a stunned smasher launches its head as it dies.
 * MakeHarmless sets _harmfulTime, which gives a short grace period after these outcomes during
 * which contact does not hurt the player.
 */
using System.Collections;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc
{
    public class NpcStationarySmashController : NPCControllerElement
    {
        [SerializeField] private GameObject _headPrefab;
        [SerializeField] private Collider _headCollider;
        [SerializeField] private Collider _bodyCollider;
        [SerializeField] private bool _immuneToSwipe;
        private CharacterHealth _health;
        
        [SerializeField] private float _smashRange = 10f;
        [SerializeField] private float _stunLength = 4f;
        [SerializeField] private float _rotationSpeed = 360f;

        [SerializeField] private float _attackDownDuration = 3f;
        [SerializeField] private float _attackDownDurationAfterSquish = 1f;
        [SerializeField] private float _attackDelay = 0.5f;
        [SerializeField] private float _attackInvulnerableDuration = 1f;
        [SerializeField] private float _recoverDuration = 1f;

        [SerializeField] private float _headFlyAwayHorizontalDistance = 6f;
        [SerializeField] private float _headFlyAwayVerticalDistance = 4f;
        [SerializeField] private float _headFlyAwayAngularVelocity = 360f;
        [SerializeField] private float _headFlyAwayMinLaunchSpeed = 10f;
        [SerializeField] private float _stunHarmlessDuration = .2f;
        [SerializeField] private float _playerKnockbackDistance = 4f;
        [SerializeField] private float _playerKnockbackTeleportDistance = 1f;
        [SerializeField] private float _playerKnockbackHeight = 1f;

        [SerializeField] private bool _squishesPlayer = true;

        [SerializeField] private bool _isSneezer;
        [SerializeField] private int _numSneezePrefabsToSpawn = 6;
        [SerializeField] private float _sneezeInterval = 3.8f;
        private float _lastSneezeTime;

        [SerializeField] private GameObject _sneezePrefab;

        [SerializeField] private float _squishDeathDuration = 1.25f;
        [SerializeField] private float _headCenterYOffsetForSquish = -0.5f;

        /// <summary>
        /// Holds whether health was already invulnerable at Start, and is true when there is no
        /// CharacterHealth. Every write to _health.Invulnerable is guarded by it, so a missing
        /// health component is never touched and an always-invulnerable one is never cleared.
        /// </summary>
        private bool _wasInvulnerable;
        
        private GameObject _smashTarget;
        private Coroutine _attackRoutine;
        private Coroutine _recoverRoutine;

        /// <summary>
        /// True only during the swing's invulnerable window. It makes head contact harmful and
        /// blocks squishing.
        /// </summary>
        private bool _isAttacking;
        /// <summary>
        /// Set from the start of the swing until the lowered period ends or the attack is
        /// cancelled. While it is set, DoUpdate returns at once, so the smasher stops turning.
        /// </summary>
        private bool _beganSwing;

        /// <summary>
        /// Guards Splode so the head is spawned at most once.
        /// </summary>
        private bool _sploded;

        private SmasherState _state;
        
        /// <summary>
        /// Time after which contact can hurt the player again.
        /// </summary>
        private float _harmfulTime;

        /// <summary>
        /// Length of the lowered phase for the current attack. It is reset at the start of each
        /// attack routine and shortened by DamagePlayer after squishing the player.
        /// </summary>
        private float _currentAttackDownDuration;
        /// <summary>
        /// Facing captured in Start, which the idle smasher turns back to when it has no attack to
        /// start.
        /// </summary>
        private Quaternion _baseRotation;
        
        private enum SmasherState
        {
            Idle,
            Attacking,
            Recovering
        }

        /// <summary>
        /// Starts the harmless grace period. With _stunHarmlessDuration 0.2 and a call at 5.0 s,
        /// IsHarmful stays false until after 5.2 s, and each later call restarts the window.
        /// </summary>
        private void MakeHarmless()
        {
            _harmfulTime = Time.time + _stunHarmlessDuration;
        }
        
        private bool IsHarmful
        {
            get { return Time.time > _harmfulTime; }
        }

        /// <summary>
        /// Squishing is refused only in the Attacking state inside the swing window. During the
        /// alert delay and the lowered period the head can be squished.
        /// </summary>
        private bool GetCanBeSquished()
        {
            if (_state == SmasherState.Attacking && _isAttacking)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Vetoes a squish during the active swing and lets the player take damage instead.
        /// </summary>
        private void OnSquishAttempt(NPCSquishAttemptEvent e)
        {
            if (!GetCanBeSquished())
            {
                e.Disable();
                e.EnablePlayerDamage();
            }
        }
        
        /// <summary>
        /// The base rotation is captured before any update so idle turning has a reference, and the
        /// body collider falls back to this object's own collider.
        /// </summary>
        private void Start()
        {
            _baseRotation = transform.rotation;
            
            if (_bodyCollider == null)
            {
                _bodyCollider = GetComponent<Collider>();
            }

            _health = GetComponent<CharacterHealth>();

            if (_health != null)
            {
                _wasInvulnerable = _health.Invulnerable;
            }
            else
            {
                _wasInvulnerable = true;
            }
            
            Events.RegisterEventHandler<NPCStateChangedEvent>(OnNPCStateChanged);
            
            Events.RegisterEventHandler<CollisionInteractionEvent>(OnPlayerCollision);
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
            Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);
            Events.RegisterEventHandler<NPCSquishAttemptEvent>(OnSquishAttempt);
            Events.RegisterEventHandler<DamageInteractionEvent>(OnDamageInteraction);
            Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowAttack);
        }
        
        /// <summary>
        /// A stun plays the wobble and drops back to Idle. Any death other than a squish launches
        /// the head, while a squished NPC keeps it.
        /// </summary>
        private void OnNPCStateChanged(NPCStateChangedEvent e)
        {
            if (NPC.State == NPCState.Stunned)
            {
                DoStunEffects();
            }
            else if (NPC.State == NPCState.Dead && NPC.DeathType != DeathType.Squished)
            {
                Splode();
            }
        }

        private void DoStunEffects()
        {
            NPC.Visual.Animator.SetTrigger("Wobble");
            // Going to Idle through SetState cancels a running attack or recovery and calls
            // Unsquish on the player.
            SetState(SmasherState.Idle);
        }

        private void OnBonkInteraction(BonkInteractionEvent e)
        {
            Splode();
        }

        /// <summary>
        /// MakeHarmless runs before the guards, so even a repeated call still opens the grace
        /// period. Without a head prefab the NPC simply dies. Otherwise a copy of the head is
        /// spawned at the head collider and thrown away from the player.
        /// </summary>
        private void Splode()
        {
            MakeHarmless();

            if (NPC.State == NPCState.Dying || _sploded)
            {
                return;
            }

            _sploded = true;

            if (_headPrefab == null)
            {
                NPC.Die(DeathType.Swiped, DamageType.TailSwiped);
                return;
            }
            
            Vector3 playerPosition = PlayerController.Instance.transform.position;

            // Sends the head horizontally away from the player, then replaces the height with a
            // fixed lift. With the NPC at (0,0,0) and the player at (3,0,4), the direction is
            // (-0.6,0,-0.8), which becomes (-3.6,0,-4.8) at a distance of 6, and y is then set to
            // 4.
            Vector3 randomFlyDirection = (transform.position - playerPosition).normalized;
            randomFlyDirection *= _headFlyAwayHorizontalDistance;
            randomFlyDirection.y = _headFlyAwayVerticalDistance;


            GameObject headObject = Instantiate(_headPrefab, _headCollider.transform.position, _headCollider.transform.rotation);
            Rigidbody headRb = headObject.GetComponent<Rigidbody>();

            // Kinematic heads stay where they spawned; only physics-driven heads are launched and
            // spun.
            if (!headRb.isKinematic)
            {
                HelperFunctions.LaunchAt(headRb, headObject.transform.position + randomFlyDirection, false, _headFlyAwayMinLaunchSpeed);
                headRb.angularVelocity = -transform.right * _headFlyAwayMinLaunchSpeed;
            }

            // When Splode runs from the Dead state change, the NPC is already dead, so Die is not
            // called a second time.
            if (NPC.State == NPCState.Dead)
            {
                return;
            }

            NPC.Die(DeathType.Swiped, DamageType.TailSwiped);
        }

        /// <summary>
        /// Stuns for _stunLength seconds and opens the harmless window.
        /// </summary>
        private void DoStun()
        {
            NPC.StunFor(_stunLength);
            MakeHarmless();
            PlayerController.Instance.Unsquish(this);
        }

        /// <summary>
        /// Stops the attack coroutine and clears both swing flags. It also restores vulnerability,
        /// which matters when the attack is cut off inside the invulnerable window before the
        /// routine could clear it.
        /// </summary>
        private void CancelAttack()
        {
            if (_attackRoutine != null)
            {
                StopCoroutine(_attackRoutine);
                _attackRoutine = null;
            }

            _beganSwing = false;
            _isAttacking = false;

            if (!_wasInvulnerable)
            {
                _health.Invulnerable = false;
            }
        }

        /// <summary>
        /// Only a living NPC accepts the burrow hit. An airborne player squishes it and a grounded
        /// one stuns it.
        /// </summary>
        private void OnBurrowAttack(BurrowInteractionEvent e)
        {
            if (!NPC.IsAlive)
            {
                return;
            }

            e.Accept();

            MakeHarmless();
            
            if (PlayerController.Instance.MoveState == PlayerMoveState.InAir)
            {
                Squish();
            }
            else
            {
                DoStun();
            }
        }

        /// <summary>
        /// Ignores an NPC that is already dying. It records the player as the killer and delays
        /// death by _squishDeathDuration with DeathType.Squished, which OnNPCStateChanged does not
        /// turn into a head launch.
        /// </summary>
        private void Squish()
        {
            if (NPC.State == NPCState.Dying)
            {
                return;
            }
            
            MakeHarmless();
            NPC.SetKiller(PlayerController.Instance.gameObject);
            NPC.DieSoon(DeathType.Squished, _squishDeathDuration);
        }
        
        /// <summary>
        /// Resolves contact in priority order: ignore a burrowing player, squish from above, kick
        /// while stunned, damage while harmful, and finally kick on a harmless head touch.
        /// </summary>
        private void OnPlayerCollision(CollisionInteractionEvent e)
        {
            if (e.HitCollider == null)
            {
                return;
            }
            
            if (!NPC.IsAlive)
            {
                return;
            }

            PlayerController player = e.Player;

            if (player == null)
            {
                return;
            }

            bool hitIsHead = e.HitCollider == _headCollider;

            if (player.IsBurrowing)
            {
                return;
            }
            
            // A contact counts as from above when the player is burrow-diving or is higher than
            // the head center plus _headCenterYOffsetForSquish. With the head at y 2 and the
            // offset −0.5, any airborne player above 1.5 squishes it.
            if (player.MoveState == PlayerMoveState.InAir && (player.IsBurrowDiving || player.Position.y > _headCollider.transform.position.y + _headCenterYOffsetForSquish))
            {
                Squish();
                PlayerController.Instance.BounceOffCreature();
            }
            else if (NPC.IsStunned && !e.Player.IsBurrowBumping)
            {
                e.Player.AttackController.Kick(NPC, e.Player.transform.forward, true);
            }
            else if (IsHarmful && (!hitIsHead || _isAttacking))
            {
                DamagePlayer(hitIsHead && _isAttacking, hitIsHead);
            }
            else if (hitIsHead)
            {
                player.AttackController.Kick(NPC, player.transform.forward + Vector3.up, true);
            }
        }

        private bool GetAreStemsHarmful()
        {
            if (_isAttacking)
            {
                return true;
            }

            return _state == SmasherState.Idle;
        }
        
        private void OnHitImmuneToSwipe()
        {
            NPC.Visual.Animator.SetTrigger("Bloop");
        }

        /// <summary>
        /// A second hit while stunned launches the head once the stun has lasted longer than the
        /// health's post-damage invulnerability, or at once when there is no health; an earlier hit
        /// just restarts the stun. For example, if stunned at 10 s with 0.5 s of invulnerability, a
        /// hit at 10.3 s stuns again and one at 10.6 s splodes.
        /// </summary>
        private void OnHitStun()
        {
            if (NPC.State == NPCState.Stunned)
            {
                if (NPC.Health == null ||
                    Time.time >
                    NPC.StateBeginTime + NPC.Health.InvulnerableTimeAfterDamage)
                {
                    Splode();
                }
                else
                {
                    DoStun();
                }
            }
            else
            {
                DoStun();
            }
        }

        /// <summary>
        /// Only burrowed-jump damage is handled and accepted here; every other damage type is
        /// ignored.
        /// </summary>
        private void OnDamageInteraction(DamageInteractionEvent e)
        {
            if (!NPC.IsAlive || e.DamageType != DamageType.BurrowedJump)
            {
                return;
            }
            
            e.Accept();

            if (_immuneToSwipe)
            {
                OnHitImmuneToSwipe();
            }
            else
            {
                OnHitStun();
            }
        }
        
        /// <summary>
        /// Swipes from a player are accepted even when immune, which only plays a bloop. Otherwise
        /// the damage is also accepted and the stun logic runs.
        /// </summary>
        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            if (!NPC.IsAlive || e.Player == null)
            {
                return;
            }

            e.Accept();

            if (_immuneToSwipe)
            {
                OnHitImmuneToSwipe();
            }
            else
            {
                e.AcceptDamage();
                OnHitStun();
            }
        }

        /// <summary>
        /// Plays the recover animation, then returns to Idle after _recoverDuration. SetState stops
        /// this routine if the state changes first.
        /// </summary>
        private IEnumerator RecoverRoutine()
        {
            NPC.Visual.Animator.SetTrigger("Recover");
            yield return new WaitForSeconds(_recoverDuration);
            SetState(SmasherState.Idle);
        }

        /// <summary>
        /// With the default timings, the alert lasts 0.5 s, the invulnerable window 1 s and the
        /// lowered phase 3 s, so Recovering begins 4.5 s after the attack starts. The lowered wait
        /// reads _currentAttackDownDuration only after the window closes, so a squish during the
        /// window (the only time DamagePlayer can squish) shortens that same attack.
        /// </summary>
        private IEnumerator AttackRoutine()
        {
            _currentAttackDownDuration = _attackDownDuration;
            
            // Clears any pending Recover trigger so it cannot fire over the new attack.
            NPC.Visual.Animator.ResetTrigger("Recover");
            NPC.Visual.Animator.SetTrigger("Alert");
            
            yield return new WaitForSeconds(_attackDelay);
            
            NPC.Visual.Animator.SetTrigger("Attack");
            _isAttacking = true;

            _beganSwing = true;

            if (!_wasInvulnerable)
            {
                _health.Invulnerable = true;
            }

            yield return new WaitForSeconds(_attackInvulnerableDuration);

            if (!_wasInvulnerable)
            {
                _health.Invulnerable = false;
            }
            
            _isAttacking = false;
            
            yield return new WaitForSeconds(_currentAttackDownDuration);

            _beganSwing = false;
            SetState(SmasherState.Recovering);
        }

        /// <summary>
        /// Uses the same timing as AttackRoutine, but after the alert delay it spawns sneeze
        /// projectiles from the head instead of swinging. It records the sneeze time so DoUpdate
        /// can space the next sneeze by _sneezeInterval.
        /// </summary>
        private IEnumerator SneezeAttackRoutine()
        {
            _currentAttackDownDuration = _attackDownDuration;
            
            NPC.Visual.Animator.SetTrigger("Alert");
            
            yield return new WaitForSeconds(_attackDelay);
            
            for (int i = 1; i <= _numSneezePrefabsToSpawn; i++)
            {
                GameObject sneezeObject =
                    Instantiate(_sneezePrefab, _headCollider.transform.position, Quaternion.identity);

                // Spreads the prefabs evenly around the vertical axis. With 6 prefabs the step is
                // 60°, so i = 1..6 gives 60°, 120°, … 360°, and the last one points along the
                // smasher's forward.
                sneezeObject.GetComponent<Platforms.MoveAlongLine>().Direction =
                    Quaternion.AngleAxis((360f / _numSneezePrefabsToSpawn) * i, Vector3.up) * transform.forward;
            }

            _lastSneezeTime = Time.time;
            
            _isAttacking = true;

            _beganSwing = true;

            if (!_wasInvulnerable)
            {
                _health.Invulnerable = true;
            }

            yield return new WaitForSeconds(_attackInvulnerableDuration);

            if (!_wasInvulnerable)
            {
                _health.Invulnerable = false;
            }
            
            _isAttacking = false;
            
            yield return new WaitForSeconds(_currentAttackDownDuration);

            _beganSwing = false;
            SetState(SmasherState.Recovering);
        }

        /// <summary>
        /// Ignores a request for the current state. It cleans up the state being left, cancelling
        /// the attack or stopping recovery, before starting the routine for the new state.
        /// </summary>
        private void SetState(SmasherState state)
        {
            if (_state == state)
            {
                return;
            }
            
            SmasherState stateBefore = _state;
            
            _state = state;

            if (stateBefore == SmasherState.Attacking)
            {
                CancelAttack();
            }
            else if (stateBefore == SmasherState.Recovering)
            {
                if (_recoverRoutine != null)
                {
                    StopCoroutine(_recoverRoutine);
                    _recoverRoutine = null;    
                }
            }

            if (state == SmasherState.Idle)
            {
                PlayerController.Instance.Unsquish(this);
            }
            
            if (state == SmasherState.Attacking)
            {
                if (_isSneezer)
                {
                    _attackRoutine = StartCoroutine(SneezeAttackRoutine());
                }
                else
                {
                    _attackRoutine = StartCoroutine(AttackRoutine());
                }
            }
            else if (state == SmasherState.Recovering)
            {
                _recoverRoutine = StartCoroutine(RecoverRoutine());
            }
        }

        /// <summary>
        /// Offset from the smasher to a point with the height removed, used both for the range
        /// check and for turning.
        /// </summary>
        private Vector3 GetSmashOffset(Vector3 target)
        {
            Vector3 targetPosition = target - transform.position;
            targetPosition.y = 0;
            
            return targetPosition;
        }

        /// <summary>
        /// The NPC's player-interaction cooldown rate-limits contact damage. Unless the player is
        /// locked, they are pushed along the smasher's forward by _playerKnockbackDistance, and
        /// groundedness is read before the damage event is sent. A squish puts a grounded player
        /// back at their last position and shortens the current lowered phase, while a head hit
        /// that does not squish stuns the smasher.
        /// </summary>
        private void DamagePlayer(bool squish, bool damageIsFromHead)
        {
            if (NPC.IsPlayerInteractionOnCooldown)
            {
                return;
            }
            
            NPC.CooldownPlayerInteraction();

            if (PlayerController.Instance.MoveState != PlayerMoveState.Locked)
            {
                PlayerController.Instance.MovePosition(PlayerController.Instance.transform.position + transform.forward * _playerKnockbackDistance, true);
            }

            bool playerIsGrounded = PlayerController.Instance.MoveState == PlayerMoveState.Grounded;
            PlayerController.Instance.Events.SendEvent(new DamageInteractionEvent(this, DamageType.Default, 1, DeathType.Damage, Vector3.zero, 0, false, NPC.EnemyTypeValue));

            if (playerIsGrounded && _squishesPlayer && squish)
            {
                PlayerController.Instance.Squish(this);
                PlayerController.Instance.transform.position = PlayerController.Instance.LastPlayerPosition;
                _currentAttackDownDuration = _attackDownDurationAfterSquish;
            }
            else if (damageIsFromHead)
            {
                DoStun();
            }
        }

        /// <summary>
        /// Does nothing while the swing is down, while stunned or while recovering. In Idle, the
        /// non-sneezer attacks when the player's flat distance is under _smashRange (squares are
        /// compared, so 10 becomes 100), and the sneezer attacks once _sneezeInterval has passed;
        /// neither attacks while the player burrows. Otherwise the smasher turns back to its base
        /// rotation.
        /// </summary>
        public override void DoUpdate(float deltaTime)
        {
            if (_beganSwing || NPC.State == NPCState.Stunned || _state == SmasherState.Recovering)
            {
                return;
            }
            
            if (_state == SmasherState.Idle)
            {
                if (!PlayerController.Instance.IsBurrowing &&
                    ((!_isSneezer && GetSmashOffset(PlayerController.Instance.transform.position).sqrMagnitude < _smashRange * _smashRange) ||
                     (_isSneezer && Time.time - _lastSneezeTime > _sneezeInterval)))
                {
                    _smashTarget = PlayerController.Instance.gameObject;
                    SetState(SmasherState.Attacking);
                }
                else
                {
                    NPC.transform.rotation = Quaternion.RotateTowards(NPC.transform.rotation, _baseRotation, _rotationSpeed * Time.deltaTime);
                }
            }
            
            // During the alert delay of an attack, including the frame it starts, the smasher
            // keeps turning toward the target at _rotationSpeed degrees per second.
            if (_smashTarget != null && _state == SmasherState.Attacking)
            {
                Vector3 targetPosition = GetSmashOffset(_smashTarget.transform.position);
                NPC.transform.rotation = Quaternion.RotateTowards(NPC.transform.rotation, Quaternion.LookRotation(targetPosition, Vector3.up), _rotationSpeed * Time.deltaTime);
            }
        }
        
        /// <summary>
        /// Shows the smash range as a magenta circle when the object is selected.
        /// </summary>
        public void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.magenta;
            HelperFunctions.DrawGizmoWireCircle(transform.position, _smashRange);
        }
    }
}
