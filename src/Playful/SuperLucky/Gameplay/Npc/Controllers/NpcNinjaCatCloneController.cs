/*
 * Moves a boss clone around an origin in bursts. After _durationBetweenMovement it fires a
 * telegraph animation trigger. It starts moving only when the animation reports the move event
 * through AnimationEffects, then travels a set fraction of the spline and stops again. Without a
 * spline, it circles the origin instead. Init must run before DoUpdate moves anything, because it
 * sets the origin and fetches the health components. MakeInvulnerable and MakeVulnerable switch
 * health, the hit-kill response and a shell object that follows the clone.
 */
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Character;
using UnityEngine;
using System;
using Playful.SuperLucky.Gameplay.Npc;
using Playful.Events;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Gameplay.Player;


namespace Playful.SuperLucky.Gameplay.Npc.Controllers
{
	public class NpcNinjaCatCloneController : NPCControllerElement
	{
	    #region Serialized
		
            [SerializeField]
            private GameObject _invulnerableShellPrefab;
            [SerializeField]
            private AnimationEffects _animationEffects;
	        [SerializeField]
            private float _rotationSpeed = 270f;
	        [SerializeField]
	        private float _splineAmountToMoveBeforeStop = 0.25f;
	        [SerializeField]
	        private float _durationBetweenMovement = 2.0f;
	        [SerializeField]
		    private string _telegraphMoveAnimTrigger = "Telegraph_Move";
	        [SerializeField]
	        private string _moveAnimationEvent = "Move";
	        [SerializeField]
	        private LineRenderer3D _lineRenderer;
		#endregion
		
        #region Fields

	        
		    private NpcNinjaCatBossController _owner;
		    private GameObject _invulnerableShell;

	        private Spline _splineToFollow;
	        /// <summary>
	        /// Spline parameter wrapped to [0,1], used to sample the position.
	        /// </summary>
	        private float _splineSampleTime;
	        /// <summary>
	        /// Keeps growing across wraps, so the stop distance still works when the wrapped value
	        /// resets from 1 to 0.
	        /// </summary>
	        private float _unclampedSplineSampleTime;
	        private float _cloneMovementTimer;
	        /// <summary>
	        /// Unclamped parameter at the last stop. Each burst ends _splineAmountToMoveBeforeStop
	        /// past it.
	        /// </summary>
	        private float _splineLastSampleStopTime;

	        private bool _shouldMove;
	        private bool _telegraphAnimTriggered = false;
	        private CharacterHealth _characterHealth;
	        private ResponseKillsPlayerOnHitElement _responseKillsPlayerOnHitElement;

	        private Transform _originTransform;
	        public Vector3 Position => NPC.transform.position;
            public Quaternion Rotation => NPC.transform.rotation;
        #endregion

	    #region Unity Methods
	        
		    private void Start()
		    {
			    _animationEffects.AnimationCallback += KeyFrameEventCallback;
		    }
	        #endregion
	        
        #region Public Methods
		public void Init(NpcNinjaCatBossController owner, Spline splineToFollow, LineRenderer3D lineRenderer)
        {
        	_owner = owner;
        	Init(owner.transform, splineToFollow, lineRenderer);
        }

