/*
 * Collects short-lived contact records for a character and turns them into a ground state, a
 * chosen ground contact, an alternate contact and a per-frame ground movement delta. The records
 * come from collision callbacks, controller hits and five downward raycasts. Each record is a
 * pooled ContactTracker that keeps the hit point in the hit collider's local space, so later
 * frames can measure how far that surface carried the point. UpdateContactPoints, run from the
 * configured Unity loop, advances a frame counter, traces, then rebuilds the state; records expire
 * 0.15 s after creation or when their collider is removed or disabled. Callers then read
 * GroundDelta, normals and surface settings, and the rebuild may switch the Rigidbody's gravity.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Obstacles;
using Playful.SuperLucky.Gameplay.Platforms;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Core.Pool;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;
using Playful.SuperLucky.Gameplay;

public class GroundCollisionTracker : MonoBehaviour
{
	/// <summary>
	/// One pooled contact record. Init fills it, DeltaPosition and Update refresh the movement of
	/// the stored point at most once per owner frame, and Reset, run as the pool releases it,
	/// detaches it from the owner and any mover.
	/// </summary>
	public class ContactTracker
    {
		/// <summary>
		/// Set when the hit body carries a MoveTrackedObjectsWithMe; while set, that component is
		/// told to track the owner and this record reports no point delta.
		/// </summary>
		private MoveTrackedObjectsWithMe _mover;

        public GroundCollisionTracker Owner { get; private set; }
        public Transform Tracking { get; private set; }
        public bool PointCanCalculateDeltaPosition { get; private set; }
        public Collider TrackingCollider { get; private set; }
        public Rigidbody TrackingBody { get; private set; }
        public float TrackBeginTime { get; private set; }
        public Vector3 GlobalPosition { get; private set; }
        public Vector3 OffsetPosition { get; private set; }
        public Vector3 GlobalNormal { get; private set; }
        public Vector3 LocalPosition { get; private set; }
        public bool HadTrackingCollider { get; private set; }

        private Vector3 _deltaPosition;
        /// <summary>
        /// Lazily recomputed: CurrentFrame rises once per UpdateContactPoints, so the first read in
        /// a frame recalculates and later reads in that frame return the cached vector. With no
        /// Owner the last stored value is returned unchanged.
        /// </summary>
        public Vector3 DeltaPosition
        {
            get
            {
                if (Owner != null && Owner.CurrentFrame != _lastCalculationFrame)
                    CalculateDeltaPosition();
                return _deltaPosition;
            }
        }

        private Transform _lastParent;
        private int _lastCalculationFrame = -1;

        private bool _hasReadSurfaceSettings = false;
        private SurfaceSettings _lastSettings = null;
        private SurfaceModifier _lastModifier = null;

        public ContactType ContactType { get; private set; }

        public SurfaceSettings ExistingSurfaceInfo { get { return _lastSettings; } }
        public SurfaceModifier ExistingSurfaceModifier { get { return _lastModifier; } }

        /// <summary>
        /// Read once per Init: the first access looks for a SurfaceModifier on the tracked
        /// transform and falls back to the Normal surface settings when there is none. Init marks
        /// it as read when it was already handed a modifier.
        /// </summary>
        public SurfaceSettings SurfaceInfo
        {
            get
            {
                if (!_hasReadSurfaceSettings)
                {
                    _hasReadSurfaceSettings = true;
                    if (Tracking != null)
                    {
                        _lastModifier = Tracking.GetComponent<SurfaceModifier>();

                        if (_lastModifier != null)
                            _lastSettings = _lastModifier.CombinedSettings;
                        else
                            _lastSettings = SurfaceModifier.GetSurfaceSettings(SurfaceType.Normal);
                    }
                    else if (_lastSettings == null)
                    {
                        _lastSettings = SurfaceModifier.GetSurfaceSettings(SurfaceType.Normal);
                        _lastModifier = null;
                    }
                }
                return _lastSettings;
            }
        }

        public bool IsGroundContact { get { return ContactType == ContactType.Ground; } }
        public bool IsSlideContact { get { return ContactType == ContactType.Slope; } }
        public bool IsWallContact { get { return ContactType == ContactType.Wall; } }

		/// <summary>
		/// Recalculation runs first so the stored position and frame stamp advance to this frame;
		/// the result is then replaced with the given delta, which CalculateGroundState uses to
		/// pass movement from the previous active contact to a new one.
		/// </summary>
		public void TakeDelta(Vector3 delta)
		{
			CalculateDeltaPosition();
			_deltaPosition = delta;
		}

        public void ClearDeltaPosition()
        {
            CalculateDeltaPosition();
            _deltaPosition.Set(0, 0, 0);
        }

        /// <summary>
        /// Moves the stored local point through the tracked transform into world space and
        /// subtracts the previous world position; a platform that slid 0.1 on x since the last
        /// calculation gives (0.1, 0, 0). A modifier with a nonzero DeltaPerSecond adds that
        /// vector, rotated by the modifier's rotation, times the frame time.
        /// </summary>
        private void CalculateDeltaPosition()
		{
            Transform currentParent = Tracking == null ? null : Tracking.parent;

            // The parent is compared only when it changes; if the tracked transform, with a body
            // attached, now sits under the owner, delta tracking stops for the rest of this
            // record's life.
            if (currentParent != _lastParent)
            {
                _lastParent = currentParent;

                if (Tracking != null && TrackingBody != null && PointCanCalculateDeltaPosition && HelperFunctions.IsDeepChildOf(Tracking, Owner.transform))
                    PointCanCalculateDeltaPosition = false;
            }

            if (PointCanCalculateDeltaPosition && Tracking != null)
            {
                _lastCalculationFrame = Owner.CurrentFrame;

                Vector3 oldGlobalPosition = GlobalPosition;
                GlobalPosition = Tracking.TransformPoint(LocalPosition);
                _deltaPosition = GlobalPosition - oldGlobalPosition;

                if (_lastModifier != null)
                {
                    if (_lastModifier.DeltaPerSecond.sqrMagnitude > 0)
                        _deltaPosition += _lastModifier.transform.rotation * _lastModifier.DeltaPerSecond * Time.deltaTime;
                }
            }
            else
                _deltaPosition.Set(0, 0, 0);
		}

		public void Update()
		{
			// Only ground and slope records refresh every frame; wall and ceiling records compute
			// a delta only when DeltaPosition is read.
			if (IsGroundContact || IsSlideContact)
			{
				if (Owner.CurrentFrame != _lastCalculationFrame)
					CalculateDeltaPosition();
			}
        }

        /// <summary>
        /// Fills a record from one contact. The chosen collider and body decide whether a point
        /// delta can be measured, the point is stored in the tracked transform's local space, and
        /// the frame stamp is set with a zero delta, so reads in the same frame return zero.
        /// </summary>
        public void Init(GroundCollisionTracker owner, Vector3 point, Vector3 normal, Rigidbody hitBody, Collider thisCollider, Collider otherCollider, SurfaceModifier _existingModifier = null)
		{
            Owner = owner;

            // If the hit collider lies in the owner's own hierarchy, the owner's collider is
            // tracked instead; with no other collider the owner's collider is tracked, and with
            // neither nothing is.
            if (otherCollider != null)
            {
                TrackingCollider = HelperFunctions.IsDeepChildOf(otherCollider.transform, owner.transform) ? thisCollider : otherCollider;
            }
            else if (thisCollider != null)
            {
                TrackingCollider = thisCollider;
            }
			else
				TrackingCollider = null;

            if (TrackingCollider != null)
                Tracking = TrackingCollider.transform;
            else
                Tracking = null;

            HadTrackingCollider = TrackingCollider != null;

            TrackingBody = hitBody;

			Rigidbody hitRigidbody = hitBody;
            if (hitRigidbody != null)
            {
                _mover = hitRigidbody.GetComponent<MoveTrackedObjectsWithMe>();
            }

            // A mover moves the owner itself, so the point delta is off. Otherwise a delta is
            // measured only with no hit body, a kinematic hit body, or an owner without a
            // Rigidbody; a hit body inside the owner's hierarchy also turns it off below.
            if (_mover != null)
            {
                PointCanCalculateDeltaPosition = false;
                _mover.TrackTransform(Owner.transform);
            }
            else
            {
                PointCanCalculateDeltaPosition = hitRigidbody == null || hitRigidbody.isKinematic || Owner.GetComponent<Rigidbody>() == null;
            }

            if (Tracking != null)
                _lastParent = Tracking.parent;
            else
                _lastParent = null;

            if (hitRigidbody != null && PointCanCalculateDeltaPosition && HelperFunctions.IsDeepChildOf(hitRigidbody.transform, owner.transform))
				PointCanCalculateDeltaPosition = false;

			GlobalNormal = normal;
			GlobalPosition = point;
			Rigidbody ownerBody = owner.GetComponent<Rigidbody>();
			// Offset from the contact point to the owner, using the Rigidbody position when the
			// owner has one.
			OffsetPosition = (ownerBody != null ? ownerBody.position : owner.transform.position) - point;
			
			// When the record tracks the owner's own collider, the normal is negated before it is
			// classified below.
			if (TrackingCollider == thisCollider)
				GlobalNormal = -GlobalNormal;

            if (Tracking != null)
				LocalPosition = Tracking.InverseTransformPoint(GlobalPosition);
			else
				LocalPosition = Vector3.zero;

			TrackBeginTime = Time.time;

            _lastModifier = _existingModifier;
            if (_existingModifier != null)
                _lastSettings = _existingModifier.CombinedSettings;
            else
                _lastSettings = null;

            _hasReadSurfaceSettings = _lastSettings != null;

            _lastCalculationFrame = Owner.CurrentFrame;
            _deltaPosition.Set(0, 0, 0);

            ContactType = ContactTypeFromNormal(GlobalNormal);
            // A slope whose modifier moves things (nonzero DeltaPerSecond) is promoted to ground,
            // so it can be chosen as level ground and its delta followed.
            if (ContactType == ContactType.Slope && _lastModifier != null)
            {
                if (_lastModifier.DeltaPerSecond.sqrMagnitude > 0)
                    ContactType = ContactType.Ground;
            }
        }

        /// <summary>
        /// The mover's tracking of the owner is shared by every record on the same body, so it is
        /// untracked only when no other active record still refers to that mover. Tracking,
        /// TrackingBody and the positions are left as they are; Init overwrites them on reuse.
        /// </summary>
        public void Reset()
        {
            // Check if we can do cleanup
            if (_mover != null)
            {
                bool canUntrack = true;

                if (Owner != null)
                {
                    // Make sure no other contacts are tracking the same thing
                    for (int i = 0; i < Owner._activeContacts.Count; ++i)
                    {
                        ContactTracker contact = Owner._activeContacts[i];
                        if (contact == this)
                            continue;

                        if (contact._mover == _mover)
                        {
                            canUntrack = false;
                            break;
                        }
                    }
                }

                if (canUntrack)
                {
                    _mover.UntrackTransform(Owner.transform);
                }

                _mover = null;
            }

            _lastCalculationFrame = -1;
            Owner = null;
            TrackingCollider = null;
            _hasReadSurfaceSettings = false;
            _lastSettings = null;
        }
    }

    /// <summary>
    /// Collision callbacks add nothing until this many seconds after ClearContactPoints.
    /// </summary>
    public const float TimeAfterClearBeforeAllowingContacts = 0.1f;

    /// <summary>
    /// Normal y thresholds used by ContactTypeFromNormal; 0.64 is about a 50 degree incline and 0.1
    /// about 84 degrees.
    /// </summary>
    public const float MinGroundNormal = 0.64f;
    public const float MinSlideNormal = 0.1f;
    public const float MinWallNormal = -0.1f;

    /// <summary>
    /// For a unit normal the squared cross product with up is 1 minus y squared, so a wall needs
    /// the absolute value of y under about 0.316.
    /// </summary>
    public const float MinWallSqrThreshold = 0.9f;

    public const float MinYForWallContact = 0.15f;

    /// <summary>
    /// Seconds a record lives after Init before BringOutTheDead drops it.
    /// </summary>
    public const float MaxTrackDuration = 0.15f;

    /// <summary>
    /// Horizontal spacing of the four outer ground rays; Start replaces this default.
    /// </summary>
    private float _traceRadius = 0.21f;

    private float _lastClearTime = -1;

    // Contacts that we are tracking
    private List<ContactTracker> _activeContacts = new List<ContactTracker>();

    private Vector3 _bestTraceVertical = Vector3.zero;

    /// <summary>
    /// Records are reused from a pool; the second delegate runs Reset on each record as it is
    /// released.
    /// </summary>
    private Playful.Core.Pool.ObjectPool<ContactTracker> _contactPool = new Playful.Core.Pool.ObjectPool<ContactTracker>(() => { return new ContactTracker(); }, c => c.Reset(), 32, 8);

    public SurfaceModifier ActiveBurrowSurfaceModifier = null;
    public LerpToParent ToShift = null;

    /// <summary>
    /// When false, ShouldMoveWithGroundDelta is always false.
    /// </summary>
    [SerializeField]
    private bool _moveObjectWithGroundDelta = true;

    // Are we on level ground?
    enum GroundState
    {
        None,
        Steep,
        Level,
    }

    /// <summary>
    /// Level comes from a ground contact, Steep from a slope contact, None when neither was found
    /// in the last rebuild.
    /// </summary>
    private GroundState _groundState = GroundState.None;
    public Vector3 BestTraceVertical
	{
		get { return _bestTraceVertical; }
	}

	public bool HasTraceContact
	{
		get; private set;
	}

	public int CurrentFrame
	{
		get; private set;
	}

	public bool OnLevelGround
	{
		get { return _groundState == GroundState.Level; }
	}

    public bool OnSteepGround
	{
		get { return _groundState == GroundState.Steep; }
	}

	public bool OnAnyGround
	{
		get { return _groundState != GroundState.None; }
	}

    public bool HasAnyContacts
	{
		get { return _activeContacts.Count > 0; }
	}

    public bool HasContact
	{
		get { return _activeContact != null; }
	}

	public bool HasAltContact
	{
		get { return _altContact != null; }
	}

	public ContactTracker ActiveContact
	{
		get { return _activeContact; }
	}

	public ContactTracker AltContact
	{
		get { return _altContact; }
	}

	/// <summary>
	/// Zero without an active contact; otherwise reading it may recalculate that contact's delta
	/// for the current frame.
	/// </summary>
	public Vector3 GroundDelta
	{
		get
		{
			if (_activeContact != null)
			{
				return _activeContact.DeltaPosition;
			}

			return Vector3.zero;
		}
	}

	public Vector3 ContactPoint
	{
		get
		{
			if (_activeContact != null)
			{
				return _activeContact.GlobalPosition;
			}

			return Vector3.zero;
		}
	}

	public Vector3 AltContactPoint
	{
		get
		{
			if (_altContact != null)
			{
				return _altContact.GlobalPosition;
			}

			return Vector3.zero;
		}
	}

	public Vector3 AltGroundDelta
	{
		get
		{
			if (_altContact != null)
			{
				return _altContact.DeltaPosition;
			}

			return Vector3.zero;
		}
	}

	public Collider ContactCollider
	{
		get
		{
			if (_activeContact != null)
				return _activeContact.TrackingCollider;
			else
				return null;
		}
	}

    /// <summary>
    /// True only when the option is on, the ground moved this frame, the active contact is ground
    /// rather than slope, and its transform exists and is not inside this object's own hierarchy.
    /// </summary>
    public bool ShouldMoveWithGroundDelta
	{
		get
		{
            if (!_moveObjectWithGroundDelta)
                return false;

            if (GroundDelta.sqrMagnitude == 0)
				return false;

			if (_activeContact == null || _activeContact.IsGroundContact == false)
				return false;

			if (_activeContact.Tracking == null || HelperFunctions.IsDeepChildOf(_activeContact.Tracking, transform))
				return false;

			return true;
		}
	}

	public Vector3 GroundNormal { get; private set; }
	public Vector3 GroundContactPosition { get; private set; }
	public bool TouchingWall
	{
		get; private set;
	}

	public Vector3 WallNormal
	{
		get; private set;
	}

	public SurfaceSettings SurfaceInfo
	{
		get
		{
			if (_activeContact != null)
				return _activeContact.SurfaceInfo;
			else
				return SurfaceModifier.GetSurfaceSettings(SurfaceType.Normal);
		}
	}

	public SurfaceSettings AltSurfaceInfo
	{
		get
		{
			if (_altContact != null)
				return _altContact.SurfaceInfo;
			else
				return SurfaceModifier.GetSurfaceSettings(SurfaceType.Normal);
		}
	}

	public Vector3 AltNormal
	{
		get
		{
			if (_altContact != null)
				return _altContact.GlobalNormal;
			else
				return Vector3.up;
		}
	}
	/// <summary>
	/// Checks every stored record, so it can be true while TouchingWall is false, for walls that
	/// are not walking walls.
	/// </summary>
	public bool IsContactingWall
	{
		get { return _activeContacts.Any(contact => contact.IsWallContact); }
	}

    public Transform TrackableTransform { get; private set; }
    public float LastGroundContact { get; private set; }

    private ContactTracker _activeContact;
    private ContactTracker _lastContact;
	private ContactTracker _altContact;
    private CharacterController CharacterController;

    public int GroundTraceLayer;

    [SerializeField]
    private bool _ignoreGravity;

    /// <summary>
    /// Builds a rotation from a normal's z and x only: pitch from asin of z, roll from asin of
    /// negative x, both converted from radians to degrees. Normal (0, 1, 0) gives identity; z of
    /// 0.5 gives 0.5236 rad, a 30 degree pitch.
    /// </summary>
    public static Quaternion GetRotationPlaneFromNormal(Vector3 normal)
	{
		float degreesForward = Mathf.Asin(normal.z);
        float degreesSide = Mathf.Asin(-normal.x);

		degreesForward *= Mathf.Rad2Deg;
		degreesSide *= Mathf.Rad2Deg;

		return Quaternion.Euler(degreesForward, 0, degreesSide);
	}

	/// <summary>
	/// Walks backward so RemoveAt skips nothing, and clears the active, alternate and last
	/// references to a removed record before it returns to the pool.
	/// </summary>
	public void DropContacts(Transform tracking)
	{
		for (int i = _activeContacts.Count - 1; i >= 0; --i)
		{
			if (_activeContacts[i].Tracking == tracking)
			{
				if (_activeContacts[i] == _activeContact)
					_activeContact = null;
				if (_activeContacts[i] == _altContact)
					_altContact = null;
				if (_activeContacts[i] == _lastContact)
					_lastContact = null;
				_contactPool.ReleaseObject(_activeContacts[i]);
				_activeContacts.RemoveAt(i);
			}
		}
	}

    /// <summary>
    /// Drops records older than MaxTrackDuration and records whose collider was destroyed or
    /// disabled; records made without any collider never count as removed. Only _lastContact is
    /// cleared here because the caller resets the active and alternate contacts straight after.
    /// </summary>
    private void BringOutTheDead()
	{
		for (int i = _activeContacts.Count - 1; i >= 0; --i)
		{
			ContactTracker contact = _activeContacts[i];

			bool outOfDate = Time.time > contact.TrackBeginTime + MaxTrackDuration;
			bool trackingRemoved = contact.HadTrackingCollider && (contact.TrackingCollider == null || !contact.TrackingCollider.enabled);

			if (outOfDate || trackingRemoved)
			{
				if (contact == _lastContact)
					_lastContact = null;
				
				_contactPool.ReleaseObject(contact);
				_activeContacts.RemoveAt(i);
			}
		}
	}

	private void SetGroundContact(ContactTracker contact)
	{
        if (contact.Tracking != null)
		{
			GroundNormal = contact.GlobalNormal;
			GroundContactPosition = contact.GlobalPosition;

			_activeContact = contact;
		}
	}

    /// <summary>
    /// Rebuilds only when there is no active contact, no records, or the oldest record at index 0
    /// has expired; otherwise the previous choice stands and only the last-ground time and
    /// trackable transform are refreshed.
    /// </summary>
    private void CalculateGroundState()
	{
		// Rebuild if the last frame resulted in no active contacts
		bool rebuild = _activeContact == null || _activeContacts.Count == 0 || _activeContacts[0].TrackBeginTime < Time.time - MaxTrackDuration;

		if (rebuild)
		{
			BringOutTheDead();

			ContactTracker lastContact = _activeContact;
			_altContact = _activeContact = null;

            _groundState = GroundState.None;
			TouchingWall = false;

			// Walks newest to oldest. The first ground record found sets Level and wins; a slope
			// is taken only while nothing was found, so a later ground record replaces it. Walking
			// walls become the alternate contact, the oldest visited last and winning, and other
			// leftovers fill that slot only if empty.
			for (int i = _activeContacts.Count - 1; i >= 0; --i)
			{
				ContactTracker contact = _activeContacts[i];
				if (contact.Tracking == null)
					continue;

				if (contact.IsGroundContact)
				{
					if (_groundState != GroundState.Level)
					{
						_groundState = GroundState.Level;
						SetGroundContact(contact);
					}
				}
				else if (contact.IsSlideContact)
				{
					if (_groundState == GroundState.None)
					{
						_groundState = GroundState.Steep;
						SetGroundContact(contact);
					}
				}
				else if (contact.SurfaceInfo.IsWalkingWall)
				{
					TouchingWall = true;
					WallNormal = contact.GlobalNormal;
					_altContact = contact;
				}
				else if (_altContact == null)
				{
					_altContact = contact;
				}
			}

			if (_altContact == null)
			{
				_altContact = _activeContact;
			}

			// When the chosen contact changed, the new record starts with the old one's delta so
			// carried movement continues through the switch.
			if (_activeContact != null && _activeContact != lastContact && lastContact != null)
			{
				_activeContact.TakeDelta(lastContact.DeltaPosition);
            }

			// Gravity goes off only when resting on level ground: horizontal speed squared at most
			// 0.1, ground delta squared at most 0.01, and an active contact with a transform but
			// no Rigidbody. Standing still on a static floor turns it off; stepping onto a body
			// turns it on. With _ignoreGravity set it is always off, and a walking-wall alternate
			// skips this.
			if (_disableGravityOnLevelGround &&
				GetComponent<Rigidbody>() != null &&
				!AltSurfaceInfo.IsWalkingWall)
			{
				Vector3 velocity = GetComponent<Rigidbody>().velocity;
                velocity.y = 0;
                GetComponent<Rigidbody>().useGravity = _ignoreGravity ? false : velocity.sqrMagnitude > 0.1f || _groundState != GroundState.Level || GroundDelta.sqrMagnitude > 0.01f || _activeContact == null || _activeContact.Tracking == null || _activeContact.TrackingBody != null;
			}
		}

		// If we are on level ground, remember the last time we were
		if (_groundState == GroundState.Level)
			LastGroundContact = Time.time;

        // The ground transform is exposed only when its record can measure deltas.
        if (_activeContact != null && _activeContact.PointCanCalculateDeltaPosition)
			TrackableTransform = _activeContact.Tracking;
		else
			TrackableTransform = null;
	}

	/// <summary>
	/// The frame counter advances first so every DeltaPosition read after this call recalculates.
	/// Without a PlayerController the method returns before tracing and before the ground state is
	/// rebuilt.
	/// </summary>
	public void UpdateContactPoints()
	{
		++CurrentFrame;
		PlayerController playerController = GetComponent<PlayerController>();
        if (playerController == null)
            return;

        // Rays run when the player is not jumping or once MinTimeAfterJumpBeforeBeingGrounded has
        // passed since the last jump; in between, the trace result is cleared.
        bool raytrace = playerController.JumpType == PlayerJumpType.None || Time.time > playerController.LastJump + playerController.MinTimeAfterJumpBeforeBeingGrounded;
		if (raytrace)
		{
			HasTraceContact = false;
			_bestTraceVertical.Set(0, 0, 0);

			// One ray under the centre and four at _traceRadius ahead, right, behind and left,
			// turned by the object's rotation.
			AddTraceContact(Vector3.zero);
			AddTraceContact(Vector3.forward * _traceRadius);
			AddTraceContact(Vector3.right * _traceRadius);
			AddTraceContact(Vector3.forward * -_traceRadius);
			AddTraceContact(Vector3.right * -_traceRadius);
		}
		else if (HasTraceContact)
		{
			HasTraceContact = false;
			_bestTraceVertical.Set(0, 0, 0);
        }

        CalculateGroundState();
    }

	public void ClearContactPoints()
	{
		_lastClearTime = Time.time;

		for (int i = 0; i < _activeContacts.Count; ++i)
		{
			_contactPool.ReleaseObject(_activeContacts[i]);
		}
		_activeContacts.Clear();
	}

    /// <summary>
    /// The ray starts 0.25 above the object's position and runs 0.6 down, finding ground up to 0.35
    /// below the position. Each hit adds a contact, and the normal with the largest y this frame is
    /// kept in BestTraceVertical.
    /// </summary>
    private bool AddTraceContact(Vector3 horizontalOffset)
	{
		Vector3 rayOrigin = transform.position;
		rayOrigin.y += 0.25f;
		rayOrigin += transform.rotation * horizontalOffset;
		Vector3 rayDirection = Vector3.down;

		RaycastHit hit;

        Color color = Color.cyan;
		bool foundObject = false;
		if (Physics.Raycast(rayOrigin, rayDirection, out hit, 0.6f, GroundTraceLayer))
		{
			color = Color.yellow;
			AddContact(hit.point, hit.normal, hit.rigidbody, GetComponent<Collider>(), hit.collider);
			foundObject = true;

			if (hit.normal.y > _bestTraceVertical.y)
			{
				_bestTraceVertical = hit.normal;
				HasTraceContact = true;
			}
		}

		return foundObject;
	}

	/// <summary>
	/// Casts from 0.2 above origin for 1.15, reaching 0.95 below it; on a miss hitPoint is zero and
	/// false is returned.
	/// </summary>
	public bool FindSlideContact(Vector3 origin, out Vector3 hitPoint)
	{
		//find a valid slide contact 
		origin.y += 0.2f;
		Vector3 rayDirection = Vector3.down;
		RaycastHit hit;
		bool foundObject = false;
		int mask = GroundTraceLayer;
		if (Physics.Raycast(origin, rayDirection, out hit, 1.15f, mask))
		{
			hitPoint = hit.point;
			foundObject = true;
		}
		else
			hitPoint = Vector3.zero;

		return foundObject;
	}

	private void Update()
	{
		// Skipped while time is nearly stopped; only this loop checks the time scale.
		if (Time.timeScale < 0.001f)
			return;

		if (_updatePhase == UpdatePhase.OnUpdate)
			UpdateContactPoints();
	}

	private void FixedUpdate()
	{
        if (_updatePhase == UpdatePhase.OnFixedUpdate)
			UpdateContactPoints();
	}

	private void LateUpdate()
	{
		if (_updatePhase == UpdatePhase.OnLateUpdate)
			UpdateContactPoints();
	}

	/// <summary>
	/// Selects which Unity loop drives UpdateContactPoints; None leaves every call to outside code.
	/// </summary>
	private enum UpdatePhase
	{
		None,
		OnUpdate,
		OnFixedUpdate,
		OnLateUpdate,
	}

	[SerializeField]
	private UpdatePhase _updatePhase = UpdatePhase.OnUpdate;

    [SerializeField]
    private bool _disableGravityOnLevelGround = true;

    /// <summary>
    /// Ground needs y at least 0.64 and slope at least 0.1; below that, near-horizontal normals are
    /// walls and the rest ceilings. y of 0.5 gives slope; a unit normal with y of -0.05 gives
    /// 0.9975, a wall; y of -0.5 gives 0.75, a ceiling.
    /// </summary>
    public static ContactType ContactTypeFromNormal(Vector3 normal)
    {
        if (normal.y >= MinGroundNormal)
        {
            return ContactType.Ground;
        }
        else if (normal.y >= MinSlideNormal)
        {
            return ContactType.Slope;
        }
        else if (Vector3.Cross(normal, Vector3.up).sqrMagnitude > MinWallSqrThreshold)
        {
            return ContactType.Wall;
        }

        return ContactType.Ceiling;
    }

    /// <summary>
    /// Carryables add no contact unless the player is stomping or already holds something, and
    /// Enemy-tagged colliders never add one. Nothing is added while burrow diving or moving upward
    /// either.
    /// </summary>
    public void AddContact(Vector3 point, Vector3 normal, Rigidbody body, Collider thisCollider, Collider otherCollider, SurfaceModifier existingModifier = null)
	{
        //ignore carryables, unless we are picking them up
        if (otherCollider != null)
        {
            if (otherCollider.CompareTag("Carryable"))
            {
                PlayerController player = GetComponent<PlayerController>();
                if (player != null && player.AttackController.IsStomping == false && player.PickedUpObject == null)
                    return;
            }
            else if (otherCollider.CompareTag("Enemy"))
            {
                return;
            }
        }

        PlayerController pc = GetComponent<PlayerController>();
        if (pc != null)
        {
            if (pc.IsBurrowDiving || pc.Velocity.y > 0) return;
        }

        ContactTracker contact = _contactPool.GetObject();
		contact.Init(this, point, normal, body, thisCollider, otherCollider, existingModifier);
		_activeContacts.Add(contact);
    }

    /// <summary>
    /// These checks look only at the most recently added record; flat also needs normal y above
    /// 0.8.
    /// </summary>
    public bool IsLastContactFlat()
    {
        if (_activeContacts.Count == 0)
            return false;

        ContactTracker contact = _activeContacts[_activeContacts.Count - 1];
        return contact.IsGroundContact && Vector3.Dot(contact.GlobalNormal, Vector3.up) > 0.8f;
    }

    public bool IsLastContactBouncy()
    {
        if (_activeContacts.Count == 0)
            return false;

        ContactTracker contact = _activeContacts[_activeContacts.Count - 1];
        return contact.IsGroundContact && contact.TrackingCollider != null && (contact.TrackingCollider.GetComponent<FunBalloon>() != null || contact.TrackingCollider.GetComponent<PlatformBounce>() != null);
    }

    public bool IsLastContactStable()
    {
        if (_activeContacts.Count == 0)
            return false;

        ContactTracker contact = _activeContacts[_activeContacts.Count - 1];
        // Stable means a ground record whose collider has no DisableStanding on itself or any
        // parent.
        return contact.IsGroundContact && contact.TrackingCollider != null && contact.TrackingCollider.GetComponentInParent<DisableStanding>() == null;
    }

    /// <summary>
    /// Ignored while a pause screen instance exists and just after a clear. Each contact point
    /// reuses the surface modifier of an existing record on the same collider, so the new record
    /// skips the lookup.
    /// </summary>
    private void OnCollisionStay(Collision collision)
	{
        if (UIPauseScreen.Instance != null)
            return;

        if (Time.time > _lastClearTime + TimeAfterClearBeforeAllowingContacts)
		{
			for (int i = 0; i < collision.contacts.Length; ++i)
			{
				ContactPoint contact = collision.contacts[i];

                SurfaceModifier modifier = null;
                for (int j = 0; j < _activeContacts.Count; ++j)
                {
                    ContactTracker tracked = _activeContacts[j];
                    if (tracked.TrackingCollider == contact.thisCollider || tracked.TrackingCollider == contact.otherCollider)
                    {
                        if (tracked.ExistingSurfaceModifier != null)
                        {
                            modifier = tracked.ExistingSurfaceModifier;
                            break;
                        }
                    }
                }

				AddContact(contact.point, contact.normal, collision.rigidbody, contact.thisCollider, contact.otherCollider, modifier);
			}
		}
	}
    /// <summary>
    /// Enter is handled exactly as Stay.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
	{
        OnCollisionStay(collision);
    }

	private void OnControllerColliderHit(ControllerColliderHit collision)
	{
        if (Time.time > _lastClearTime + TimeAfterClearBeforeAllowingContacts)
		{
            SurfaceModifier modifier = null;
            for (int j = 0; j < _activeContacts.Count; ++j)
            {
                ContactTracker tracked = _activeContacts[j];
                if (tracked.TrackingCollider == collision.controller || tracked.TrackingCollider == collision.collider)
                {
                    if (tracked.ExistingSurfaceModifier != null)
                    {
                        modifier = tracked.ExistingSurfaceModifier;
                        break;
                    }
                }
            }

            Vector3 normal = collision.normal;
            // The normal is negated when it points the same way as the vector from one unit up the
            // object to the hit point; a hit below the feet gives a downward vector, so an upward
            // normal is kept and a downward one flipped.
            if (Vector3.Dot(collision.normal, collision.point - transform.TransformPoint(Vector3.up)) > 0)
                normal = -normal;

            AddContact(collision.point, normal, collision.rigidbody, collision.controller, collision.collider, modifier);
        }
	}

	/// <summary>
	/// The ray mask gets every layer this object's layer collides with, OR-ed onto the serialized
	/// value. The trace radius is the controller radius minus skin width plus 0.01, so 0.3 and 0.08
	/// give 0.23; the upward search must find a CharacterController.
	/// </summary>
	private void Start()
    {	
		int collisionLayer = gameObject.layer;
		for(int i = 0; i < 32; ++i)
		{
			//if we collide with this layer, then add the bit
			if (Physics.GetIgnoreLayerCollision(collisionLayer, i) == false)
				GroundTraceLayer = GroundTraceLayer | (1 << i);
		}

        CharacterController = HelperFunctions.FindComponentUpwards<CharacterController>(this, false);
        _traceRadius = CharacterController.radius - CharacterController.skinWidth + 0.01f;
    }

    /// <summary>
    /// Repeats the controller lookup on each enable but leaves the trace radius as it was.
    /// </summary>
    private void OnEnable()
    {
        CharacterController = HelperFunctions.FindComponentUpwards<CharacterController>(this, false);
    }
}
