/*
 * Catches a marble that enters the trigger, glides it into a seat in front of the socket point,
 * holds it kinematic, then fires it out along the socket's forward direction. Trigger callbacks
 * capture a valid marble within reach. Update pulls it in until it counts as socketed, then after
 * a short delay launches it automatically or on Jump. Firing sends the activation trigger and
 * plays effects. A brief cooldown stops the still-overlapping marble being caught again.
 */
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Minigames.Marble;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Input;
using Playful.Unity.Audio;
using Playful.Unity.Events;
using UnityEngine;

namespace SuperLucky.Gameplay.Minigames.Marble
{
    public class MarbleSocket : MonoBehaviour
    {
        [SerializeField] private bool _manualRelease = false;

        [SerializeField] private bool _onlyOneUse = false;
        
        /// <summary>
        /// When set, the marble stays kinematic in the seat and isn't launched, though the socket
        /// still fires.
        /// </summary>
        [SerializeField] private bool _isPermanentLock;

        [SerializeField] private Transform _socketPosition;
        
        [SerializeField] private float _socketRadius = 0.5f;

        [SerializeField] private float _marbleLaunchVelocity = 10.0f;

        private const float DefaultActivationDelay = 0.5f;

        private float _activationDelay = DefaultActivationDelay;

        [SerializeField] 
        private EffectData _marbleSocketEffect;

        [SerializeField] 
        private EffectData _socketActivateEffect;

        [SerializeField] private GameObject _unusedVisual;

        [SerializeField] private GameObject _usedVisual;
        
