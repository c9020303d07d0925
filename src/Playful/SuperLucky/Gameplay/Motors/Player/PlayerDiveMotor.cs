/*
 * Drives the player's burrow dive in two phases chosen each frame by BurrowDiveElapsedTime: a
 * short halt, while it is under 0.367 s, where the player rises and steers slowly while the dive
 * direction turns toward a downward path, then a fast fall. During the fall a landing-target
 * sensor ranks candidates through IsBestDiveAutoTarget. When the best score this frame reaches
 * 0.64, the motor locks on and flies straight at the target until the sensor drops it or motion
 * stalls. _diveVelocity, _intendedHorizontalVelocity and the per-frame best score are shared by
 * motion, scoring and stuck handling. Every contact goes through CheckForBurrowDiveBounce, which
 * chooses between burrowing, entering a fox hole, bouncing, sliding or ending the dive.
 */
using UnityEngine;
using Playful.SuperLucky.Input;
using Playful.Events;
using Playful.Unity.Audio;
using Playful.Unity.Utility;
using Playful.Unity.Extensions;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Gameplay.Burrow;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Utility;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{
    public class PlayerDiveMotor : PlayerMotor
    {
        // variables used across dive sub-states
        private Vector3 _diveVelocity;
        /// <summary>
        /// Horizontal velocity the dive steers toward. It is rebuilt from input on each dive frame,
        /// replaced by the lock-on direction while locked, and also read by target scoring.
        /// </summary>
        private Vector3 _intendedHorizontalVelocity;

        /// <summary>
        /// Reset to 0 on both enable and disable and advanced only on unpaused frames, so the halt
        /// phase always plays from the start of a dive.
        /// </summary>
        public float BurrowDiveElapsedTime { get; set; }

        private const float _haltDuration = 0.367f;
        /// <summary>
        /// Highest score from any ScoreLandingTargetForAutoTargetDive call since ApplyMotor reset
        /// it this frame. This includes the comparisons the sensor makes, so the lock-on test uses
        /// the best of every candidate scored this frame.
        /// </summary>
        private float _bestScoreForDetectionThisRound;

        [SerializeField] private LandingTargetSensor _diveTargetingSensor;

        [SerializeField] private float _burrowDiveHaltSpeed = 4.0f;
        [SerializeField] private float _horizontalDiveSpeed = 10.63f;
        [SerializeField] private float _verticalDiveSpeed = 14.5f;

        private const float _diveAirSharpnessLow = 13.75f;

        /// <summary>
        /// Maps input volatility to a multiplier on horizontal dive speed.
        /// </summary>
        [SerializeField] private AnimationCurveAsset _inputVolatilityIntoSpeedReduction;

        // Halting
        private const float _haltAirSharpness = 75f;
        private const string _endDiveSfx = "Lucky_Burrow_Dive_LP_End";
        private bool _shouldHalt;
        /// <summary>
        /// Divided by the halt duration, this gives a slerp rate of about 190.7 per second (70 /
        /// 0.367), which is then scaled by frame time.
        /// </summary>
        private const float _haltDirectionChangeSpeed = 70f;
        private Vector3 _haltVelocity;
        /// <summary>
        /// Upward speed at the start of the halt. It falls linearly to 0 by the end of the halt.
        /// </summary>
        private const float _initialHaltRisingSpeed = 3.5f;
        /// <summary>
        /// Fox hole above the target, captured on the first locked frame. It is used as a fallback
        /// entry when locked motion stalls.
        /// </summary>
        private FoxHole _diveTargetFoxHole;

        private bool _lockedOn;
        /// <summary>
        /// Position at the start of the frame. It is compared after movement to tell whether the
        /// player made any progress.
        /// </summary>
        private Vector3 _prevPos;
        /// <summary>
        /// Stall checks are ignored for the first 0.1 s after locking on, so a lock-on is not ended
        /// before it starts moving.
        /// </summary>
        private const float _lockOnMinDuration = 0.1f;
        /// <summary>
        /// Reused hit buffer. RaycastNonAlloc fills at most 10 entries.
        /// </summary>
        private RaycastHit[] _stuckRays = new RaycastHit[10];
        private const float _stuckRayLength = 1f;

        private Vector3 _initialXzVelocity;

        private float _lockOnTime;

        // Animation values
        private int _pitchHash;
        private int _haltHash;
        private int _diveHash;

        private const string _haltAnimBool = "Halt";
        private const string _isBurrowDivingAnimBool = "BurrowDiving";
        private const float _initialPitch = 0.3f;
        private const float _minimumBounceOffset = 0.1f;
        private const float _pitchAnimDampTime = 0.03f;

        private const float TargetingSpeed = 33f;

        private const float _globalMaxDistFromTrajectoryForScore = 8f;
        private const float _intentionDotWeight = 0.25f;
        private const float _trajectoryWeight = 0.75f;
        /// <summary>
        /// Steering alone contributes at most 0.25, so a target also needs a trajectory score of at
        /// least (0.64 - 0.25) / 0.75 = 0.52. A perfectly aligned target reaches 0.75 even with no
        /// steering input.
        /// </summary>
        private const float _scoreRequiredToLockOn = 0.64f;
        private const float _unitsAboveTrajectoryWithoutPenalty = 1f;
        /// <summary>
        /// Penalty ramps between 1 and 4 units above the trajectory. The divisor 3 in scoring is
        /// this range (4 - 1).
        /// </summary>
        private const float _unitsAboveTrajectoryFullPenalty = 4f;
        /// <summary>
        /// The distance tolerance for scoring is 1.5 times the distance to the target, capped at 8.
        /// For example, a target 4 units away gets a 6-unit tolerance.
        /// </summary>
        private const float _targetOffsetToMaxDistanceForScore = 1.5f;

        /// <summary>
        /// Contacts whose normal y is below 0.4, steeper than about 66 degrees from straight up,
        /// bounce the player off along the normal.
        /// </summary>
        private const float _contactYNormalForDiveBounce = 0.4f;

        private const string _playerDiveRumbleStartPath = "RumbleProfiles/BurrowDiveStart";
        private RumbleProfile _playerDiveRumbleStart = null;
        private const string _playerDiveRumbleLoopPath = "RumbleProfiles/BurrowDiveLoop";
        private RumbleProfile _playerDiveRumbleLoop = null;

        /// <summary>
        /// Compared against squared horizontal speed, so the real threshold is about 1.41 units/s.
        /// </summary>
        private const float _minLateralSpeedForSlide = 2f;

        /// <summary>
        /// Resolves animator hashes, subscribes to jumps, installs the target comparator and loads
        /// the rumble profiles. A profile that fails to load stays null, which later calls check
        /// for.
        /// </summary>
        public override void Start()
        {
            base.Start();

            _pitchHash = Animator.StringToHash("Pitch");
            _haltHash = Animator.StringToHash(_haltAnimBool);
            _diveHash = Animator.StringToHash(_isBurrowDivingAnimBool);

            Events.RegisterEventHandler<PlayerControllerJumpEvent>(OnJumpEvent);

            // The sensor ranks candidates with this motor's score, and each comparison also raises
            // _bestScoreForDetectionThisRound.
            _diveTargetingSensor.IsBestTargetYet = IsBestDiveAutoTarget;

            _playerDiveRumbleStart = Resources.Load<RumbleProfile>(_playerDiveRumbleStartPath);
            _playerDiveRumbleLoop = Resources.Load<RumbleProfile>(_playerDiveRumbleLoopPath);
        }

        /// <summary>
        /// Undoes everything OnMotorEnabled set up, stamps the dive end time and clears the halt
        /// flag so the next dive starts fresh.
        /// </summary>
        public override void OnMotorDisabled()
        {
            base.OnMotorDisabled();

            BurrowDiveElapsedTime = 0f;
            CameraManager.Instance.FreeLookCameraModifier.RemoveTranslationalDampingOverride();

            Controller.SetCanSquishEnemies(false);
            Controller.BurrowDiveEndTime = Time.time;
            EffectUtil.PlayEffect(this, _endDiveSfx, false);
            Controller.VisualController.SetAnimBool(_diveHash, false);
            Controller.VisualController.SetAnimBool(_haltHash, false);
            Controller.VisualController.UpdateExtendedTrailTime = false;
            _shouldHalt = false;

            if (_playerDiveRumbleStart != null)
            {
                _playerDiveRumbleStart.Stop();
            }
            if (_playerDiveRumbleLoop != null)
            {
                _playerDiveRumbleLoop.Stop();
            }
        }

        /// <summary>
        /// Seeds the dive from the controller's velocity at entry, enables enemy squishing, starts
        /// the dive animation, effect and rumble, and clears lock-on.
        /// </summary>
        public override void OnMotorEnabled()
        {
            base.OnMotorEnabled();

            Controller.SetCanSquishEnemies(true);

            DamageFeedback = OnDamageTaken;

            Controller.VisualController.SetAnimFloat(_pitchHash, _initialPitch);
            // Reads BurrowDiveElapsedTime before the reset below. OnMotorDisabled leaves it at 0,
            // so the halt animation normally starts on.
            CalculateShouldHalt();

            Controller.VisualController.SetAnimBool(_diveHash, true);
            Controller.JumpType = PlayerJumpType.None;

            BurrowDiveElapsedTime = 0f;
            Controller.ResetDiveCooldown = false;

            _initialXzVelocity = Controller.Velocity.XzOnly();

            // Keeps the horizontal entry speed and replaces vertical with full dive speed. For
            // example, an entry velocity of (5, 2, 0) becomes (5, -14.5, 0).
            _diveVelocity = Controller.Velocity.XzOnly() + Vector3.down * _verticalDiveSpeed;

            _lockedOn = false;
            Controller.DivePrimed = false;

            _haltVelocity = _initialXzVelocity;
            GameObject divePrefix = EffectUtil.PlayEffectAt(this, "DiveEffect",
                transform.position + Vector3.up * 0.5f, true, false);

            // Parented so the effect follows the diving player.
            divePrefix.transform.parent = transform;

            if (_playerDiveRumbleStart != null)
            {
                _playerDiveRumbleStart.TryPlay(false);
            }
            if (_playerDiveRumbleLoop != null)
            {
                _playerDiveRumbleLoop.TryPlay(false);
            }
        }

        /// <summary>
        /// Halt while elapsed time is under 0.367 s. The animator bool mirrors the flag every time
        /// it is evaluated.
        /// </summary>
        private void CalculateShouldHalt()
        {
            _shouldHalt = BurrowDiveElapsedTime < _haltDuration;
            Controller.VisualController.SetAnimBool(_haltHash, _shouldHalt);
        }

        /// <summary>
        /// Runs once per frame. LastBurrowDive and the grounded contact check happen even while
        /// paused. It returns false when paused, with no motion applied, and true otherwise.
        /// </summary>
        public override bool ApplyMotor()
        {
            Controller.LastBurrowDive = Time.time;
            _prevPos = transform.position;

            if (Controller.MoveState == PlayerMoveState.Grounded)
            {
                CheckForBurrowDiveBounce(Controller.GroundTracker.ActiveContact.TrackingCollider, Vector3.up);
            }

            if (TimeController.IsGamePaused())
            {
                return false;
            }

            BurrowDiveElapsedTime += Time.deltaTime;

            CalculateShouldHalt();

            // Cleared before any scoring this frame, so lock-on depends only on candidates scored
            // now.
            _bestScoreForDetectionThisRound = 0f;

            if (_shouldHalt)
            {
                ApplyHaltingMotion();
            }
            else
            {
                Controller.VisualController.UpdateExtendedTrailTime = true;
                ApplyDiveMotion();
            }

            return true;
        }

        /// <summary>
        /// Builds the fall velocity from input or the locked target, eases the horizontal part,
        /// moves the player and then checks locked motion for stalls.
        /// </summary>
        private void ApplyDiveMotion()
        {
            // Captured before lock-on overwrites _diveVelocity. Because of this, a new lock-on
            // direction snaps the vertical speed but still eases the horizontal speed in from last
            // frame.
            Vector3 diveXzVelocity = _diveVelocity.XzOnly();

            // For example, 10.63 times a full-tilt unit input times a curve value of 0.5 gives
            // about 5.3 units/s.
            _intendedHorizontalVelocity = _horizontalDiveSpeed *
                Controller.Input.WorldSpaceInput * _inputVolatilityIntoSpeedReduction.AnimCurve.Evaluate(Controller.Input.InputVolatility);

            // Adjust vertical falling speed.
            _diveVelocity.y = -_verticalDiveSpeed;

            // Stays infinite unless locked on. It is only read by the stall check, which runs only
            // when locked.
            Vector3 offsetFromTarget = Vector3.positiveInfinity;

            // Once locked, the sensor is not re-run, so BestTarget stays the target it chose
            // before lock-on.
            if (!_lockedOn)
            {
                _diveTargetingSensor.Sense(Controller.Input.WorldSpaceInput);
            }

            // Scoring the current best here makes the frame maximum at least its score, even when
            // the sensor compared nothing this frame.
            if (_diveTargetingSensor.BestTarget != null)
            {
                ScoreLandingTargetForAutoTargetDive(_diveTargetingSensor.BestTarget);
            }

            // Lock on if already locked, or if the highest score from any candidate this frame
            // reaches 0.64.
            if (_diveTargetingSensor.BestTarget != null &&
                (_lockedOn || (_bestScoreForDetectionThisRound >= _scoreRequiredToLockOn)))
            {
                if (!_lockedOn)
                {
                    _lockOnTime = Time.time;
                    _diveTargetFoxHole = _diveTargetingSensor.BestTarget.transform.GetComponentInParent<FoxHole>();
                }

                _lockedOn = true;

                // Update the velocity.
                Vector3 dest = _diveTargetingSensor.BestTarget.GetLandingPosition(transform.position);

                offsetFromTarget = dest - transform.position;
                // Fixed speed of 33 toward the landing point. For example, an offset of (0, -10,
                // 0) gives a velocity of (0, -33, 0).
                Vector3 dir = offsetFromTarget.normalized * TargetingSpeed;
                _diveVelocity = dir;
                _intendedHorizontalVelocity = dir.XzOnly();
            }
            else if (_lockedOn && _diveTargetingSensor.BestTarget == null)
            {
                // Lock-on ends only when the sensor no longer reports a target.
                _lockedOn = false;
            }

            // Frame-rate-independent smoothing. At 60 fps the factor is 1 - exp(-13.75 / 60),
            // about 0.204, so roughly 20% of the remaining gap closes each frame.
            diveXzVelocity = Vector3.Lerp(diveXzVelocity, _intendedHorizontalVelocity, 1f - Mathf.Exp(-_diveAirSharpnessLow * Time.deltaTime));
            _diveVelocity.x = diveXzVelocity.x;
            _diveVelocity.z = diveXzVelocity.z;

            Controller.SetVelocity(_diveVelocity);
            Controller.SetTargetXZVelocity(_intendedHorizontalVelocity);

            ApplyVisualPitch();

            //Track Player Position
            Controller.MovePosition(Controller.Position + Controller.LocalVelocity * Time.deltaTime);
            // Keeps Velocity in step with the motion just applied.
            Controller.Velocity = Controller.LocalVelocity;

            if (_lockedOn)
            {
                CheckIfTargetLockedMotionIsStuck(offsetFromTarget);
            }
        }

        /// <summary>
        /// A stall is when the target offset is under about 0.03 units or the player moved under
        /// 0.01 this frame. After the 0.1 s grace, it raycasts 1 unit along the dive velocity.
        /// Bounce platforms hit get an upward collision event, and the first dive-enterable fox
        /// hole is entered. Otherwise the locked target's fox hole is entered if it allows it. If
        /// neither applies, the dive ends without a bounce.
        /// </summary>
        private void CheckIfTargetLockedMotionIsStuck(Vector3 offsetFromTarget)
        {
            // If going this velocity has no resulting change in distance, the player is going nowhere.
            if (Mathf.Abs(offsetFromTarget.sqrMagnitude) < 0.001f ||
                Vector3.Distance(transform.position, _prevPos) < 0.01f)
            {
                if (Time.time - _lockOnTime > _lockOnMinDuration)
                {
                    int numHits = UnityEngine.Physics.RaycastNonAlloc(new Ray(transform.position, _diveVelocity),
                        _stuckRays, _stuckRayLength, Controller.DefaultLayerMask);

                    for (int i = 0; i < numHits; i++)
                    {
                        if (_stuckRays[i].transform == null)
                        {
                            continue;
                        }

                        // we may have hit a death volume or other bad object that dove
                        //  may get stuck on
                        PlatformBounce bounce = _stuckRays[i].transform.GetComponentInParent<PlatformBounce>();

                        if (bounce != null)
                        {
                            CollisionInteractionEvent e = new CollisionInteractionEvent(this,
                                _stuckRays[i].collider, Vector3.up);
                            bounce.SendEvent(e);
                        }
                        FoxHole foxHole = _stuckRays[i].transform.GetComponentInParent<FoxHole>();
                        if (foxHole != null && foxHole.CanBeEntered && !foxHole.OnlyTriggersOnJump &&
                            !foxHole.PreventDiveEntry)
                        {
                            foxHole.DoEnter();
                            // Entering a fox hole ends handling, so later hits and the fallback
                            // are skipped.
                            return;
                        }
                    }

                    if (_diveTargetingSensor.BestTarget != null &&
                        _diveTargetFoxHole != null && _diveTargetFoxHole.CanBeEntered && !_diveTargetFoxHole.OnlyTriggersOnJump &&
                        !_diveTargetFoxHole.PreventDiveEntry)
                    {
                        _diveTargetFoxHole.DoEnter();
                        return;
                    }

                    // shouldBounce defaults to false, so this only limits fall speed and returns
                    // to the default state.
                    EndBurrowDive(Vector3.up);
                }
            }
        }

        /// <summary>
        /// Pitch is the angle between velocity and its horizontal part, mapped from 0–90 degrees to
        /// 0–1. For example, (10.63, -14.5, 0) is about 53.8 degrees, giving 0.6.
        /// </summary>
        private void ApplyVisualPitch()
        {
            float pitch = Vector3.Angle(_diveVelocity, _diveVelocity.XzOnly());
            float p = pitch / 90f;

            Controller.VisualController.SetAnimFloat(_pitchHash, p, _pitchAnimDampTime, Time.deltaTime);
        }

        /// <summary>
        /// During the halt, horizontal speed moves toward 4 times the input while the player rises.
        /// Meanwhile _diveVelocity turns toward the input-driven dive path, so the fall phase
        /// starts already aimed.
        /// </summary>
        private void ApplyHaltingMotion()
        {
            // Apply the halted overall horizontal velocity.
            Vector3 currentVelocity = Controller.LocalVelocity;
            currentVelocity.y = 0;

            Vector3 intendedVelocity = _burrowDiveHaltSpeed * Controller.Input.WorldSpaceInput;
            // MoveTowards treats the third argument as a distance in units. At 60 fps that is
            // about 0.713 units/s of change per frame.
            _haltVelocity = Vector3.MoveTowards(
                currentVelocity, intendedVelocity, 1f - Mathf.Exp(-_haltAirSharpness * Time.deltaTime));

            // Apply the velocity falling into the table FX.
            _haltVelocity.y = _initialHaltRisingSpeed * Mathf.Clamp01(
                (_haltDuration - BurrowDiveElapsedTime) / Mathf.Max(_haltDuration, 0.001f));

            Controller.SetVelocity(_haltVelocity);

            // Track Player Position
            Controller.MovePosition(Controller.Position + Controller.LocalVelocity * Time.deltaTime);

            // Set up the Downwards dive path, change diveVelocityDirection after we get to initialHaltRisingSpeed
            float angleChangeSpeed = Time.deltaTime * _haltDirectionChangeSpeed * (1f / Mathf.Max(_haltDuration, 0.001f));
            // The same input-scaled horizontal speed plus full fall speed that ApplyDiveMotion
            // uses as its starting point.
            Vector3 diveDir = Controller.Input.WorldSpaceInput * _horizontalDiveSpeed + (Vector3.down * _verticalDiveSpeed);
            _diveVelocity = Vector3.Slerp(_diveVelocity, diveDir, angleChangeSpeed);
            ApplyVisualPitch();

            Controller.Velocity = Controller.LocalVelocity;

            Controller.SetTargetVelocity(intendedVelocity);
            Controller.VisualController.SetLookForward(_diveVelocity.XzOnly());
            // Includes the upward component set above, not only horizontal speed.
            Controller.DiveInitialForward = _haltVelocity;
        }

        /// <summary>
        /// Input is read directly inside the motion methods each frame.
        /// </summary>
        public override void EvaluateInput()
        {

        }

        /// <summary>
        /// A jump during the dive cancels it back to the default controller state.
        /// </summary>
        private void OnJumpEvent(PlayerControllerJumpEvent e)
        {
            if (Controller.IsBurrowDiving)
            {
                Controller.SetDesiredControllerState(PlayerControllerState.Default);
            }
        }

        public override void HandleContact(Collider hitCollider, Vector3 point, Vector3 normal, Vector3 moveDirection)
        {
            // collision location can mean NaN velocities if we collide too early, so we no longer use it in calculating
            // bounce magnitude
            CheckForBurrowDiveBounce(hitCollider, normal);
        }

        /// <summary>
        /// Leaving the dive on damage also moves the player to the PlayerPhased layer for the
        /// invulnerable duration. It plays a hurt effect on unscaled time and a hurt voice, and
        /// blinks unless health is still at max.
        /// </summary>
        private void OnDamageTaken(HealthStateChangeEvent e)
        {
            Controller.SetDesiredControllerState(PlayerControllerState.Default);
            TemporaryLayerToggle.ApplyToObject(gameObject, LayerMask.NameToLayer("PlayerPhased"),
                e.InvulnerableDuration, 1 << LayerMask.NameToLayer("Player"));

            GameObject effect = EffectUtil.PlayEffectAt(gameObject.transform, "Player/DamageTaken",
                transform.position + Vector3.up, true, true);

            effect.AddComponent<UnscaledTimeParticleSystem>();
            PlayfulAudio.PostEventAt("Vox_Hurt", transform.position);

            if (e.NewState != Controller.Health.MaxHealth)
            {
                Controller.VisualController.StartDamageBlink(HelperFunctions.BlinkRate.Medium);
            }
        }

        /// <summary>
        /// With shouldBounce it bounces along bounceDir. Otherwise, if vertical speed is below
        /// MinimumFallSpeed, it is raised to that value. It always resets forward and requests the
        /// default state.
        /// </summary>
        private void EndBurrowDive(Vector3 bounceDir, bool shouldBounce = false)
        {
            if (Controller.IsBurrowDiving)
            {
                if (shouldBounce)
                {
                    Controller.BurrowDiveBounce(bounceDir, true);
                    Controller.GroundTracker.ActiveBurrowSurfaceModifier = null;
                }
                else if (Controller.Velocity.y < Controller.MinimumFallSpeed)
                {
                    Vector3 bv = Controller.Velocity;
                    bv.y = Controller.MinimumFallSpeed;
                    Controller.SetTargetVelocity(bv);
                    Controller.SetVelocity(bv);
                }
            }

            // Clears the burrow surface modifier unless the player went on into a burrow.
            if (!Controller.IsBurrowing)
            {
                Controller.GroundTracker.ActiveBurrowSurfaceModifier = null;
            }

            Controller.ResetForward();
            Controller.SetDesiredControllerState(PlayerControllerState.Default);
        }

        /// <summary>
        /// Called for every ground or move contact while diving. Each relevant component is found
        /// by searching up from the collider, and several of them can act on one contact.
        /// </summary>
        public void CheckForBurrowDiveBounce(Collider collider, Vector3 normal)
        {
            if (!Controller.IsBurrowDiving) 
            { 
                return; 
            }

            BurrowInteractable burrowInteractable = HelperFunctions.FindComponentUpwards<BurrowInteractable>(collider);
            NPCElement npc = HelperFunctions.FindComponentUpwards<NPCElement>(collider);
            SurfaceModifier surfaceModifier = HelperFunctions.FindComponentUpwards<SurfaceModifier>(collider);
            PlatformBounce bounce = HelperFunctions.FindComponentUpwards<PlatformBounce>(collider);
            FunBalloon funBalloon = HelperFunctions.FindComponentUpwards<FunBalloon>(collider);
            FoxHole foxHole = HelperFunctions.FindComponentUpwards<FoxHole>(collider);

            // True when there is no fox hole or the one found cannot be dive-entered.
            bool foxHoleShouldBounce = foxHole == null || (foxHole != null &&
                (foxHole.OnlyTriggersOnJump || !foxHole.CanBeEntered || foxHole.PreventDiveEntry));

            // Set only for contacts with nothing special: not burrowable, and no NPC, burrow
            // interactable, bounce platform, balloon or enterable fox hole.
            bool shouldEndDive = false;
            bool isBurrowable = surfaceModifier != null && surfaceModifier.IsBurrowable();

            if (isBurrowable)
            {
                Controller.Collider.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.BeginBurrow));
            }
            // NPC's always cause a bounce, and pass event to the NPC.
            else if (!isBurrowable && npc == null && burrowInteractable == null &&
                bounce == null && funBalloon == null && foxHoleShouldBounce)
            {
                shouldEndDive = true;
            }

            if (npc != null)
            {
                // The bounce speed comes from CalculateJumpSpeed(3f), and the jump type is
                // CreatureBounce.
                Controller.Events.SendEvent(new BounceInteractionEvent(this,
                    Vector3.up * PlayerController.CalculateJumpSpeed(3f), false, PlayerJumpType.CreatureBounce));
            }

            if (burrowInteractable != null)
            {
                burrowInteractable.TryBurrowDiveInteract(Controller);
            }

            if (bounce != null)
            {
                CollisionInteractionEvent e = new CollisionInteractionEvent(this, collider, normal);
                collider.transform.SendEvent(e);
                // Bounce platforms consume the contact, so fox hole entry and the wall or slide
                // bounce below are skipped.
                return;
            }

            if (foxHole != null && foxHole.CanBeEntered && !foxHole.OnlyTriggersOnJump
                && !foxHole.PreventDiveEntry)
            {
                foxHole.DoEnter();
            }

            // Steep contacts bounce along the normal. Objects whose record type ID matches the
            // crate string, ignoring case, do not bounce here.
            if (normal.y < _contactYNormalForDiveBounce)
            {
                // We really should be using an interface for this instead of coding special rules against a specific
                //  object.
                RecordRootComponent recordRoot = HelperFunctions.FindFirstComponentsUpwards<RecordRootComponent>(collider, 1);

                // doing this so the shockwave is still allowed to trigger
                // see: LLA-3228
                if (recordRoot == null || 
                    string.Compare(recordRoot.ObjectTypeID, "wooden_crate", System.StringComparison.OrdinalIgnoreCase) != 0)
                {
                    Controller.BurrowDiveBounce(normal);
                }
            }
            else if (shouldEndDive)
            {
                // If we hit a flat platform, go further to try a shockwave slide if possible,
                // as long as we aren't in the middle of an earthworm burrow.
                bool didSlide = !isBurrowable && Controller.GetXZVelocity().sqrMagnitude > _minLateralSpeedForSlide
                    && Controller.SetDesiredControllerState(PlayerControllerState.Sliding);

                if (!didSlide)
                {
                    Controller.BurrowDiveBounce(Vector3.up);
                }
            }
        }

        /// <summary>
        /// Both candidates are rescored on every comparison, so each call also raises the frame's
        /// best score. Ties keep the current best.
        /// </summary>
        public bool IsBestDiveAutoTarget(LandingTarget toCheck, LandingTarget currentBest)
        {
            float scoreToCheck = ScoreLandingTargetForAutoTargetDive(toCheck);
            float currentBestScore = ScoreLandingTargetForAutoTargetDive(currentBest);

            return scoreToCheck > currentBestScore;
        }

        /// <summary>
        /// Scores from 0 to 1. It uses 0.75 times how close the landing point lies to the current
        /// dive ray, reduced when the landing point sits well above a straight dive toward it. It
        /// adds 0.25 times how well steering points at it. For example, a target 10 units away and
        /// 2 off the ray gets a tolerance of min(15, 8) = 8 and a trajectory score of 1 - 2/8 =
        /// 0.75. With full steering alignment the total is 0.5625 + 0.25 = 0.8125, which locks on.
        /// </summary>
        private float ScoreLandingTargetForAutoTargetDive(LandingTarget toCheck)
        {

            Vector3 nearestPointToPlayerOnDiveCurrently =
                MathUtility.GetNearestPointOnRay(transform.position, _diveVelocity, toCheck.transform.position);

            Vector3 targetPos = toCheck.GetLandingPosition(nearestPointToPlayerOnDiveCurrently);

            // Recomputed against the actual landing position, since it can differ from the
            // target's transform.
            nearestPointToPlayerOnDiveCurrently =
                MathUtility.GetNearestPointOnRay(transform.position, _diveVelocity, targetPos);

            // farther from the intended trajectory does make it less likely to be the "best target",
            // though the motor uses intention in trajectory so it won't have full scoring weight
            float distanceFromTargetToLine = Vector3.Distance(targetPos, nearestPointToPlayerOnDiveCurrently);

            float maxDistForScore = Mathf.Min(_targetOffsetToMaxDistanceForScore *
                Vector3.Distance(targetPos, transform.position), _globalMaxDistFromTrajectoryForScore);

            float scoreFromDistanceFromTargetToDiveTrajectory = 1f -
                (Mathf.Min(distanceFromTargetToLine, maxDistForScore) / maxDistForScore);

            Vector3 playerToTargetVector = targetPos - transform.position;

            // figure out if the target would be hugely out of the way horizontally vs going straight down
            Vector3 trajectoryToTarget = (playerToTargetVector.XzOnly() * _horizontalDiveSpeed) + (Vector3.down * _verticalDiveSpeed);
            Vector3 intersection = MathUtility.GetNearestPointOnRay(transform.position, trajectoryToTarget, targetPos);

            Vector3 intersectionPos = toCheck.GetLandingPosition(intersection);

            // the player can still hit the target in weird ways, so scaled contribution from that
            float yOffsetFromIntersection = (intersectionPos - intersection).y;
            if (yOffsetFromIntersection > (_unitsAboveTrajectoryWithoutPenalty))
            {
                yOffsetFromIntersection = Mathf.Clamp(yOffsetFromIntersection,
                    _unitsAboveTrajectoryWithoutPenalty, _unitsAboveTrajectoryFullPenalty);

                // For example, a landing point 2.5 units above the intersection gives 1 - 1.5 / 3
                // = 0.5.
                float penaltyMultiplier = 1f -
                    (yOffsetFromIntersection - (_unitsAboveTrajectoryWithoutPenalty)) / 3f;

                scoreFromDistanceFromTargetToDiveTrajectory *= penaltyMultiplier;
            }

            // the player can dive better than this but this helps detect somewhat unreasonable diving
            Vector3 trajectoryToCheck = _intendedHorizontalVelocity + (Vector3.down * _verticalDiveSpeed);

            // With under 1 unit/s of intended horizontal speed, facing direction stands in for
            // steering.
            Vector3 dirForTargetScoring = trajectoryToCheck.XzOnly().magnitude < 1f ?
                transform.forward : trajectoryToCheck.XzOnly();

            float scoreFromSteerDirection = Mathf.Clamp01(Vector3.Dot(dirForTargetScoring.XzOnly().normalized,
                playerToTargetVector.XzOnly().normalized));

            // if the player doesn't have enough speed or intent, use a safe value under these assumptions
            if (trajectoryToCheck.XzOnly().magnitude < 1f)
            {
                // if the player doesn't have enough intended direction, but the target immediately underneath
                if (playerToTargetVector.XzOnly().sqrMagnitude < 1f)
                {
                    scoreFromSteerDirection = 1f;
                }
            }

            float totalScore = (scoreFromDistanceFromTargetToDiveTrajectory * _trajectoryWeight) +
                (scoreFromSteerDirection * _intentionDotWeight);

            _bestScoreForDetectionThisRound = Mathf.Max(_bestScoreForDetectionThisRound, totalScore);

            return totalScore;
        }
    }
}
