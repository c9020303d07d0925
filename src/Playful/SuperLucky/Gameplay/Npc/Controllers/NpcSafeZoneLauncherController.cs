/*
 * Sends an NPC to the nearest safe zone it can enter, keeps it there turned toward its target, and
 * lets animation events switch the zone's kick on and off. DoUpdate starts a search, throttled by
 * a wait time, whenever the NPC is outside a zone and has no zone to head for. Colliding with a
 * zone tries to enter it. The zone's exited event puts the NPC back into searching. A zone that
 * just refused entry is skipped by the next search.
 */
using System;
using Playful.SuperLucky.Gameplay.Character;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Controllers
{
	public class NpcSafeZoneLauncherController : NPCControllerElement
	{
	    #region Serialized Fields
	        [SerializeField]
	        private float _moveToSafeZoneSpeed = 5f;
	        [SerializeField]
	        private float _inSafeZoneRotationSpeed = 270f;
	        [SerializeField]
	        private float _waitTimeBetweenSafeZoneSearches = 2f;
	        [SerializeField]
		    private string _enableKickSafeZoneAnimEvent = "EnableKickFromZone";
		    [SerializeField]
		    private string _disableKickSafeZoneAnimEvent = "DisableKickFromZone";
		    [SerializeField]
		    private string _enterSafeZoneAnimTrigger;
		    [SerializeField]
		    private string _exitSafeZoneAnimTrigger;
		    [SerializeField]
		    private Animator _animator;
		    [SerializeField]
		    private AnimationEffects _animEffects;
		#endregion
	    
        #region Fields
	        
		    private bool _isInSafeZone;
		    /// <summary>
		    /// Zone being headed for. Null makes DoUpdate search again.
		    /// </summary>
		    private NpcSafeZone _currentSafeZoneTarget;

		    /// <summary>
		    /// Zone last collided with. The next search skips it and then clears it.
		    /// </summary>
		    private NpcSafeZone _lastSafeZoneTriedToEnter;
		    private NpcSafeZone _currentSafeZone;
		    
		    private float _nextSafeZoneSearchTime;
		    private NPCTargetPlayerElement _targetPlayerElement;
        #endregion

	    #region Unity Methods
	        private void Start()
		    {
			    Events.RegisterEventHandler<NpcSafeZone.ExitedSafeZoneEvent>(OnExitedSafeZoneEvent);
			    if (_animEffects != null)
			    {
			    	_animEffects.AnimationCallback += OnAnimEventCallback;
			    }
			    _targetPlayerElement = GetComponent<NPCTargetPlayerElement>();
		    }
	        #endregion
	        
        #region NPCControllerElement Methods
		public override void DoUpdate(float deltaTime)
        {
        	// When not in safe zone and don't have a current target, go look for a safe zone
			if (_isInSafeZone == false)
			{
				if (_currentSafeZoneTarget == null)
				{
					FindSafeZone(_lastSafeZoneTriedToEnter);
				}
			}
			
			if (_isInSafeZone && NPC.Target != null) //Face player in safe zone
			{
				var direction = NPC.Target.transform.position - NPC.ActiveMotor.Position;
				direction.y = 0f;

				// When the target is almost straight above or below (horizontal squared length of
				// 0.1 or less, about 0.32 units), the current rotation is kept.
				var desiredRotation = direction.sqrMagnitude > 0.1f
					? Quaternion.LookRotation(direction, NPC.UpVector)
					: NPC.ActiveMotor.Rotation;

				// Turns by at most speed × deltaTime degrees per update, for example 270 × 0.02 =
				// 5.4°.
				var rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, desiredRotation,
					_inSafeZoneRotationSpeed * deltaTime);

				NPC.ActiveMotor.Rotation = rotation;
			}
			else
			{
				// Outside a zone, the motor heads for the waypoint set by FindSafeZone. It also
				// runs inside a zone when there is no target.
				NPC.ApplyMotor(deltaTime);
			}
			
		}
		#endregion
		
        #region Event Callbacks
		//Called by animation event
		private void OnAnimEventCallback(string eventName)
		{
			// Kick events are ignored unless the NPC is in a zone.
			if (_currentSafeZone != null)
			{
				if (String.Compare(_enableKickSafeZoneAnimEvent, eventName) == 0)
				{
					_currentSafeZone.EnableKickFromZone(true);
				}
				else if (String.Compare(_disableKickSafeZoneAnimEvent, eventName) == 0)
				{
					_currentSafeZone.EnableKickFromZone(false);
				}
			}
		}

		private void OnExitedSafeZoneEvent(NpcSafeZone.ExitedSafeZoneEvent e)
		{
			_isInSafeZone = false;
			// Restores travel speed after entry set it to zero. Clearing the target zone makes the
			// next DoUpdate search, subject to the throttle.
			NPC.SetTargetSpeed(_moveToSafeZoneSpeed);
			_animator.SetTrigger(_exitSafeZoneAnimTrigger);
			_currentSafeZone = null;
			_currentSafeZoneTarget = null;
		}

		#endregion
		
	    #region Public Methods
	    
		
		// Called after we have successfully entered a safe zone.
		private void OnEnteredSafeZone(NpcSafeZone safeZone)
		{
			// Clearing both the forced target and NPC.Target ends pursuit, and a speed of zero
			// holds the NPC in the zone.
			_isInSafeZone = true;
			if (_targetPlayerElement != null)
			{
				_targetPlayerElement.ForcedTarget = null;
			}

			NPC.Target = null;
			NPC.SetTargetSpeed(0f);
			_animator.SetTrigger(_enterSafeZoneAnimTrigger);
			_currentSafeZone = safeZone;


			_isInSafeZone = true;
			if (_targetPlayerElement != null)
			{
				_targetPlayerElement.ForcedTarget = null;
			}
			NPC.Target = null;
			NPC.SetTargetSpeed(0f);
			_animator.SetTrigger(_enterSafeZoneAnimTrigger);
			_currentSafeZone = safeZone;
		}

		private void OnCollisionEnter(Collision other)
		{
			var safeZone = other.gameObject.GetComponent<NpcSafeZone>();
			if (safeZone != null)
			{
				_lastSafeZoneTriedToEnter = safeZone;
				if (safeZone.TryEnterSafeZone(NPC))
				{
					OnEnteredSafeZone(safeZone);
				}
				else
				{
					// A zone that refused entry is dropped as the goal, and the next search skips
					// it once through _lastSafeZoneTriedToEnter.
					_currentSafeZoneTarget = null;
				}
			}
		}

		private void FindSafeZone(NpcSafeZone ignored)
		{
			// At most one search per _waitTimeBetweenSafeZoneSearches seconds.
			if (Time.time < _nextSafeZoneSearchTime)
			{
				return;
			}

			var safeZones = FindObjectsOfType<NpcSafeZone>();
			if (safeZones.Length == 0)
			{
				return;
			}

			// Find nearest enterable safe zone.
			var position = transform.position;
			NpcSafeZone nearestSafeZone = null;
			var nearestSqrDistance = float.MaxValue;
			for (var i = 0; i < safeZones.Length; ++i)
			{
				if (ignored == safeZones[i])
				{
					continue;
				}
				var sqrDistance = (safeZones[i].transform.position - position).sqrMagnitude;
				// Compares squared distances. Zones 4 and 9 units away give 16 and 81, so the
				// nearer one wins if CanEnterSafeZone allows it.
				if (sqrDistance < nearestSqrDistance && safeZones[i].CanEnterSafeZone(NPC))
				{
					nearestSafeZone = safeZones[i];
					nearestSqrDistance = sqrDistance;
				}
			}

			// Follow if nearest safe zone is found.
			if (nearestSafeZone != null)
			{
				NPC.Waypoint = nearestSafeZone.transform.position;
				if (_targetPlayerElement != null)
				{
					// Points the targeting element at the zone, so the NPC heads there instead of
					// toward the player.
					_targetPlayerElement.ForcedTarget = nearestSafeZone.gameObject;
				}
			}

			// Later try again.
			_currentSafeZoneTarget = nearestSafeZone;
			_lastSafeZoneTriedToEnter = null;
			_nextSafeZoneSearchTime = Time.time + _waitTimeBetweenSafeZoneSearches;
		}
		#endregion
	}
}
