/*
 * Makes a child visual spin and hop when a swipe or burrow interaction hits it, and can post a hit
 * sound. Start picks the first child found among Visual, VisualAnchor and Body, chooses its spin
 * axis and registers the hit handlers. ReactToHit accepts the event, adds spin and launches a
 * bounce. Update decays the spin and steps a gravity bounce each frame. Update disables the
 * component once both have settled, so ReactToHit turns it back on.
 */
using Playful.Events;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Audio;
using Playful.Unity.Physics;
using UnityEngine;

namespace Playful.SuperLucky.Animators
{
    public class PassiveWildlifeAnimator : Element
    {
        private const float SpinLerpSpeed = 4.0F;
        private const float SpinMoveSpeed = 180.0F;
        private const float SpinPerSwipe = 720.0F;
        private const float SwipeUpwardsHeight = 1.0F;
        private const float BounceGravity = 20.0F;
        private const float BounceRatio = 0.5F;
        private const float BounceSpeedToStop = 0.5F;
        private const float MaxYPositionToSwipe = 0.5F;

        private bool _canBounce = true;
        private bool _canSpin = true;

        private Transform _toSpin;
        private Quaternion _initialLocalRotation;
        private float _currentSpin;

        private float _currentUpVelocity;
        private Vector3 _initialLocalPosition;

        private bool _isBouncing;
        private bool _isSpinning;

        private int _spinAxis;
        private int _bounceAxis;

        private Vector3 _spinVector;
        private string _hitSoundName;

        /// <summary>
        /// With both flags false and no sound name, hits are ignored and the events are left
        /// unaccepted.
        /// </summary>
        public void Configure(bool canBounce, bool canSpin, string hitSoundName = null)
        {
            _canBounce = canBounce;
            _canSpin = canSpin;
            _hitSoundName = hitSoundName;
        }

        private void Start()
        {
            // Find the block to spin relative to ourselves
            _toSpin = transform.Find("Visual");
            if (_toSpin == null)
            {
                _toSpin = transform.Find("VisualAnchor");
            }

            if (_toSpin == null)
            {
                _toSpin = transform.Find("Body");
            }

            // With no such child there is nothing to animate, so the component stays off and
            // registers no handlers.
            if (_toSpin == null)
            {
                enabled = false;
                return;
            }

            // Compares how closely the child's up and forward line up with our up. If forward is
            // closer, as in a model lying on its back (forward·up 1, up·up 0), spin runs about
            // local Z (index 2); otherwise it runs about local Y (index 1).
            Vector3 up = transform.up;
            float horizontalOffset = Vector3.Dot(_toSpin.up, up);
            float verticalOffset = Vector3.Dot(_toSpin.forward, up);
            if (verticalOffset > horizontalOffset)
            {
                _spinAxis = 2;
            }
            else
            {
                _spinAxis = 1;
            }
            // The bounce always moves the Y component of the child's local position.
            _bounceAxis = 1;

            // Setup the rotation and the position offset
            _initialLocalRotation = _toSpin.localRotation;
            _initialLocalPosition = _toSpin.localPosition;

            // If the node rotates and has a rigidbody, then assign the rigidbody collider
            if (_toSpin.GetComponent<Rigidbody>() != null)
            {
                _toSpin.RegisterEventHandler<SwipeInteractionEvent>(OnSwipe, true);
                _toSpin.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteraction, true);
            }
            else
            {
                Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipe);
                Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteraction);
            }

            // _spinVector starts at zero, so this makes it the unit axis, e.g. (0, 0, 1) for index
            // 2.
            _spinVector[_spinAxis] = 1.0F;
        }

        private void OnSwipe(SwipeInteractionEvent e)
        {
            ReactToHit(e);
        }

        private void OnBurrowInteraction(BurrowInteractionEvent e)
        {
            ReactToHit(e);
        }

        private void ReactToHit(InteractionEvent e)
        {
            // Returning before Accept leaves the event for other handlers when there is no
            // reaction configured.
            if (!_canSpin && !_canBounce && string.IsNullOrEmpty(_hitSoundName))
            {
                return;
            }

            e.Accept();

            enabled = true;
            if (_canSpin)
            {
                _isSpinning = true;
                // Spin adds up, so a second swipe before settling piles another 720 degrees onto
                // what is left.
                _currentSpin += SpinPerSwipe;
            }

            if (_canBounce)
            {
                // A new launch only happens when not bouncing or while the child is within
                // BounceRatio (0.5) above rest, so a hit near the top of a hop does not relaunch
                // it.
                if (!_isBouncing || _toSpin.localPosition[_bounceAxis] < _initialLocalPosition[_bounceAxis] + BounceRatio)
                {
                    _isBouncing = true;
                    _currentUpVelocity = Ballistics.CalculateVerticalSpeed(SwipeUpwardsHeight, BounceGravity);
                }
            }

            if (!string.IsNullOrEmpty(_hitSoundName))
            {
                PlayfulAudioObject audioObject;
                PlayfulAudio.PostEventAttached(_hitSoundName, transform, out audioObject);
            }
        }

        private void Update()
        {
            // Verify state
            if (_toSpin == null)
            {
                enabled = false;
                return;
            }

            // Lerp the rotation downward
            if (_isSpinning)
            {
                // Two-stage decay: Lerp shrinks large spins fast and MoveTowards makes sure zero
                // is reached. From 720 at a frame time of 0.02, Lerp gives 662.4, then minus 3.6
                // gives 658.8.
                _currentSpin = Mathf.Lerp(_currentSpin, 0.0F, SpinLerpSpeed * Time.deltaTime);
                _currentSpin = Mathf.MoveTowards(_currentSpin, 0.0F, SpinMoveSpeed * Time.deltaTime);

                _toSpin.localRotation = _initialLocalRotation * Quaternion.AngleAxis(_currentSpin, _spinVector);

                // Snapping back to the stored rotation removes any leftover angle once the spin is
                // done.
                if (_currentSpin <= 0.0F)
                {
                    _isSpinning = false;
                    _toSpin.localRotation = _initialLocalRotation;
                }
            }

            // To make an upset looking bounce just apply velocity and use a gravity calculation to
            // make things bounce properly
            if (_isBouncing)
            {
                Vector3 localPosition = _toSpin.localPosition;
                // Velocity is updated before position each frame, a simple Euler step under
                // BounceGravity.
                _currentUpVelocity -= BounceGravity * Time.deltaTime;
                float newY = localPosition[_bounceAxis];
                newY += _currentUpVelocity * Time.deltaTime;

                // On reaching rest while falling, the speed is reflected at half strength. Landing
                // at -4 sends it back up at 2; landing at -0.8 gives 0.4, below 0.5, so the bounce
                // ends and the whole position snaps to rest.
                if (newY <= _initialLocalPosition[_bounceAxis] && _currentUpVelocity < 0.0F)
                {
                    _currentUpVelocity = -_currentUpVelocity * BounceRatio;
                    if (_currentUpVelocity < BounceSpeedToStop)
                    {
                        _currentUpVelocity = 0.0F;
                        _isBouncing = false;
                        localPosition = _initialLocalPosition;
                    }
                    else
                    {
                        // Clamping to the rest height keeps the child from sinking below it while
                        // it rebounds.
                        localPosition[_bounceAxis] = _initialLocalPosition[_bounceAxis];
                    }
                }
                else
                {
                    localPosition[_bounceAxis] = newY;
                }
                _toSpin.localPosition = localPosition;
            }

            // Turn ourselves off if we have no current actions associated with this script
            if (!_isSpinning && !_isBouncing)
            {
                enabled = false;
            }
        }
    }
}
