/*
 * Bounces whatever lands on top of a balloon: a collision from above is consumed and answered with
 * a bounce event whose upward speed reaches a fixed height plus the gap to the balloon's top. Only
 * if that bounce is accepted does the balloon pop, collecting any trinkets registered with
 * SetBounceOnCollectObjects. Every collision is first relayed to a parent RespawnController, which
 * Update keeps looking for until it finds one.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;
using Playful.Unity.Physics;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Trinkets;

namespace Playful.SuperLucky.Gameplay.Interactables
{
    public class FunBalloon : MonoBehaviour
    {
        public Animator animator;
        [SerializeField] private string _bounceSound = "BounceBlock";
        [SerializeField] private float _height = 1.0f;
        [SerializeField, HideInInspector] private float _bounceHeight = 7.0f;
        [SerializeField, HideInInspector] private float _strongBounceHeight = 14.0f;
        [Tooltip("If true, will destruct after specified delay after being bounced upon")]
        [SerializeField] private bool _destroyOnBounce;
        private List<Trinket> _collectOnBounce = new List<Trinket>();
        private bool _destroying;
        private RespawnController _parentController;

        [SerializeField, Tooltip("If this is true, the camera will go back to default pitch only when player is grounded AND has a Y position beneath the Y Threshold")]
        private bool _waitForPlayerToBeGroundedBelowYThresholdToReset;
        [SerializeField] private float _yThreshold;

        /// <summary>
        /// Does nothing once a destroy has started; otherwise it either destroys the balloon or
        /// plays the squash animation, and in both cases collects the registered trinkets.
        /// </summary>
        public void BouncePop(bool forceDestroy = false)
        {
            if (_destroying) return;

            EffectUtil.PlayEffect(this, _bounceSound, false);

            if (forceDestroy || _destroyOnBounce)
            {
                SelfDestruct();
            }
            else
            {
                //Or Squish and Destroy (Destruction will be managed by separate script for Squish functionality)
                if (animator != null)
                {
                    animator.SetTrigger("Boop");
                }
            }
            for (int i = 0; i < _collectOnBounce.Count; i++)
            {
                if (_collectOnBounce[i] == null)
                {
                    continue;
                }
                _collectOnBounce[i].TriggerCollect();
            }
        }



        private void Start()
        {
            this.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionInteraction);
           
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
        }

        private void Update()
        {
            if (_parentController == null)
            {
                // Searched every frame until found, so a RespawnController that appears above the
                // balloon later is still picked up.
                _parentController = GetComponentInParent<RespawnController>();
            }
        }

        private void OnCollisionInteraction(CollisionInteractionEvent e)
        {
            //Pass event to RespawnController
            if (_parentController != null)
            {
                // Relayed before any filtering, so the controller sees every hit, including ones
                // the balloon ignores.
                _parentController.RelayCollisionEvent(e);
            }

            if (_destroying)
            {
                // A balloon being destroyed still accepts the event but sends no bounce.
                e.Accept();
                return;
            }
            // Hits from the side or below (normal y ≤ 0) are ignored.
            if (e.Normal.y <= 0.0f)
            {
                return;
            }

            //Ignore event if player is lower than the "Top" of the balloon
            if (e.Player != null && e.Player.MoveState != PlayerMoveState.InAir)
            {
                // A grounded player whose position is below the hit collider's pivot is ignored;
                // players in the air are not checked.
                if (e.Player.transform.position.y < e.HitCollider.transform.position.y)
                {
                    return;
                }
            }

            e.Consume();

            Vector3 bounceVelocity;

            Vector3 playerPosInLocalSpace = transform.InverseTransformPoint(e.SourceComponent.transform.position);

            // Height still to climb to the top marker, in world units: with _height 1, a player at
            // local y 0.5 and a y scale of 2, this is (1 - 0.5) × 2 = 1, so the bounce targets 8 +
            // 1 = 9.
            float heightDifference = _height - playerPosInLocalSpace.y;
            float newHeightConsideringScale = heightDifference * transform.lossyScale.y;


            var controller = e.SourceObject.GetComponent<PlayerController>();
            if (controller != null)
            {
                // For players the gravity passed to Ballistics includes DefaultGravityModifier;
                // other sources use plain gravity.
                bounceVelocity = transform.up * Ballistics.CalculateVerticalSpeed(8.0f + newHeightConsideringScale, -UnityEngine.Physics.gravity.y * controller.DefaultGravityModifier);

                // With stick input, horizontal velocity becomes input times walk speed, replacing
                // any sideways part from a tilted balloon; the vertical part is kept.
                if (controller.Input.WorldSpaceInput.sqrMagnitude > 0.1f)
                {
                    float upVelocity = bounceVelocity.y;
                    bounceVelocity = controller.Input.WorldSpaceInput * controller.DefaultWalkSpeed;
                    bounceVelocity.y = upVelocity;
                }
            }
            else
            {
                bounceVelocity = transform.up * Ballistics.CalculateVerticalSpeed(8.0f + newHeightConsideringScale, -UnityEngine.Physics.gravity.y);
            }

            BounceInteractionEvent bounce = new BounceInteractionEvent(this, bounceVelocity, true, PlayerJumpType.PlatformBounce, _waitForPlayerToBeGroundedBelowYThresholdToReset, _yThreshold);
            e.SendBack(bounce);
            // Popping and the camera threshold only happen when the receiver accepts the bounce.
            if (bounce.IsAccepted)
            {
                BouncePop();
                if (controller != null && _waitForPlayerToBeGroundedBelowYThresholdToReset)
                {
                    PlayerController.GroundedYCameraResetThreshold = _yThreshold;
                }
            }
        }

        private void SelfDestruct()
        {
            _destroying = true;

            // With a SelfDestruct component on this object or above, it is enabled and the squish
            // plays; otherwise the object is destroyed at once.
            SelfDestruct selfDestruct = HelperFunctions.FindComponentUpwards<SelfDestruct>(gameObject);
            if (selfDestruct != null)
            {
                selfDestruct.enabled = true;
                if (animator != null)
                {
                    animator.SetTrigger("Squish");
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(Vector3.up * _height, new Vector3(1, 0, 1)); // Y isn't included as it's ignored
        }

        public void SetBounceOnCollectObjects(Trinket collectable)
        {
            // Destroyed trinkets are pruned on each add; duplicates are not filtered, so one added
            // twice is collected twice.
            _collectOnBounce.RemoveAll(o => o == null);
            _collectOnBounce.Add(collectable);
        }
    }
}
