/*
 * Keeps one camera motor that concrete subclasses drive each frame through DoMotorUpdate, plus a
 * small component that hands its collider to that motor as a repeller. Camera zones sit in an
 * insertion-ordered linked list, and the first active entry is the active zone. Update runs the
 * motor only once the camera is enabled and ReadyToGo is set, unless the motor is a simulation.
 * Initialize waits on the same flag before it sets clip planes and camera masks. After all scenes
 * load, the motor picks up the level's override tracking transform, refreshes clip planes and
 * warps, and static helpers do nothing while Instance is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Playful.SuperLucky.Camera
{
	/// <summary>
	/// Registers this object's collider with the motor once, in Start; if the motor has no Instance
	/// yet or there is no collider, nothing is registered and there is no later retry.
	/// </summary>
	public class CameraRepeller : MonoBehaviour
	{
		void Start()
		{
			var col = this.GetComponent<Collider>();

			if (CameraMotor.Instance != null && col != null)
			{
				CameraMotor.Instance.RegisterRepeller(col);
			}
		}
	}
}

namespace Playful.SuperLucky.Camera
{
	/// <summary>
	/// Subclasses supply DoMotorUpdate and may override CalculatePositionFromOrigin, Warp, Awake,
	/// InternalStart and OnAllScenesLoaded; this base holds zones, freezes, repellers, clip planes
	/// and wall avoidance.
	/// </summary>
	public abstract class CameraMotor : MonoBehaviour
	{
		/// <summary>
		/// Far clip distance used when there is no linear fog and the level's clip plane type is
		/// not Value.
		/// </summary>
		public const float ArbitraryLongDrawDistance = 5000f;
		public static CameraMotor Instance { get; private set; }

		protected CameraZone _lastZone;

		protected List<Collider> _repellerColliders = new List<Collider>();

		[SerializeField] private Color _backgroundColor = Color.black;

		private float _freezeDuration = 0.15f;

		public float LastLevelLoad => _lastLevelLoad;
		public float TargetPositionFreezeTime { get; set; }
		/// <summary>
		/// Compared directly against TargetPositionFreezeTime; FreezeTargetPosition only ever
		/// extends this time, never shortens it.
		/// </summary>
		public bool IsTargetPositionFrozen => UnityEngine.Time.time < TargetPositionFreezeTime;
		public float FreezeTime { get; set; }
		/// <summary>
		/// Stays true for _freezeDuration past FreezeTime, e.g. FreezeTime 10.0 gives a frozen
		/// camera until 10.15.
		/// </summary>
		public bool IsFrozen => UnityEngine.Time.time < FreezeTime + _freezeDuration;

		private float _shakeIntensity = 0.1f;
		private float _shakeDecayFactor = 1;

		[HideInInspector] public FlatScreenCameraSettings FlatScreenDefaultSettings;
		[HideInInspector] public VrCameraSettings        DefaultVrSettings;

		public                    float           YawRotation { get; private set; }
		public                    Transform       CenterAnchor { get; private set; }
		public                    float           LastZoneRemoval { get; private set; }
		/// <summary>
		/// List order is priority: zones added earlier stay ahead of zones added later, and the
		/// first active one wins.
		/// </summary>
		private readonly          LinkedList<CameraZone> _zonePriorityList = new LinkedList<CameraZone>();
		public                    CameraZone      ActiveZone
		{
			get
			{
				// Walks from the head and skips destroyed or inactive zones, e.g. [A inactive, B,
				// C] yields B; an empty list or no active zone yields null.
				for (var node = _zonePriorityList.First; node != null; node = node.Next)
				{
					var zone = node.Value;
					if (zone != null && zone.gameObject.activeInHierarchy)
					{
						return zone;
					}
				}

				return null;
			}
		}

		public     bool UnderExternalControl
		{
			get
			{
				var currentZone = ActiveZone;
				// False when there is no active zone; otherwise true for an ExternalControl zone
				// or for any zone that disallows outside motion.
				return currentZone != null && (currentZone.ActiveZoneType == CameraZone.ZoneType.ExternalControl || currentZone.AllowsForOutsideMotion == false);
			}
		}

		public bool ReadyToGo { get; set; }

		/// <summary>
		/// Reset to -1 on every change to the zone list.
		/// </summary>
		private int _lastSettingsFrame = -1;

		public UnityEngine.Camera MyCamera;
		public Transform CameraTransform;

		public  PlayerController Tracking;
		/// <summary>
		/// Taken from the active level settings after scenes load; GetTrackingPosition prefers it
		/// over Tracking.
		/// </summary>
		private Transform        _overrideTrackingTransform;
		protected bool           _basePositionOverride;
		protected Vector3        _overriddenBasePosition;

		private PlayerController _tracking;

		[SerializeField] private bool _enableWallCollisions;

		public float CollisionSpherecastRadius = .25f;
		public float CollisionSpherecastDistance = 3f;
		public float CollisionSpherecastDampDistance = 2f;
		
		private float _lastLevelLoad;
		private float _shakeDuration, _shakeTimeRemaining;
		private float _shakeStartTime;

		[SerializeField] protected bool _isSimulation;
		protected                  Vector3       _targetPosition;
		protected                  Vector3       _lastTargetPosition;
		/// <summary>
		/// Set from the player's last ground contact height; GetAxisBaseHeightOffset measures
		/// heights relative to it.
		/// </summary>
		[HideInInspector] public   float         BaseAxisHeight = 0;
		public                     Vector3       Velocity;

		/// <summary>
		/// Both timestamps are held at the current time in Update while the motor is ready but the
		/// camera is disabled.
		/// </summary>
		protected                  float _lastPossibleMotionTime;
		protected                  float _lastPossibleInputTime;
		
		/// <summary>
		/// Subclasses read the flag and position; ReleaseBasePositionOverride and Reset both clear
		/// the flag.
		/// </summary>
		public void SetBasePositionOverride(Vector3 overriddenBasePosition)
		{
			_basePositionOverride = true;
			_overriddenBasePosition = overriddenBasePosition;
		}

		public void ReleaseBasePositionOverride()
		{
			_basePositionOverride = false;
		}

		protected void SetAxisBaseHeight()
		{
			// Needs PlayerController.Instance to exist when called.
			this.BaseAxisHeight = PlayerController.Instance.LastGroundContactPosition.y;
		}

		protected float GetAxisBaseHeightOffset(Vector3 trackingPoint)
		{
			// E.g. a tracking point at y 5 with BaseAxisHeight 2 gives an offset of 3; points
			// below the base give negative values.
			return trackingPoint.y - this.BaseAxisHeight;
		}

		/// <summary>
		/// * NOTE: DOESN'T WORK FOR VR
		/// </summary>
		/// <param name="zone"></param>
		/// <returns></returns>
		protected FlatScreenCameraSettings GetFlatScreenCameraSettingsForZone(CameraZone zone)
		{
			// Falls back to the manager's defaults both for no zone and for a zone that has no
			// flat-screen settings.
			if (zone == null || zone.FlatScreenZoneSettings == null)
			{
				return CameraManager.Instance.DefaultFlatScreenCameraSettings;
			}
			
			return zone.FlatScreenZoneSettings;
		}

		//testing only
		public void ClearZoneList()
		{
			_zonePriorityList.Clear();
		}

		public void SetRotation(float yaw)
		{
			this.YawRotation = yaw;
			// Builds the rotation from yaw about world up alone, so any pitch or roll on this
			// transform is discarded.
			this.transform.rotation = Quaternion.AngleAxis(yaw, Vector3.up);
		}

		public static void AddZone(CameraZone zone)
		{
			if (Instance != null)
			{
				Instance.AddZoneInternal(zone);
			}
		}

		private void AddZoneInternal(CameraZone zone)
		{
			if (zone != null)
			{
				// Duplicates are ignored, so a zone that is re-added keeps its original priority.
				if (_zonePriorityList.Contains(zone) == false)
				{
					_lastSettingsFrame = -1;
					_zonePriorityList.AddLast(zone);
				}
			}
		}

		public static void RemoveZone(CameraZone zone)
		{
			if (Instance != null)
			{
				Instance.RemoveZoneInternal(zone);
			}
		}

		public static void RemoveAllZones()
		{
			if (Instance != null)
			{
				Instance.RemoveAllZonesInternal();
			}
		}

		private void RemoveAllZonesInternal()
		{
			_zonePriorityList.Clear();
			_lastSettingsFrame = -1;
			// Stamps LastZoneRemoval even when the list was already empty, unlike
			// RemoveZoneInternal, which stamps only on an actual removal.
			LastZoneRemoval = UnityEngine.Time.time;
		}

		private void RemoveZoneInternal(CameraZone zone)
		{
			if (_zonePriorityList.Remove(zone))
			{
				_lastSettingsFrame = -1;
				LastZoneRemoval = UnityEngine.Time.time;
			}
		}

		/// <summary>
		/// Return the camera to posing behind tracked thing with no smoothing
		/// </summary>
		public static void WarpToTrack()
		{
			if (Instance != null)
			{
				Instance.Warp();
			}
		}

		public static void FreezeTargetPosition(float duration)
		{
			if (Instance != null)
			{
				float freeze = UnityEngine.Time.time + duration;
				// E.g. an existing freeze until 12 with now 10 and duration 1 gives 11, so the
				// freeze until 12 stays.
				Instance.TargetPositionFreezeTime = Mathf.Max(Instance.TargetPositionFreezeTime, freeze);
			}
		}

		public static void WarpAndFreeze(Vector3 targetTrackingPosition, bool fade = true, bool ignoreGrounded = false)
		{
			if (Instance != null)
			{
				// Computes the position from the given origin first, then warps with
				// recalculatePosition false so that position is not recomputed, and starts the
				// short IsFrozen window.
				Instance.CalculatePositionFromOrigin(targetTrackingPosition, ignoreGrounded);
				Instance.Warp(recalculatePosition: false);
				Instance.FreezeTime = UnityEngine.Time.time;
				if (fade)
				{
					throw new NotImplementedException("CameraMotor::WarpAndFreeze fading behavior not yet supported");
				}
			}
		}

		public virtual void CalculatePositionFromOrigin(Vector3 origin, bool ignoreGrounded = false)
		{

		}

		protected virtual void Awake()
		{
			// A disabled motor neither becomes Instance nor subscribes to scene loading.
			if (!this.enabled)
			{
				return;
			}

			// Simulation copies of the motor never replace the live Instance.
			if (!_isSimulation)
			{
				Instance = this;
			}

			// Needs CameraManager.Instance and its CinemachineBrain to exist during Awake.
			CenterAnchor = CameraManager.Instance.CinemachineBrain.transform;

			GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
		}

		private void OnDestroy()
		{
			GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
		}

		private void Update()
		{
			// A simulation runs as soon as the camera is enabled; a live motor must also have
			// ReadyToGo.
			if (CameraManager.Instance.CameraEnabled && (_isSimulation || ReadyToGo))
			{
				DoMotorUpdate();
			}
            else if (ReadyToGo && !CameraManager.Instance.CameraEnabled)
            {
                // While the camera is disabled, both timestamps follow the clock, so time measured
                // from them only counts from re-enabling.
                _lastPossibleMotionTime = UnityEngine.Time.time;
                _lastPossibleInputTime = UnityEngine.Time.time;
            }
		}
		
		public void SetCameraShake()
		{

		}

		// Abstract method that should be called from the cameraManager
		public abstract void DoMotorUpdate();

		/// <summary>
		/// A null camera is skipped; otherwise planes, background colour and skybox clearing are
		/// applied together.
		/// </summary>
		private void RefreshClipPlanes(UnityEngine.Camera currentCamera, float farClipPlane, float nearClipPlane)
		{
			if (currentCamera == null)
			{
				return;
			}

			//in unlit mode, easier and more stable to always render this way from near plane to far plane
			currentCamera.farClipPlane = farClipPlane;
			currentCamera.nearClipPlane = nearClipPlane;
			currentCamera.backgroundColor = _backgroundColor;
			currentCamera.clearFlags = CameraClearFlags.Skybox;
		}

		private void RefreshFarClipPlanes()
		{
			// Without active level settings, the clip planes keep their current values.
			if (GameConfiguration.Instance.ActiveLevelSettings == null)
			{
				return;
			}

			// draw as far as fog extends, or an arbitrarily long distance if no fog is in place
			float farClipPlane = (RenderSettings.fog && RenderSettings.fogMode == FogMode.Linear) ? RenderSettings.fogEndDistance : ArbitraryLongDrawDistance;
			float nearClipPlane = GameConfiguration.Instance.ActiveLevelSettings.NearClipPlane;

			// special case: if using clipping plane type "value," override with
			if (GameConfiguration.Instance.ActiveLevelSettings.ClipPlaneType == LevelSettings.LevelClipPlaneType.Value)
			{
				// Value mode replaces the fog-derived far plane, e.g. fog ending at 300 with
				// FarClipPlane 800 gives 800; the near plane always comes from the level.
				farClipPlane = GameConfiguration.Instance.ActiveLevelSettings.FarClipPlane;
			}

			// Applies the same planes to the motor's camera and to the camera on the Cinemachine
			// brain anchor, if that anchor exists.
			UnityEngine.Camera currentCamera = this.CameraTransform.GetComponent<UnityEngine.Camera>();
			this.RefreshClipPlanes(currentCamera, farClipPlane, nearClipPlane);

			if (this.CenterAnchor != null)
			{
				this.RefreshClipPlanes(this.CenterAnchor.GetComponent<UnityEngine.Camera>(), farClipPlane, nearClipPlane);
			}
		}

		/// <summary>
		/// Coroutine started from Start that polls once per frame until ReadyToGo is set, or runs
		/// at once for a simulation.
		/// </summary>
		protected IEnumerator Initialize()
		{
			// we no longer initialize on awake, rather we wait for this flag to ask us to so
			while (!ReadyToGo && !_isSimulation)
			{
				yield return null;
			}

			RefreshFarClipPlanes();

			// ensure we don't render UI layer objects, as  those are handled by underlying main camera
			int noUIMask = ~(1 << LayerMask.NameToLayer("UI"));

			// disable event mask so object doesn't receive triggers from any click or touch events in front of it, including invisible zones like shadow platforms
			MyCamera.eventMask = 0;

			// set the culling mask
			MyCamera.cullingMask &= noUIMask;

			// Marks the camera with a PointOfInterest of type Camera.
			var pointOfInterest = MyCamera.EnsureComponent<PointOfInterest>();
			pointOfInterest.Type = PointOfInterestType.Camera;
            
			MyCamera.useOcclusionCulling = Playful.Unity.Config.ConfigUtility.IsBoolSet("useOcclusionCulling");
            // Occlusion culling and depth texture both come from config flags; depth texture is
            // off when disableDepthTexture is set, otherwise it uses the graphics default.
            MyCamera.depthTextureMode = Playful.Unity.Config.ConfigUtility.IsBoolSet("disableDepthTexture") ? DepthTextureMode.None : Playful.Unity.Utility.GraphicsSettings.GetDepthTextureMode();
		}

		/// <summary>
		/// Hook for subclasses; the base version only starts Initialize.
		/// </summary>
		protected virtual void InternalStart()
		{
			StartCoroutine(this.Initialize());
		}

		private void Start()
		{
			// Keeps the motor across scene loads when the manager is configured that way.
			if (CameraManager.SetAsDoNotDestroy)
			{
				DontDestroyOnLoad(this.gameObject);
			}
			
			InternalStart();
		}

		/// <summary>
		/// Payload broadcast by the base Warp, with DoNotResetZones false.
		/// </summary>
		public class CameraWarpEvent
		{
			public CameraWarpEvent(CameraMotor motor, bool doNotResetZones = false)
			{
				Motor = motor;
				DoNotResetZones = doNotResetZones;
			}

			public CameraMotor Motor { get; private set; }
			public bool DoNotResetZones { get; private set; }
		}

		public enum CameraMode
		{
			Boxed,
			AxisLocked
		}

		/// <summary>
		/// The base version ignores both flags and only broadcasts the warp event; overrides do the
		/// repositioning.
		/// </summary>
		public virtual void Warp(bool recalculatePosition = true, bool ignoreGrounded = true)
		{
            Playful.Unity.Events.GlobalEvents.Node.SendEvent(new CameraMotor.CameraWarpEvent(this, false));
		}

		/// <summary>
		/// Runs in order: override tracking transform, clip planes, warp, then clear the
		/// mid-transition flag; without level settings, the previous override transform is kept.
		/// </summary>
		protected virtual void OnAllScenesLoaded()
		{
			if (!this.enabled)
			{
				return;
			}

			if (GameConfiguration.Instance.ActiveLevelSettings != null)
			{
				_overrideTrackingTransform = GameConfiguration.Instance.ActiveLevelSettings.OverrideTargetTransform;
			}

			RefreshFarClipPlanes();
			Warp();
			GameConfiguration.CameraIsMidSceneTransition = false;
		}

		public void RegisterRepeller(Collider _collider)
		{
			// No duplicate or null check here; destroyed colliders are pruned later by
			// GetPointOutsideRepeller.
			_repellerColliders.Add(_collider);
		}
		
		/// <summary>
		/// Unity also calls a method with this name in the editor when the component is reset.
		/// </summary>
		public void Reset()
		{
			_repellerColliders.Clear();
			_basePositionOverride = false;
		}

		/// <summary>
		/// Walks backwards so RemoveAt on destroyed colliders skips nothing. For each box
		/// containing the target, it measures from the motor's own position to the min and max
		/// faces and moves the target along the single nearest axis. E.g. bounds (0,0,0)-(10,10,10)
		/// with the motor at (2,5,5): min gaps (2,5,5) keep x and flip to (-2,0,0), max gaps
		/// (8,5,5) are not closer, so target.x becomes 0.
		/// </summary>
		protected Vector3 GetPointOutsideRepeller(Vector3 targetPosition)
		{
			for (int i = _repellerColliders.Count - 1; i >= 0; i--)
			{
				var col = _repellerColliders[i];

				if (col == null)
				{
					_repellerColliders.RemoveAt(i);
					continue;
				}

				if (col.bounds.Contains(targetPosition))
				{
					Vector3 aboveDamper = transform.position - col.bounds.min;

					// Find the smallest of the three axes
					var smallestAxis = Mathf.Min(aboveDamper.x, aboveDamper.y, aboveDamper.z);

					// Set the other two axes to zero, keep the smallest axis
					if (aboveDamper.x > smallestAxis)
					{
						aboveDamper.x = 0;
					}

					if (aboveDamper.y > smallestAxis)
					{
						aboveDamper.y = 0;
					}

					if (aboveDamper.z > smallestAxis)
					{
						aboveDamper.z = 0;
					}

					// invert in same direction
					aboveDamper *= -1f;

					// Gaps to the max faces; when one is closer, the positive offset pushes
					// outward through the max face without inversion.
					Vector3 underDamper = col.bounds.max - transform.position ;
					
					// Find the smallest of the three axes
					var smallestAxis2 = Mathf.Min(underDamper.x, underDamper.y, underDamper.z);
					
					// Strict comparison, so a tie keeps the min-face result.
					if (smallestAxis2 < smallestAxis)
					{
						aboveDamper = underDamper;
						
						// Set the other two axes to zero, keep the smallest axis
						if (aboveDamper.x > smallestAxis2)
						{
							aboveDamper.x = 0;
						}

						if (aboveDamper.y > smallestAxis2)
						{
							aboveDamper.y = 0;
						}

						if (aboveDamper.z > smallestAxis2)
						{
							aboveDamper.z = 0;
						}
					}
					
					// Only one axis of the target is changed, chosen x before y before z; if every
					// component is zero, target.z is set to the motor's z.
					if (aboveDamper.x != 0)
					{
						targetPosition.x = transform.position.x + aboveDamper.x;
					}
					else if (aboveDamper.y != 0)
					{
						targetPosition.y = transform.position.y + aboveDamper.y;
					}
					else
					{
						targetPosition.z = transform.position.z + aboveDamper.z;
					}
				}
			}

			return targetPosition;
		}

		/// <summary>
		/// Adjusts only the x component. A right-hand hit adds a negative amount, e.g. a hit 1.25
		/// away with distance 3 and radius 0.25 adds 1.25 - 3.25 = -2, and a left-hand hit adds a
		/// positive amount.
		/// </summary>
		public Vector3 ApplyCollisionAvoidance(Vector3 deltaTargetPosition)
		{
			// new collision avoidance technique: simple X collision avoidance
			if (_enableWallCollisions)
			{
				float overhangDistance = 0;
				RaycastHit hit;
				
				// things to the right
				if (Physics.SphereCast(this.transform.position, CollisionSpherecastRadius, Vector3.right, out hit, CollisionSpherecastDistance))
				{
					overhangDistance += (hit.point - this.transform.position).magnitude - (CollisionSpherecastDistance + CollisionSpherecastRadius);
				}

				// things to the left
				if (Physics.SphereCast(this.transform.position, CollisionSpherecastRadius, Vector3.left, out hit, CollisionSpherecastDistance))
				{
					overhangDistance -= (hit.point - this.transform.position).magnitude - (CollisionSpherecastDistance + CollisionSpherecastRadius);
				}

				// something is there 
				if (overhangDistance != 0 && Mathf.Sign(deltaTargetPosition.x) != Mathf.Sign(overhangDistance))
				{
					var lerpFactor = Mathf.Sign(overhangDistance) * Mathf.Min(Mathf.Abs(overhangDistance), Mathf.Abs(Velocity.z));
					// E.g. overhang -2, Velocity.z 0.5, delta.x 1 and damp distance 2 give target
					// -0.5 and t 1, so delta.x becomes -0.5; Mathf.Lerp clamps t to 1.
					deltaTargetPosition.x = Mathf.Lerp(deltaTargetPosition.x, lerpFactor, Mathf.Abs(overhangDistance) / this.CollisionSpherecastDampDistance);
				}
			}

			return deltaTargetPosition;
		}

		/// <summary>
		/// Order of precedence: the level's override transform, then the tracked player, then the
		/// world origin.
		/// </summary>
		public Vector3 GetTrackingPosition()
		{
			if (_overrideTrackingTransform != null)
			{
				return _overrideTrackingTransform.position;
			}

			if (Tracking != null)
			{
				return this.Tracking.transform.position;
			}

			return Vector3.zero;
		}
	}
}
