using UnityEngine;
using UnityEngine.Events;
using Playful.Unity.Debug;
using System.Linq;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Camera;
using Playful.Unity.Events;
using Playful.Unity.Utility;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Global;

namespace Playful.SuperLucky.Gameplay
{
    public class ClimbingPole : TriggerOnPlayerTrigger
    {
        public bool AutoDismountEnabled = true;
        public bool AutoDismountEnabledWithoutGrounding = false;
        public const float PlayerLeftCooldown = 0.35f;

        public Transform StartAnchor;
        public Transform EndAnchor;
        private float _autoPitchResetHeightOffset = 5;

        public string SendSignal;

        public bool ShouldTryCameraPitch;

        private bool _signalSet;
        private float _nextAvailable = 0f;
        private bool _wasLastPole = false;

        public virtual bool DoesOverrideGroundPosition
        {
            get { return false; }
        }

        public virtual bool GetJumpVelocity(out Vector3 velocity)
        {
            velocity = Vector3.zero;

            return false;
        }

        public bool CheckIsValid()
        {
            if (StartAnchor == null)
            {
                return false;
            }

            if (EndAnchor == null)
            {
                return false;
            }

            return true;
        }

        public bool IsPoint()
        {
            return StartAnchor == EndAnchor;
        }

        public bool IsProjectedPointOutsidePole(Vector3 point)
        {
            return MathUtility.IsProjectedPointOutsideRay(StartAnchor.position, EndAnchor.position, point);
        }

        public Vector3 GetNearestPoint(Vector3 point)
        {
            return MathUtility.GetNearestPoint(StartAnchor.position, EndAnchor.position, point);
        }

        public void GoOnCooldown()
        {
            _nextAvailable = Time.time + PlayerLeftCooldown;
            _wasLastPole = true;
        }

        protected virtual void Update()
        {
            PlayerController player = PlayerController.Instance;

            if (player == null)
            {
                return;
            }

            // Recomputed every frame, so the signal sends 1 when the player attaches to this pole
            // and 0 when they leave.
            bool attached = player.ActivePole == this;

            // Update signal on player enter/exit
            if (!string.IsNullOrEmpty(SendSignal) && attached != _signalSet)
            {
                _signalSet = attached;

                SharedTrigger.SendSignal(SendSignal, attached ? 1 : 0, gameObject);
            }

            // The rest runs only after the player has left this pole, until they land or grab
            // another pole.
            if (!_wasLastPole)
            {
                return;
            }

            bool attachedToDifferentPole = (player.ActivePole != null && !attached);

            if (attachedToDifferentPole || player.MoveState != PlayerMoveState.InAir)
            {
                _wasLastPole = false;

                // Add auto pitch if appropriate
                if (!GameConfiguration.InVrCameraMode() && !attachedToDifferentPole &&  ShouldTryCameraPitch)
                {
                    CameraManager.Instance.GetFlatScreenCamera().AutoPitch(false, true, -1, 33);
                }
            }
        }

        protected override void OnPlayerEnter(PlayerController player)
        {
            player.AddNearbyPole(this);

            // Check for enter if we hit this trigger once but can't enter, this covers situations where the player is within the trigger but can't enter yet
            OnPlayerStay(player);
        }

        protected override void OnPlayerExit(PlayerController player)
        {
            player.RemoveNearbyPole(this);
        }

        void OnTriggerStay(Collider collider)
        {
            EvaluateTriggerStay(collider);
        }

        protected override void OnPlayerStay(PlayerController player)
        {
            // Once the available time has passed, attempt to enter
            if (Time.time >= _nextAvailable)
            {
                TryEnterPlayer(player);
            }
        }

        // Public method to enter a player on the pole, useful for a manual enter from off this player (NPC etc). 
        public void TryEnterPlayer(PlayerController player, bool addToNearby = false)
        {
            // Ignore if on cooldown, the player has/is climbing another pole or the player can;t grab on
            if (Time.time < _nextAvailable || player == null || player.ActivePole != null ||
                (player.Velocity.y > 0.0f && _wasLastPole) || // Prevent player from hooking after jumping off or ignore if last pole was entered within time
                player.AttackController.IsStomping || player.ControllerState != PlayerControllerState.Default || 
                player.IsBurrowDiving)
            {
                return;
            }

            // Ignore backside of poles if moving away, player still has to jump to enter
            Vector3 nearestPoint = GetNearestPoint(player.transform.position); // Calculate nearest point on the pole to the player
            // A grounded player whose input points away from the pole, or is zero, is not
            // attached. Players in the air attach regardless of input.
            if (player.MoveState == PlayerMoveState.Grounded && Vector3.Dot(player.Input.WorldSpaceInput, nearestPoint - player.transform.position) <= 0.0f)
            {
                return;
            }

            if (addToNearby)
            {
                player.AddNearbyPole(this);
            }

            // Clears the leave state before attaching, so Update stops its post-leave handling.
            _wasLastPole = false;
            // Any held pickup is thrown before climbing.
            player.TryDropPickup(immediateDrop: true);
            player.EnterClimbingPole(this);

            // Add pitch on enter if appropriate
            if (ShouldTryCameraPitch && !GameConfiguration.InVrCameraMode())
            {
                CameraManager.Instance.GetFlatScreenCamera().AutoPitch(true, false, -1, 33);
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            if (StartAnchor != null)
            {
                Gizmos.DrawWireSphere(StartAnchor.transform.position, .5f);
            }

            Gizmos.color = Color.green;
            if (EndAnchor != null)
            {
                Gizmos.DrawWireSphere(EndAnchor.transform.position, .5f);
            }

            Gizmos.color = Color.magenta;
            if (StartAnchor != null && EndAnchor != null)
            {
                Gizmos.DrawLine(StartAnchor.transform.position, EndAnchor.transform.position);
            }
        }
    }
}
