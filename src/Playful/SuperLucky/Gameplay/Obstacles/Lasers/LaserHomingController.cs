/*
 * Aims the spawned emitters, or this object, at a point that chases the player. SetHoming(true)
 * seeds that point at the player's position shifted sideways by _startAwayDistance to a random
 * side and starts a hold timer. Update freezes the aim while any spawned LaserEmitter is
 * Extending; otherwise it refreshes the target from the player and, after the hold, moves a
 * smoothed point toward the target and the aim point toward that, with speed ramping up from zero.
 */
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserHomingController : MonoBehaviour
    {
        private Vector3 _currentTarget;
        /// <summary>
        /// The point actually aimed at, trailing _lerpPosition.
        /// </summary>
        private Vector3 _movePosition = Vector3.zero;
        /// <summary>
        /// Smoothed copy of the player target.
        /// </summary>
        private Vector3 _lerpPosition = Vector3.zero;

        [SerializeField]
        private bool _onlyTargetGround = false;
        [SerializeField]
        private float _groundOffset = 1;

        [SerializeField]
        private bool _aimEmittersInsteadOfRoot = false;

        [SerializeField]
        private float _startAwayDistance = 0;

        [SerializeField]
        private float _holdBeforeHomingStarts = 0;

        [SerializeField]
        private LaserEmitterSpawner _spawner = null;

        [SerializeField]
        private float _homingSpeed = 5f;

        [SerializeField]
        private float _homingLerpSpeed = 4f;

        private bool _isHoming;
        private float _startHomingTimer;
        private float _homingSpeedLerpTime;

        public void SetHoming(bool state)
        {
            if (_isHoming == state)
                return;

            _isHoming = state;
            if (_isHoming)
            {
                Vector3 newPosition = PlayerController.Instance.transform.position;
                // Shifts along world x by the start distance, left or right at random.
                newPosition.x += (Random.value > 0.5f ? 1 : -1) * _startAwayDistance;
                _lerpPosition = _movePosition = newPosition;
                _startHomingTimer = _holdBeforeHomingStarts;
                // With no hold, the speed ramp starts at 1, so homing begins at full speed.
                _homingSpeedLerpTime = _holdBeforeHomingStarts > 0 ? 0 : 1;
            }
        }

        private void AimAt(Vector3 targetPosition)
        {
            if (_aimEmittersInsteadOfRoot)
            {
                // Needs _spawner assigned in this mode, as it is read without a null check.
                for (int emitterIndex = 0; emitterIndex < _spawner.EmitterCount; ++emitterIndex)
                {
                    var emitter = _spawner.GetEmitter(emitterIndex);
                    if (emitter == null)
                        continue;

                    emitter.transform.LookAt(targetPosition);
                }
            }
            else
                transform.LookAt(targetPosition);
        }

        private void Update()
        {
            if (_spawner != null)
            {
                for (int emitterIndex = 0; emitterIndex < _spawner.EmitterCount; ++emitterIndex)
                {
                    // Emitters that are not LaserEmitter are ignored by this check.
                    var emitter = _spawner.GetEmitter(emitterIndex) as LaserEmitter;
                    if (emitter == null)
                        continue;

                    if (emitter.State == LaserEmitter.LaserState.Extending)
                    {
                        AimAt(_movePosition);
                        // The early return skips the target refresh and the hold timer, so the aim
                        // stays fixed while a beam extends.
                        return;
                    }
                }
            }

            if (PlayerController.Instance != null)
            {
                _currentTarget = PlayerController.Instance.transform.position;
                // Aims at the last ground contact height plus _groundOffset instead of the
                // player's own height.
                if (_onlyTargetGround)
                    _currentTarget.y = PlayerController.Instance.LastGroundContactPosition.y + _groundOffset;
            }

            if (_isHoming)
            {
                if (_startHomingTimer <= 0)
                {
                    // Exponential smoothing; at 60 fps with a lerp speed of 4, each frame covers
                    // about 7% of the remaining gap.
                    _lerpPosition = Vector3.Lerp(_lerpPosition, _currentTarget, _homingLerpSpeed * Time.deltaTime);
                    _homingSpeedLerpTime += Time.deltaTime;
                    // Mathf.Lerp clamps its fraction, so speed rises linearly to _homingSpeed over
                    // one second and then stays there.
                    float speed = Mathf.Lerp(0, _homingSpeed, _homingSpeedLerpTime);
                    _movePosition = Vector3.MoveTowards(_movePosition, _lerpPosition, speed * Time.deltaTime);
                    AimAt(_movePosition);
                }
                else
                {
                    // During the hold the aim stays on the seeded point.
                    AimAt(_movePosition);
                    _startHomingTimer -= Time.deltaTime;
                }
            }
        }

        public void SetHomingSpeed(float newSpeed)
        {
            _homingSpeed = newSpeed;
        }

        public void SetStartAwayDistance(float newDistance)
        {
            _startAwayDistance = newDistance;
        }

        public void SetHomingLerpSpeed(float newSpeed)
        {
            _homingLerpSpeed = newSpeed;
        }
    }
}
