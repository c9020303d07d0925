/*
 * Moves a character by repeated arc jumps, either through the nodes of the active sequence of a
 * NodeSequenceSelector or, with no selector, toward the player at ground height. Update runs a
 * cycle keyed on _jumpEndTime. While a jump is in flight, it places the character along a sine
 * arc. On the first frame after landing, it fires the land trigger, advances the node index and
 * stops play once the sequence is finished. Otherwise it waits at the landing point, turning
 * toward the next target, until the delay passes and TryJump starts the next jump. SetIsPlaying
 * starts and stops this cycle and sends the begin and complete shared triggers, and the first jump
 * of each play uses its own duration and delay.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Gameplay.Platforms;
using UnityEngine;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Effects;
using Playful.Unity.Debug;
using Playful.Unity.Events;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    public class FluffyController : MonoBehaviour
    {
        /// <summary>
        /// Horizontal distance below which the facing target is left unchanged; compared squared
        /// (2.25) to avoid a square root.
        /// </summary>
        private const float MinDistanceToFacePlayer = 1.5f;

        [SerializeField] private Animator _animator;

        [SerializeField] private float _minJumpHeight = 4;
        /// <summary>
        /// Jump height grows with horizontal distance but never drops below _minJumpHeight: 10
        /// units at 0.5 gives 5, while 6 units gives 3, which is raised to 4.
        /// </summary>
        [SerializeField] private float _jumpHeightPerUnitOfDistance = .5f;

        [SerializeField] private string _jumpAnimTrigger = "Jump";
        [SerializeField] private string _landAnimTrigger = "Land";

        [SerializeField] private float _jumpDuration = 1;
        [SerializeField] private float _jumpDelay = 1;

        [SerializeField] private float _firstJumpDuration = 1;
        [SerializeField] private float _firstJumpDelay = 1;

        [SerializeField] private float _rotationSpeed = 360f;
        [SerializeField] private float _rotationLerpSpeed = 4f;

        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] private string _triggerOnComplete;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] private string _triggerOnBeginPlay;
        [SerializeField] private NodeSequenceSelector _sequenceSelector;
        public NodeSequenceSelector SequenceSelector { get { return _sequenceSelector; } private set { _sequenceSelector = value; } }
        
        [SerializeField] private Animator _fluffyAnimator;

        private Quaternion _faceRotation;
        private Quaternion _faceRotationTarget;

        private Vector3 _jumpStartPosition;
        private Vector3 _jumpEndPosition;
        /// <summary>
        /// Absolute time the current jump lands, 0 before any jump; Update compares Time.time to it
        /// to tell flight, landing and waiting apart.
        /// </summary>
        private float _jumpEndTime;
        private float _jumpHeight;

        private bool _isPlaying;

        private int _currentNodeIndex;

        /// <summary>
        /// True while a jump was in flight on the previous frame, so the landing branch runs once
        /// per jump.
        /// </summary>
        private bool _wasJumping;
        /// <summary>
        /// Selects the first-jump duration, delay and animation speed; TryJump clears it, and it is
        /// set again when a sequence completes.
        /// </summary>
        private bool _firstJump = true;

        private float _currentJumpDuration;
        private float _currentJumpDelay;

        /// <summary>
        /// Animator speed for a normal jump; Start reads it from the animator's Speed parameter.
        /// </summary>
        private float _jumpAnimSpeed = 1;

        /// <summary>
        /// Allows the "Fluffy"  to start moving.
        /// </summary>
        public void SetIsPlaying(bool state)
        {
            // Repeated calls with the same value send no trigger. Starting play resets the node
            // index to the first node.
            if (_isPlaying != state)
            {
                _isPlaying = state;
                if (_isPlaying)
                {
                    _currentNodeIndex = 0;
                    SharedTrigger.Send(this, _triggerOnBeginPlay, gameObject);
                }
                else
                {
                    SharedTrigger.Send(this, _triggerOnComplete, gameObject);
                }
            }
        }

        public void SetJumpDuration(float duration)
        {
            if (duration > 0)
            {
                // Scales animation speed inversely to the duration so the jump animation spans the
                // flight: from duration 1 at speed 1, setting 2 gives speed 0.5. Non-positive
                // durations are ignored.
                _jumpAnimSpeed = _jumpDuration / duration * _jumpAnimSpeed;
                _jumpDuration = duration;
            }
        }

        public void SetJumpDelay(float delay)
        {
            if (delay > 0)
            {
                _jumpDelay = delay;
            }
        }

        private void Awake()
        {
            var replacer = GetComponentInChildren<ReplaceProjectorWithDecal>();
            if (replacer != null)
                replacer.UseBoldShadow = true;
        }

        private void Start()
        {
            // Rotations and jump positions start at the current transform, so the waiting branch
            // holds the character where it was placed.
            _faceRotation = _faceRotationTarget = transform.rotation;
            _jumpStartPosition = _jumpEndPosition = transform.position;
            _jumpAnimSpeed = _fluffyAnimator.GetFloat("Speed");
        }

        private bool GetIsSequenceComplete()
        {
            // With no selector the character follows the player and never completes on its own; a
            // null active sequence counts as complete.
            if (_sequenceSelector == null) return false;
            NodeSequence activeSequence = _sequenceSelector.GetActiveSequence();
            if (activeSequence == null) return true;

            // Checked after the index is advanced, so a sequence of 3 transforms completes on the
            // third landing.
            return (_currentNodeIndex >= activeSequence.TransformCount);
        }

        /// <summary>
        /// Returns the targetPosition if possible.  
        /// </summary>
        private bool TryGetTargetPosition(out Vector3 targetPosition)
        {
            if (_sequenceSelector != null)
            {
                NodeSequence activeSequence = _sequenceSelector.GetActiveSequence();
                if (activeSequence != null)
                {
                    Transform targetTransform = activeSequence.GetTransform(_currentNodeIndex);
                    if (targetTransform != null)
                    {
                        targetPosition = targetTransform.transform.position;
                        return true;
                    }
                    else
                    {
                        DebugPlayful.LogErrorFormat("SequenceSelector on {0} referenced by {1} exists and has an active sequence, but doesn't have an active node!", _sequenceSelector.name, name);
                        targetPosition = Vector3.zero;
                        return false;
                    }
                }
                else
                {
                    DebugPlayful.LogErrorFormat("SequenceSelector on {0} referenced by {1} exists, but doesn't have an active sequence!", _sequenceSelector.name, name);
                    targetPosition = Vector3.zero;
                    return false;
                }
            }
            else
            {
                // Without a selector the target is the player's horizontal position at the height
                // of their last ground contact, so a jump does not end in mid-air while the player
                // is jumping.
                targetPosition = PlayerController.Instance.transform.position;
                targetPosition.y = PlayerController.Instance.LastGroundContactPosition.y;
                return true;
            }
        }

        private void TryJump()
        {
            Vector3 targetPosition;

            if (!TryGetTargetPosition(out targetPosition))
                return;

            Vector3 distanceVector = targetPosition - transform.position;
            distanceVector.y = 0;

            // End time and stored duration both come from the same first-or-normal choice, so the
            // arc progress in DoJumpActiveUpdate runs from 0 to 1 over exactly the flight.
            _jumpEndTime = _firstJump ? Time.time + _firstJumpDuration : Time.time + _jumpDuration;

            _currentJumpDuration = _firstJump ? _firstJumpDuration : _jumpDuration;

            // The first jump plays at the ratio of normal to first duration: normal 1 and first 2
            // give half the normal speed. Later jumps restore the normal speed.
            float currentJumpAnimSpeed = _firstJump ? (_jumpDuration / _firstJumpDuration) * _jumpAnimSpeed : _jumpAnimSpeed;
            _fluffyAnimator.SetFloat("Speed", currentJumpAnimSpeed);

            _jumpStartPosition = transform.position;
            _jumpEndPosition = targetPosition;
            _jumpEndPosition.y = targetPosition.y;

            // Uses only horizontal distance, since y was zeroed above.
            _jumpHeight = Mathf.Max(_minJumpHeight, _jumpHeightPerUnitOfDistance * distanceVector.magnitude);

            if (_animator != null && !string.IsNullOrEmpty(_jumpAnimTrigger))
            {
                _animator.SetTrigger(_jumpAnimTrigger);
            }

            // Cleared only after a jump is set up; a failed target lookup returns earlier and
            // keeps the first-jump values.
            _firstJump = false;
        }

        private void DoJumpActiveUpdate()
        {
            // Progress runs from 0 at take-off to 1 at landing. The sine adds 0 at both ends and
            // the full height at 0.5, so a 4-unit jump peaks 4 units above the straight line
            // between start and end.
            float jumpStartTime = _jumpEndTime - _currentJumpDuration;
            float lerpValue = (Time.time - jumpStartTime) / _currentJumpDuration;
            Vector3 currentTargetPosition = Vector3.Lerp(_jumpStartPosition, _jumpEndPosition, lerpValue);
            currentTargetPosition.y += Mathf.Sin(lerpValue * Mathf.PI) * _jumpHeight;
            transform.position = currentTargetPosition;
        }

        private void DoJumpPendingUpdate()
        {
            Vector3 targetPosition;

            if (!TryGetTargetPosition(out targetPosition))
                return;

            Vector3 directionVector = targetPosition - transform.position;
            directionVector.y = 0;

            // Within 1.5 units the previous facing is kept, which also avoids calling LookRotation
            // with a near-zero vector.
            if (directionVector.sqrMagnitude > MinDistanceToFacePlayer * MinDistanceToFacePlayer)
            {
                _faceRotationTarget = Quaternion.LookRotation(directionVector);
            }

            float waitValue = _firstJump ? _firstJumpDelay : _jumpDelay;

            // The wait counts from the last landing time, which is 0 before any jump. Until the
            // wait passes, the character stays pinned to the landing point.
            if (Time.time > _jumpEndTime + waitValue)
                TryJump();
            else
                transform.position = _jumpEndPosition;
        }

        // Update is called once per frame
        void Update()
        {
            // Nothing moves or turns without a player instance or while not playing, including the
            // rotation smoothing below.
            if (PlayerController.Instance == null) return;

            if (!_isPlaying) return;

            if (Time.time < _jumpEndTime)
            {
                _wasJumping = true;
                DoJumpActiveUpdate();        
            }
            else if (_wasJumping)
            {
                if (_animator != null && !string.IsNullOrEmpty(_landAnimTrigger))
                {
                    _animator.SetTrigger(_landAnimTrigger);
                }

                // The sequence's target provider hears of the landing only when it is a
                // ButtonsBossPlatformTargetProvider; other types cast to null.
                ButtonsBossPlatformTargetProvider targetProvider = null;
                NodeSequence landedSequence = _sequenceSelector != null ? _sequenceSelector.GetActiveSequence() : null;
                if (landedSequence != null)
                {
                    targetProvider = landedSequence.TargetProviderProperty as ButtonsBossPlatformTargetProvider;
                }

                if (targetProvider != null)
                {
                    targetProvider.SetLastTargetLanded();
                }

                _wasJumping = false;
                _currentNodeIndex++;

                if (GetIsSequenceComplete())
                {
                    SetIsPlaying(false);
                    // Set after SetIsPlaying(false) so the next play again uses the first-jump
                    // duration and delay.
                    _firstJump = true;
                }
            }
            else
            {
                DoJumpPendingUpdate();
            }

            // RotateTowards caps turning at _rotationSpeed degrees per second, then Lerp eases the
            // transform toward that capped rotation.
            _faceRotation = Quaternion.RotateTowards(_faceRotation, _faceRotationTarget, _rotationSpeed * Time.deltaTime);
            transform.rotation = Quaternion.Lerp(transform.rotation, _faceRotation, _rotationLerpSpeed * Time.deltaTime);
        }

        void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(_triggerOnComplete, this);
            VisualLinkManager.DrawOutputTrigger(_triggerOnBeginPlay, this);
        }
    }
}