        /// <summary>
        /// With _onlyOneUse, having fired once blocks all further captures.
        /// </summary>
        private bool _used;

        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)]
        private string _activationTrigger;
        
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)]
        private string _marbleEnterTrigger;
        
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)]
        private string _marbleExitTrigger;
        
        [SerializeField, SharedTrigger(VisualLinkType.Signal, true)]
        private string _marbleSocketedSignal;
        
        /// <summary>
        /// Marble being pulled in or held; cleared when the socket fires.
        /// </summary>
        private MarbleController _marble;
        
        private bool _socketed;

        private float _socketBeginTime;

        /// <summary>
        /// Captures are ignored until this time, 0.25 s after firing.
        /// </summary>
        private float _cooldownEndTime;
        
        /// <summary>
        /// Seat position in this socket's local space, so it follows a moving socket.
        /// </summary>
        private Vector3 _socketLocalPosition;

        private const float DefaultMoveSpeed = 10.0f;

        private const float DefaultClosingDistance = 0.1f;

        private const float DefaultCooldown = 0.25f;

        /// <summary>
        /// Returns early on an unchanged state, so enter and exit triggers go out once per
        /// transition.
        /// </summary>
        private void SetSocketed(bool state)
        {
            if (_socketed == state)
            {
                return;
            }

            Debug.Log("Socketed: " + state);
            
            SharedTrigger.Send(
                this,
                state ? _marbleEnterTrigger : _marbleExitTrigger,
                gameObject,
                ClockworkTriggerType.Manual);

            _socketed = state;

            if (state)
            {
                _socketBeginTime = Time.time;

                if (_marbleSocketEffect != null)
                {
                    _marbleSocketEffect.DoEffects((_socketPosition != null ? _socketPosition : transform).position, transform.rotation);
                }
            }

            // The marble's kinematic flag follows the state; a release makes it physical again
            // before launch.
            if (_marble != null)
            {
                _marble.Body.isKinematic = state;
            }
        }

        /// <summary>
        /// Visuals change only on a transition. The used visual appears only for single-use
        /// sockets, so a reusable one keeps its unused visual.
        /// </summary>
        private void SetUsed(bool state)
        {
            if (_used != state)
            {
                _used = state;
                if (_usedVisual != null)
                {
                    _usedVisual.SetActive(_used && _onlyOneUse);
                }

                if (_unusedVisual != null)
                {
                    _unusedVisual.SetActive(!_used || !_onlyOneUse);
                }
            }
        }

        private void TestMarbleCollision(Collider hitCollider)
        {
            if (_used && _onlyOneUse)
            {
                return;
            }
            
            if (Time.time < _cooldownEndTime)
            {
                return;
            }
            
            Rigidbody body = hitCollider.attachedRigidbody;
            if (body == null)
            {
                return;
            }

            MarbleController marble = body.GetComponent<MarbleController>();
            if (marble == null || !marble.GetIsValid())
            {
                return;
            }

            // Compares squared distances. E.g. radii of 0.5 and 0.5 give a reach of 1, squared 1,
            // so the marble's centre must be within 1 unit of the socket point. Without a socket
            // point, any marble in the trigger is caught.
            float allowableRadius = marble.Radius + _socketRadius;
            allowableRadius *= allowableRadius;
            if (_socketPosition != null)
            {
                if ((_socketPosition.position - marble.transform.position).sqrMagnitude > allowableRadius)
                {
                    return;
                }
            }
            
            // Made kinematic at once, so physics stops moving it while Update pulls it in.
            _marble = marble;
            _marble.Body.isKinematic = true;
            if (_socketPosition != null)
            {
                // The seat lies one marble radius in front of the socket point, so the marble's
                // surface rests on that point.
                _socketLocalPosition =
                    transform.InverseTransformPoint(
                        _socketPosition.position + (_socketPosition.forward * _marble.Radius));
            }
        }

        private void OnTriggerEnter(Collider hitCollider)
        {
            TestMarbleCollision(hitCollider);
        }

        private void OnTriggerStay(Collider hitCollider)
        {
            // Stay also captures, so a marble still inside when the cooldown ends is caught.
            TestMarbleCollision(hitCollider);
        }

        private void HandleAction()
        {
            _cooldownEndTime = Time.time + DefaultCooldown;

            if (!_isPermanentLock)
            {
                // Unsocketing while _marble is still set lets SetSocketed clear its kinematic flag
                // before the reference is dropped below.
                SetSocketed(false);
            }

            SetUsed(true);
            
            MarbleController marble = _marble;
            _marble = null;

            // A locked marble stays seated, and without a socket point there is no launch
            // direction; in both cases no force is applied.
            if (_socketPosition != null && !_isPermanentLock)
            {
                marble.NotifyLaunch();
                marble.Body.AddForce(_socketPosition.forward * _marbleLaunchVelocity, ForceMode.VelocityChange);
            }

            SharedTrigger.Send(this, _activationTrigger, gameObject, ClockworkTriggerType.Manual);
            
            if (_socketActivateEffect != null)
            {
                Transform effectTransform = _socketPosition != null ? _socketPosition : transform;
                _socketActivateEffect.DoEffects(effectTransform.position, transform.rotation);
            }
        }
        
        private void Update()
        {
            // After a permanent-lock firing _marble is null, so a locked socket stops here.
            if (_marble == null || (_used && _onlyOneUse))
            {
                return;
            }

            if (_socketed)
            {
                // Fires once 0.5 s have passed since seating; with manual release it then also
                // waits for Jump.
                if (Time.time > _socketBeginTime + _activationDelay)
                {
                    if (!_manualRelease ||
                        PlayerController.Instance.Input.JumpDown)
                    {
                        HandleAction();
                    }
                }
            }
            else
            {
                Vector3 marblePos = _marble.transform.position;
                Vector3 spherePos = transform.TransformPoint(_socketLocalPosition);

                // Moves at most 10 units per second; e.g. from 1 unit away it comes within the 0.1
                // snap distance after about 0.09 s.
                marblePos = Vector3.MoveTowards(marblePos, spherePos, DefaultMoveSpeed * Time.deltaTime);

                if ((marblePos - spherePos).sqrMagnitude < DefaultClosingDistance * DefaultClosingDistance)
                {
                    SetSocketed(true);
                    _marble.transform.position = spherePos;
                }
                else
                {
                    _marble.transform.position = marblePos;
                }
            }
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(_activationTrigger, this);
            VisualLinkManager.DrawOutputTrigger(_marbleEnterTrigger, this);
            VisualLinkManager.DrawOutputTrigger(_marbleExitTrigger, this);
            VisualLinkManager.DrawOutputSignal(_marbleSocketedSignal, this);
        }

        private void OnDrawGizmosSelected()
        {
            // A negative launch velocity or a missing socket point draws nothing.
            if (_marbleLaunchVelocity < 0 || _socketPosition == null)
            {
                return;
            }
            
            // Previews 30 steps of 0.05 s, 1.5 s of flight, updating velocity before position. It
            // uses only Physics.gravity, with no drag and no gravity modifier.
            const float testInterval = 0.05f;
            const int maxPoints = 30;

            Vector3 velocity = _socketPosition.forward * _marbleLaunchVelocity;
            Vector3 position = _socketPosition.position;
            for (int i = 0; i < maxPoints; i++)
            {
                velocity += (Physics.gravity * testInterval);
                Vector3 nextPosition = position + (velocity * testInterval);
                Gizmos.DrawLine(position, nextPosition);
                position = nextPosition;
            }
        }
    }
}
