/*
 * Carries the player along a spline track in a mine cart. Track progress is a parameter from 0 to
 * 1 that grows by Speed / Length per second. When the cart jumps, leaves a steep section or runs
 * past the end, it switches to an off-track state with its own velocity and gravity, then
 * reattaches when it comes back down to the spline. Track events raised elsewhere let a falling
 * cart land on the same or another track. AttachPlayer and DetachPlayer swap the controller's
 * collider and ground tracker with the cart's for the whole ride. Burrow input while airborne
 * starts a stomp that triples gravity and sends an event on landing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.MineCartSystem;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Localization;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{
    public class PlayerMineCartMotor : PlayerMotor
    {
        [Tooltip("Speed in game units per second")]
        public float Speed = 1;

        public MineCart Cart;
        public float   JumpHeightNormal = 3.5f;
        public float   JumpHeightBounce = 4.5f;

        private string _playerMineCartJumpAnimTrigger = "JumpMinecart";
        private float _mineCartStompCooldown = 0.3f;

        [Tooltip("[.5, .99] If player is in air, and track is rising / dipping, detach speed from spline")]
        [SerializeField]
        private float _trackNormalDetachmentThreshhold = 0.8f;

        public string ActivateSound = "Vox_Land";
        public string DeactivateSound = "Vox_BalloonRide";
        /// <summary>
        /// True while the cart moves by _offTrackVelocity instead of sitting on the spline; this
        /// includes both jumps and the time before any track is found.
        /// </summary>
        private bool _offTracks;
        private bool _wasJumping;
        
        private Vector3 _offTrackVelocity;
        private Vector3 _normalizedSplineVelocity;
        private Vector3 _previousSplinePosition;
        private float _passedTime;
        private Spline _track;
        private GroundCollisionTracker _originalGroundCollisionTracker;
        private CapsuleCollider _originalBodyCollider;
        private PlayerVisualController _attachedVisual;
        private bool _destroying;
        private bool _isMineCartStomping;
        /// <summary>
        /// The source of the last damage, kept for one second so a bounce off that same object is
        /// ignored.
        /// </summary>
        private GameObject _damagingObject;
        private bool resetPreviousPosition;
        private float _lastMineCartStompTime;
        private bool _isStompReleased;

        /// <summary>
        /// Replaces the base feedback, so riding the cart gives no phasing or freeze, only effect
        /// and sound.
        /// </summary>
        public override void TakeDamage(HealthStateChangeEvent e)
        {
            
            var damageEffect = EffectUtil.PlayEffectAt(gameObject.transform, "Player/DamageTaken",
                transform.position + new Vector3(0, 1, 0), true);
            PlayfulAudio.PostEventAt("Vox_Hurt", transform.position);
            damageEffect.AddComponent<UnscaledTimeParticleSystem>();
            _damagingObject = e.DamageInteractionEvent.SourceObject;
            StartCoroutine(ReenableEnemyBounce());
        }

        IEnumerator ReenableEnemyBounce()
        {
            yield return new WaitForSeconds(1);
            _damagingObject = null;
        }

        public override bool GetBestTargetingPosition(out Vector3 targetPosition)
        {
            targetPosition = GetFuturePosition(Time.deltaTime);
            return true;
        }


        /// <summary>
        /// Adds the step for deltaTime to the current parameter and clamps it at 1. Past the end
        /// while the cart is being dismissed, the current position is returned instead.
        /// </summary>
        public Vector3 GetFuturePosition(float deltaTime)
        {
            if (_track == null)
                return transform.position;
            float futurePassedTime = _passedTime + GetPassedTime(deltaTime);
            if (futurePassedTime > 1)
            {
                if (_destroying)
                {
                    return transform.position;
                }
                futurePassedTime = 1f;
            }
            float trackOffset = _track.GetCustomValueOnSpline(futurePassedTime);
            // The spline's custom value shifts the point along -right by half its size; a value of
            // 2 gives a point 1 unit to the left.
            return _track.GetPositionOnSpline(futurePassedTime) - transform.right * (trackOffset * .5f);
        }
        
        public override bool UseGravityOverride()
        {
            return true;
        }
        
        public override void OnMotorEnabled()
        {
            gameObject.layer = LayerMask.NameToLayer("Player");
            Events.RegisterEventHandler<MineCartTrackEvent>(OnTrackEvent);
            // Starts off the track and falling, so the first track event with _offTrackVelocity.y
            // < 0 places the cart on a spline.
            _offTracks = true;
            _offTrackVelocity = UnityEngine.Physics.gravity;
            AttachPlayer(Controller);
            PlayfulAudio.PostEventAttached(ActivateSound, transform);
            Cart.SetAnimSpeed(1);
            ObjectShake.DoShake(1);
            _destroying = false;
			Controller.SetCanSquishEnemies(true);
        }

        public override void OnMotorDisabled()
        {
            Controller.SetCanSquishEnemies(false);
        }

        public override void EvaluateInput()
        {
			// Stomp cooldown counts from the last stomp landing, set in ReattachToTrack; a landing
			// at t = 10 allows the next stomp after t = 10.3.
			bool isMineCartStompCooldownElapsed = Time.time > this._lastMineCartStompTime + _mineCartStompCooldown;
            bool isPressingBurrow = Controller.Input.BurrowPressed;
            bool isInTheAir = !Cart.GroundTracker.OnAnyGround;
            bool isCurrentlyStomping = _isMineCartStomping;
            bool shouldRestartStomp = isMineCartStompCooldownElapsed && _isStompReleased;

            // _isStompReleased must be set by a frame with burrow up first, so holding burrow
            // cannot chain stomps.
            if (isPressingBurrow && isInTheAir && !isCurrentlyStomping && shouldRestartStomp)
            {
                _isMineCartStomping = true;
                _isStompReleased = false;
            }
            else if (!Controller.Input.BurrowPressed && !_isStompReleased)
            {
                _isStompReleased = true;
            }
        }

        void SwitchTrackTo(Spline newTrack, float passedTime)
        {
            _track = newTrack;
            _passedTime = passedTime;
            resetPreviousPosition = true;
            ReattachToTrack();
        }

        void ReattachToTrack()
        {
            _wasJumping = false;
            _offTracks = false;
            _offTrackVelocity = Vector3.zero;
            // A stomp landing plays an impact effect, shakes the camera outside VR mode and raises
            // a track event flagged true.
            if (_isMineCartStomping)
            {
                EffectUtil.PlayEffect(this, "Enemy/Mob_Death");
                if (!GameConfiguration.InVrCameraMode())
                {
                    CameraManager.Instance.SetCameraShake();
                }
                
                if (_track != null)
                {
                    _track.SendEvent(new MineCartTrackEvent(this, _track.GetComponent<MineCartTrack>(), true));
                    
                    _lastMineCartStompTime = Time.time;
                }
            }

            // Cleared on every reattach, so gravity goes back to normal after any landing.
            _isMineCartStomping = false;
        }

        void OnTrackEvent(MineCartTrackEvent e)
        {
            if (_destroying)
                return;

            var newTrack = e.Track.FindComponentInChildren<Spline>();
            if (newTrack == null)
                return;
            // The same track coming back under an airborne cart resumes at the current parameter.
            if (_track != null && newTrack.Equals(_track) && _offTracks)
            {
                //Reattach to track when it comes back around.
                ReattachToTrack();
            }
            else if (_track != newTrack && _offTracks && _offTrackVelocity.y < 0)
            {
                float closettPoint = 0;
                closettPoint = newTrack.GetClosestPointParam(transform.position, 5);
                SwitchTrackTo(newTrack, closettPoint);
            }
        }

        float GetPassedTime(float deltaTime)
        {
            // Converts distance into the 0–1 parameter: Speed 10, Length 50 and dt 0.02 give
            // 0.004.
            return (deltaTime * Speed  )/ _track.Length;
        }

        void Jump(float height)
        {
            var jumpVel = Unity.Physics.Ballistics.CalculateVerticalSpeed(height, -UnityEngine.Physics.gravity.y);
            //If we're going upwards, jump faster.
            if (_normalizedSplineVelocity.y > 0)
            {
                jumpVel += _normalizedSplineVelocity.y * Speed;
            }
            _offTrackVelocity.y = jumpVel;
            // Animation triggers fire only for a jump from the ground, not for a bounce in the
            // air.
            if (Cart.GroundTracker.OnAnyGround)
            {
                Cart.SetJumpTrigger();
                Controller.VisualController.Animator.SetTrigger(_playerMineCartJumpAnimTrigger);
            }
            _offTracks = true;
            _wasJumping = true;
            Controller.SetJumpProjection();
        }

        void AttachPlayer(PlayerController pce)
        {
            Controller = pce;
            _attachedVisual = pce.GetComponent<PlayerVisualController>();
            _attachedVisual.ResetAllTriggers();
            Controller.Velocity = Vector3.zero;
            Controller.SetTargetXZVelocity(Vector3.zero);
            // The player is snapped to the rider point before the cart is parented to it at zero
            // offset, so the cart stays where it was.
            Controller.transform.position = Cart.RiderAttachPoint.transform.position;
            Cart.transform.parent = Controller.transform;
            Cart.transform.localRotation = Quaternion.identity;
            Cart.transform.localPosition = Vector3.zero;
            Controller.AddPositionLock(this);
            Cart.GroundCollider.gameObject.SetActive(true);
            // The originals are stored before the cart's collider and tracker replace them;
            // DetachPlayer restores them.
            _originalGroundCollisionTracker = Controller.GroundTracker;
            _originalBodyCollider = Controller.BodyCollider;
            Controller.BodyCollider = Cart.GroundCollider;
            Controller.GroundTracker = Cart.GroundTracker;
        }

        void DetachPlayer()
        {
            if (Controller == null)
                return;
            PlayerController.Instance.GroundTracker = _originalGroundCollisionTracker;
            PlayerController.Instance.BodyCollider = _originalBodyCollider;
            Cart.PlayerJumped = true;
            Controller.SetDesiredControllerState(PlayerControllerState.Default);
            // Input is disabled during the forced launch and turned back on 0.3 s later.
            Controller.Input.InputEnabled = false;
            Cart.transform.parent = null;
            PlayerController.Instance.RemovePositionLock(this);
            // The launch follows the last spline direction plus 15 units along the player's up.
            PlayerController.Instance.ForceJumpWithVelocity(_normalizedSplineVelocity + Controller.transform.up * 15f, PlayerJumpType.ForcedJump);
            Cart.Disembark();
            this.DelayAction(() =>
            {
                Controller.Input.InputEnabled = true;
            }, 0.3f);
        }

        public override bool ApplyMotor()
        {
            if (_destroying)
                return true;
            bool track_completed = false;
            Vector3 newPos = Vector3.zero;
            Vector3 targetPos = Vector3.zero;
            // While airborne over a track, a steep normal such as dot 0.7 against 0.8 drops the
            // spline, and the airborne motion below takes over.
            if (_track != null && _offTracks)
            {
                float dot = Vector3.Dot(_track.GetNormalToSpline(_passedTime), Vector3.up);
                if (dot < _trackNormalDetachmentThreshhold)
                {
                    AbandonTrack();
                }
            }
            if (_track != null )
            {
                Vector3 c = _track.GetPositionOnSpline(_passedTime);
                _passedTime += GetPassedTime(Time.deltaTime);
                targetPos = _track.GetPositionOnSpline(_passedTime);
                // Past 1 the direction is not updated, so AbandonTrack keeps the last valid
                // heading.
                track_completed = _passedTime > 1f;
                if (!track_completed)
                {
                    _normalizedSplineVelocity = (targetPos - c).normalized;
                }
                // Tracks flagged ExitCartWhenTrackEnds dismiss the ride here, and later calls
                // return at once while _destroying is set.
                if (track_completed && _track.GetComponent<MineCartTrack>().ExitCartWhenTrackEnds)
                {
                    _destroying = true;
                    PlayfulAudio.PostEventAt(DeactivateSound, transform.position);
                    DetachPlayer();
                    Cart.transform.parent = null;
                    _track = null;
                    return true;
                }
                if (!track_completed)
                {
                    var localXRot = transform.localEulerAngles.x;
                    transform.rotation = _track.GetOrientationOnSpline(_passedTime);
                    // Airborne, the cart keeps its own pitch instead of following slopes below it.
                    if (_offTracks) 
                    {
                        transform.localEulerAngles = new Vector3(localXRot, transform.localEulerAngles.y, transform.localEulerAngles.z);
                    }
                    newPos = targetPos;
                    // Airborne, only XZ follows the spline; height comes from the ballistic step
                    // below.
                    if (_offTracks)
                        newPos.y = transform.position.y;
                }
            }
            // Reaching the end of a track with no exit flag turns the cart into a free projectile.
            if (track_completed && _track != null)
            {
                AbandonTrack();
            } 
			else if (!_offTracks && Controller.Input.JumpDown && !_destroying)
            {
                Jump(JumpHeightNormal);
            }
            if (_track != null)
            {
                // After a jump this frame the cart still snaps to the spline first, and the
                // ballistic step then lifts it.
                transform.position = newPos;
                _attachedVisual.SetLookForward(transform.forward);
            }
            if (_track == null)
            {
                _offTracks = true;
            }
            if (_offTracks)
            {
                float stompMultiplier = _isMineCartStomping ? 3 : 1;
                _offTrackVelocity.y += stompMultiplier * UnityEngine.Physics.gravity.y * Time.deltaTime;
                transform.position += _offTrackVelocity * Time.deltaTime;
                if (_track != null)
                {
                    // Reattaches once the cart is within 0.01 above the spline or below it. A jump
                    // at 8 with dt 0.02 first rises about 0.16, so it does not land at once.
                    if (transform.position.y - targetPos.y < .01f)
                    {
                        ReattachToTrack();
                    }
                }
            }
            // Counts as grounded on real ground or while riding the spline.
            Cart.SetAnimGrounded(Cart.GroundTracker.OnAnyGround || (_track != null && !_offTracks));
            return true;
        }

        void AbandonTrack()
        {
            _offTrackVelocity.x = _normalizedSplineVelocity.x * Speed;
            _offTrackVelocity.z = _normalizedSplineVelocity.z * Speed;
            // The slope speed is added only when leaving a ridden track; an airborne cart keeps
            // its own vertical speed.
            if (!_offTracks)
            {
                _offTrackVelocity.y += _normalizedSplineVelocity.y * Speed;
            }
            _offTracks = true;
            _track = null;
        }

        public override bool OnBounceInteraction(BounceInteractionEvent e)
        {
            // Bounces from the object that dealt damage in the last second are ignored but still
            // reported as handled.
            if ((_damagingObject == null || !e.SourceObject.GetInstanceID().Equals(_damagingObject.GetInstanceID())))
            {
                e.Accept();
                Jump(JumpHeightBounce);
            }
            return true;
        }
    }
}