		public void Init(Transform origin, Spline splineToFollow, LineRenderer3D lineRenderer)
		{
			_originTransform = origin;
			_splineToFollow = splineToFollow;
			// Starts at the spline parameter closest to the current position, searched over 0..1,
			// or at 0 when there is no spline.
			_splineSampleTime = _splineToFollow != null ? _splineToFollow.GetClosestPointParam(transform.position, 5, 0f, 1f, 0.01f) : 0f;
			_unclampedSplineSampleTime = _splineSampleTime;
			_splineLastSampleStopTime = _splineSampleTime;

			// The timer starts full, so the first telegraph waits one whole interval.
			_cloneMovementTimer = _durationBetweenMovement;
			_shouldMove = false;
			_lineRenderer = lineRenderer ;
			_characterHealth = GetComponent<CharacterHealth>();
			_responseKillsPlayerOnHitElement = GetComponent<ResponseKillsPlayerOnHitElement>();

			if (_lineRenderer != null)
			{
				// Draws the line from the clone to the origin.
				_lineRenderer.SetLineRendererPoints(transform, _originTransform);
				_lineRenderer.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Destroys the shell and the line renderer's GameObject passed to Init, so the clone owns
		/// both.
		/// </summary>
		private void OnDestroy()
        {
            if (_invulnerableShell != null)
            {
                Destroy(_invulnerableShell);
            }
            if (_lineRenderer != null)
            {
	            Destroy(_lineRenderer.gameObject);
            }
        }

		#endregion
		
		#region NPCControllerElement Methods
		public override void DoUpdate(float deltaTime)
		{
			// The shell follows the clone's position but not its rotation.
			if (_invulnerableShell != null)
			{
				_invulnerableShell.transform.position = Position;
			}

			if (_originTransform != null)
			{
				_cloneMovementTimer -= Time.deltaTime;

				// An empty trigger name removes the telegraph phase, so the clone moves on every
				// update.
				if (_shouldMove || _telegraphMoveAnimTrigger == string.Empty)
				{
					if (_splineToFollow != null)
					{
						transform.position = _splineToFollow.GetPositionOnSpline(_splineSampleTime);
						// _rotationSpeed is in degrees per second; a full turn (360) is the whole
						// spline, so 270 covers three quarters of it each second.
						_splineSampleTime += Time.deltaTime * _rotationSpeed / 360f;
						_unclampedSplineSampleTime += Time.deltaTime * _rotationSpeed / 360f;
						// Wraps to exactly 0 rather than subtracting 1, which drops the overshoot:
						// 1.02 becomes 0.
						_splineSampleTime = (_splineSampleTime > 1.0f) ? 0f : _splineSampleTime;
						// Keeps the clone facing the origin.
						transform.rotation = Quaternion.LookRotation(_originTransform.position - Position);
					}
					else
					{
						var direction = Position - _originTransform.position;
						// Turns the offset about world up by _rotationSpeed * deltaTime degrees,
						// which keeps the radius. At 270°/s and 0.016 s, that is about 4.3° per
						// update.
						direction = Quaternion.AngleAxis(_rotationSpeed * deltaTime, Vector3.up) * direction;
						transform.position = direction + _originTransform.position;
						transform.rotation = Quaternion.LookRotation(-direction);
					}

					// The burst ends once progress passes the last stop plus the step. With a last
					// stop of 0.40 and a step of 0.25, it ends after 0.65. The timer then refills
					// for the next wait.
					float angleSplineSampleTimePlusSplineAmountToMoveBeforeStop = _splineLastSampleStopTime + _splineAmountToMoveBeforeStop;
					if (angleSplineSampleTimePlusSplineAmountToMoveBeforeStop < _unclampedSplineSampleTime)
					{
						_splineLastSampleStopTime = _unclampedSplineSampleTime;
						_cloneMovementTimer = _durationBetweenMovement;
						_shouldMove = false;
					}
				}
				else if (_cloneMovementTimer <= 0f && _telegraphAnimTriggered == false)
				{
					NPC.Visual.TriggerAnim(_telegraphMoveAnimTrigger);
					_telegraphAnimTriggered = true;
				}
			}
		}

		#endregion
		
		
			#region Event Callbacks
		private void KeyFrameEventCallback(string eventName)
		{
			// Only the configured move event starts travel and re-arms the telegraph.
			if (String.Compare(eventName, _moveAnimationEvent) == 0)
			{
				_shouldMove = true;
				_telegraphAnimTriggered = false;
			}
		}
		#endregion

		/// <summary>
		/// Creates the shell from the prefab on first use and then reuses it. Needs Init to have
		/// run, since the health and response components are fetched there.
		/// </summary>
		public void MakeInvulnerable()
		{
			if (_invulnerableShellPrefab != null && _invulnerableShell == null)
			{
				_invulnerableShell = Instantiate(_invulnerableShellPrefab);
			}

			_characterHealth.Invulnerable = true;
			_responseKillsPlayerOnHitElement.CanDamagePlayer = true;

			if (_invulnerableShell != null)
			{
				_invulnerableShell.SetActive(true);
			}

		}

		public void MakeVulnerable()
		{
			// The shell is created here too when missing, so it exists and is hidden afterwards.
			if (_invulnerableShellPrefab != null && _invulnerableShell == null)
			{
				_invulnerableShell = Instantiate(_invulnerableShellPrefab);
			}
			
			_characterHealth.Invulnerable = false;

			_responseKillsPlayerOnHitElement.CanDamagePlayer = false;

			if (_invulnerableShell != null)
			{
				_invulnerableShell.SetActive(false);
			}
		}

	}
}
