/*
 * Catches a rigidbody in a cannon, holds it at the launch point and fires it on the player's jump
 * input. HandleTrigger loads a body only while _canLoad is set, freezes it, starts the launch
 * delay and disables the BallPlayerBoard's control. Update keeps the body pinned each frame; once
 * the delay has passed, it shows the tooltip, and on jump it restores physics and applies the
 * inherited force along the cannon's forward. A delayed action after _timeBetweenLaunches allows
 * loading again and re-enables board control.
 */
using UnityEngine;

using Playful.SuperLucky.Gameplay.Platforms;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Gameplay.Minigames.Marble
{
    public class MarbleCannon : ApplyForceOnCollision
    {
        [Header("MarbleCannon")]
        [SerializeField]
        [Tooltip("The location at which the loaded object is locked to while waiting to be launched.")]
        private Transform _launchPoint;

        [SerializeField]
        [Tooltip("Delay before the player can press the fire button.")]
        private float _targetTime = 1.0f;

        [SerializeField]
        [Tooltip("Cooldown before another object can be loaded into the cannon.")]
        private float _timeBetweenLaunches = 0.5f;
        
        [SerializeField]
        [Tooltip("An optional prefab containing display information tos how when a target is loaded " +
                 "into the cannon.")]
        private GameObject _tooltipPrefab;
        [SerializeField]
        [Tooltip("The location to place the instantiated tooltip object.")]
        private Transform _tooltipAnchor;
        
        private bool _canLoad = true;
        private Rigidbody _currentCannonBall;
        private BallPlayerBoard _marbleBallBoard;

        /// <summary>
        /// Counts down from _targetTime while a body is loaded, and firing becomes possible once it
        /// reaches zero or below.
        /// </summary>
        private float _canLaunchTimer;

        private GameObject _tooltipObjectInstance;

        protected override void Initialize() 
        {
            base.Initialize();
            _marbleBallBoard = FindObjectOfType<BallPlayerBoard>();

            if (_tooltipPrefab != null) {
                // The tooltip is created once under its anchor and stays hidden until a loaded
                // body can be fired.
                _tooltipObjectInstance = Instantiate(_tooltipPrefab, _tooltipAnchor);
                _tooltipObjectInstance.transform.localPosition = Vector3.zero;
                _tooltipObjectInstance.transform.localRotation = Quaternion.identity;
                _tooltipObjectInstance.SetActive(false);
            }
        }

        private void Update()
        {
            if (_currentCannonBall != null)
            {
                // The body follows the launch point each frame, so it stays on that point even if
                // the cannon moves.
                _currentCannonBall.transform.position = GetCurrentLaunchPosition();

                _canLaunchTimer -= Time.deltaTime;
                
                if (PlayerController.Instance != null && _canLaunchTimer <= 0.0f) {
                    if (_tooltipObjectInstance != null) {
                        _tooltipObjectInstance.SetActive(true);
                    }
                    if (PlayerController.Instance.Input.JumpDown)
                    {
                        // Physics settings are restored before the force is applied so that the
                        // kinematic, frozen body can move.
                        _currentCannonBall.useGravity = true;
                        _currentCannonBall.isKinematic = false;
                        _currentCannonBall.constraints = RigidbodyConstraints.None;
                        DoApplyForce(_currentCannonBall, _currentCannonBall.transform.position, transform.forward);
                        _currentCannonBall = null;
                        if (_tooltipObjectInstance != null) {
                            _tooltipObjectInstance.SetActive(false);
                        }
                        
                        // _canLoad stays false during the cooldown, so a body entering right after
                        // a launch is not caught. With the default 0.5 s, another body can load
                        // half a second after firing.
                        HelperFunctions.DelayAction(this, () =>
                        {
                            _canLoad = true;
                            if (_marbleBallBoard != null) {
                                _marbleBallBoard.EnableBoardControl();
                            }
                        }, _timeBetweenLaunches);
                    }
                }
            }
        }

        protected override void HandleTrigger(Rigidbody body) {

            if (!_canLoad) {
                return;
            }
            body.transform.position = GetCurrentLaunchPosition();
            body.useGravity = false;
            body.isKinematic = true;
            body.constraints = RigidbodyConstraints.FreezePositionX |
                               RigidbodyConstraints.FreezePositionY |
                               RigidbodyConstraints.FreezePositionZ |
                               RigidbodyConstraints.FreezeRotation;
            _currentCannonBall = body;
            _canLoad = false;
            _canLaunchTimer = _targetTime;

            if (_marbleBallBoard != null) {
                _marbleBallBoard.DisableBoardControl();
            }
        }

        private Vector3 GetCurrentLaunchPosition() {
            // Falls back to the cannon's own position when no launch point is set.
            return _launchPoint != null ? _launchPoint.position : transform.position;
        }
    }
}
