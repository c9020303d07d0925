/*
 * Drives a ghost enemy that acts in one of two ways, chosen by its configured type. In
 * NonMovingPlayer mode it chases the target only while the player moves fast enough, and holds
 * still otherwise. In Flashlight mode it freezes whenever it stands inside the beam of an active
 * carried light, and otherwise chases at a fixed speed. With no target, both modes fall back to
 * the passive controller. All movement goes through NPC.Waypoint, SetTargetSpeed and ApplyMotor.
 */
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Controllers
{
	public class NPCScaredyGhostController : NPCControllerElement
	{
        #region Serialized Fields
        
	        [SerializeField]
	        private ScaredyGhostType _scaredType;

	        /// <summary>
	        /// Chase speed for the Flashlight type only. The NonMovingPlayer type takes its speed
	        /// from the player's velocity instead.
	        /// </summary>
	        [SerializeField]
	        private float _chaseSpeed = 9f;

        #endregion

        #region Public Methods
        public override void DoUpdate(float deltaTime)
        {
	        switch (_scaredType)
	        {
		        case ScaredyGhostType.NonMovingPlayer: DoUpdateNonMovingPlayer(deltaTime); break;
		        case ScaredyGhostType.Flashlight: DoUpdateFlashlight(deltaTime); break;
	        }
        }

        #endregion

        #region Local Methods
        
        private void DoUpdateNonMovingPlayer(float deltaTime)
        {
	        if (NPC.Target)
	        {
		        var playerVelocity = PlayerController.Instance.Velocity;
		        // Vertical speed counts half, so jumping or falling alone rarely wakes the ghost.
		        // For example, a velocity of (0,6,0) becomes (0,3,0), whose magnitude of 3 is
		        // under the 3.5 threshold, so the ghost stays hidden.
		        playerVelocity.y *= 0.5f;
		        if (playerVelocity.magnitude > 3.5f)
		        {
			        // target player
			        var targetPosition = NPC.Target.transform.position + Vector3.up * 1.0f;
			        NPC.Waypoint = targetPosition;
			        // The ghost chases at 15% above the player's current speed, with the vertical
			        // part already halved. A speed of 4 becomes 4.6, so the ghost gains on a
			        // moving player.
			        NPC.SetTargetSpeed(playerVelocity.magnitude * 1.15f);
			        NPC.ApplyMotor(deltaTime);
		        }
		        else
		        {
			        // hide in place
			        NPC.SetTargetSpeed(0);
			        // The motor still runs with a target speed of zero and the last waypoint kept,
			        // so the new speed takes effect this frame.
			        NPC.ApplyMotor(deltaTime);
		        }
	        }
	        else
	        {
		        // passive mode
		        UpdatePassive(deltaTime);
	        }
        }

        private void DoUpdatePlayerFacing(float deltaTime)
        {
        }

        private void DoUpdateFlashlight(float deltaTime)
        {
	        var flashlightActive = false;
	        // Checks each registered carryable. The first one whose set-active object is currently
	        // active and whose beam covers the NPC freezes the ghost and ends the scan.
	        foreach (var c in Carryable.Carryables)
	        {
		        var overheadAction = c != null ? c.GetComponent<CarryableAction>() : null;
		        var active = overheadAction != null && overheadAction.Action == CarryableAction.ActionType.SetObjectActive && overheadAction.ObjectToSetActive != null && overheadAction.ObjectToSetActive.activeSelf;
		        if (active)
		        {
			        var carryableForward = c.gameObject.transform.forward;
			        // Both vectors are flattened to the horizontal plane, so the beam test ignores
			        // differences in height.
			        carryableForward.y = 0f;
			        carryableForward.Normalize();

			        var npcVector = NPC.gameObject.transform.position - c.gameObject.transform.position;
			        npcVector.y = 0f;
			        npcVector.Normalize();

			        // check if NPC is in front of flashlight
			        var dot = Vector3.Dot(carryableForward, npcVector);
			        // Both vectors are unit length, so the dot product is the cosine of the angle
			        // between them, and Acos returns that angle in radians.
			        var angle = Mathf.Acos(dot);
			        // dot >= 0 limits the test to the half-plane in front of the light.
			        // FlashlightAngle is in degrees and measured from the forward axis: at 30
			        // (about 0.524 rad), an NPC 20° off axis is caught and one 40° off is not. An
			        // angle of zero or less turns the light's effect off.
			        if (dot >= 0f && overheadAction.FlashlightAngle > 0f && angle < overheadAction.FlashlightAngle * Mathf.PI / 180f)
			        {
				        NPC.SetTargetSpeed(0f);
				        NPC.ApplyMotor(deltaTime);
				        flashlightActive = true;
				        break;
			        }
		        }
	        }

	        // The ghost chases only when no light froze it this update. The frozen branch has
	        // already applied the motor, so ApplyMotor runs once per update.
	        if (!flashlightActive && NPC.Target != null)
	        {
		        // target player
		        var targetPosition = NPC.Target.transform.position + Vector3.up * 1.0f;
		        NPC.Waypoint = targetPosition;
		        NPC.SetTargetSpeed(_chaseSpeed);
		        NPC.ApplyMotor(deltaTime);
	        }
	        else if (!flashlightActive)
	        {
		        // passive mode
		        UpdatePassive(deltaTime);
	        }
        }

        #endregion

	    #region NPC Types
	        /// <summary>
	        /// Chooses which branch DoUpdate runs.
	        /// </summary>
	        public enum ScaredyGhostType
	        {
		        NonMovingPlayer,
		        Flashlight
	        }
	    #endregion
	}
}
