using Playful.SuperLucky.Gameplay.Obstacles;
using UnityEngine;

/// <summary>
/// Like detaching on Awake, except it repositions based on an offset the whole time.
/// </summary>
public class DetachAndFollowParent : MonoBehaviour
{
    /// <summary>
    /// True to really detach from the current parent, false to just have to detach code
    /// </summary>
    public bool ReallyDetach = true;

    /// <summary>
    /// Only takes effect when ReallyDetach is false; Start then makes the existing Rigidbody
    /// kinematic, so one must be present.
    /// </summary>
    public bool BecomeKinematicIfNotAttached = true;
    /// <summary>
    /// The distance in units that it will teleport instead of lerp.
    /// </summary>
    public float DistanceThresholdForWarp = 4;

    /// <summary>
    /// The object that should be followed.
    /// </summary>
    public Transform ObjectToFollow;

    /// <summary>
    /// Whether or not to additionally scale this object with the VR camera scale
    /// </summary>
    public bool ScaleToCamera;

    /// <summary>
    /// Whether or not to reset the scale to 1
    /// </summary>
    public bool ResetScale = true;

    /// <summary>
    /// The offset that the object should maintain from its parent
    /// </summary>
    public Vector3 Offset { get; set; }

    /// <summary>
    /// Position last handed to the Rigidbody; the velocity each physics step is worked out from it.
    /// </summary>
    private Vector3 _lastPosition;

    /// <summary>
    /// Set once the VR scale has been applied, so the rescale happens at most once until
    /// OnAllScenesLoaded clears it.
    /// </summary>
    private bool _hasScaled;

    /// <summary>
    /// Set to -1 in Start and not changed anywhere in this class.
    /// </summary>
    public float ParentMissingTime { get; private set; }
    /// <summary>
    /// Guards OnParentMissing so the delayed destroy and emission shutdown happen only once.
    /// </summary>
    private bool _parentWasMissing;

    [SerializeField]
    private float _lifeTimeAfterParentIsGone = 2;

    /// <summary>
    /// When set, this is followed instead of the transform parent, but the offset still comes from
    /// the local position under the real parent.
    /// </summary>
    public Transform ActuallyUseThisParentInstead;

    private Vector3 _targetPosition;
    private Rigidbody _body;

    /// <summary>
    /// Stops emission and destroys after _lifeTimeAfterParentIsGone seconds, so particles already
    /// emitted can fade instead of vanishing at once.
    /// </summary>
    private void OnParentMissing()
    {
        Destroy(gameObject, _lifeTimeAfterParentIsGone);
        ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in particles)
        {
            ps.enableEmission = false;
        }
    }

    /// <summary>
    /// Subscribes in Awake and unsubscribes in OnDestroy, so the static event never keeps a
    /// destroyed instance.
    /// </summary>
    private void Awake()
    {
        Playful.SuperLucky.Global.GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
    }

    private void OnDestroy()
    {
        Playful.SuperLucky.Global.GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
    }

    // Use this for initialization
    void Start()
    {
        _body = GetComponent<Rigidbody>();
        // Read before the parent is cleared further down; after that the parent would already be
        // null.
        ObjectToFollow = ActuallyUseThisParentInstead != null ? ActuallyUseThisParentInstead : transform.parent;
        if(transform.parent != null)
        {
            // Offset is the local position under the parent, used later with
            // ObjectToFollow.TransformPoint. With no parent it keeps its previous value, zero by
            // default.
            Offset = transform.localPosition;
        }
        ParentMissingTime = -1;

        if(ReallyDetach)
        {
            transform.parent = null;
        }
        else
        if(BecomeKinematicIfNotAttached)
        {
            // Throws if there is no Rigidbody, since _body is used without a null check here.
            _body.isKinematic = true;
        }

        _lastPosition = transform.position;
        _targetPosition = _lastPosition;

        if(ResetScale)
        {
            transform.localScale = Vector3.one;
        }
    }

    private void OnAllScenesLoaded()
    {
        _hasScaled = false;//To be safe, reset at the start of the gameplay to be safe.
    }

    /// <summary>
    /// A non-kinematic body is moved here with MovePosition and a matching velocity so physics sees
    /// the motion; kinematic or bodiless objects are moved directly in LateUpdate.
    /// </summary>
    void FixedUpdate()
    {
        if (Time.deltaTime <= 0)
        {
            return;
        }

        if (_body != null && !_body.isKinematic && (ReallyDetach || transform.parent == null))
        {
            // Gaps shorter than DistanceThresholdForWarp get the velocity that covers the gap in
            // one step; longer gaps teleport with zero velocity. Example: threshold 4 gives 16 as
            // the squared limit, so a 3-unit gap at 0.02 s yields 150 units per second.
            if ((_targetPosition - _lastPosition).sqrMagnitude < DistanceThresholdForWarp * DistanceThresholdForWarp)
            {
                _body.velocity = (_targetPosition - _lastPosition) / Time.deltaTime;
            }
            else
            {
                _body.velocity = Vector3.zero;
            }
            _body.MovePosition(_targetPosition);
            _lastPosition = _targetPosition;
        }
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (Time.deltaTime == 0)
        {
            return;
        }

        // Only runs in VR camera mode with a camera motor present and ScaleToCamera enabled.
        if (!_hasScaled && ScaleToCamera && Playful.SuperLucky.Camera.CameraMotor.Instance != null && Playful.SuperLucky.Global.GameConfiguration.InVrCameraMode())
        {
            if (transform.localScale.x != Playful.SuperLucky.Camera.CameraManager.Instance.GetVrCamera().CameraScale)
            {
                _hasScaled = true;
                transform.localScale = Vector3.one;
                // Target size is 15% of the VR camera scale. Example: camera scale 2 gives a size
                // of 0.3.
                float expectedSize = Playful.SuperLucky.Camera.CameraManager.Instance.GetVrCamera().CameraScale * 0.15f;
                Vector3 secondPoint = transform.TransformPoint(Vector3.forward);
                // Distance is the world length of one local forward unit once the local scale has
                // been reset to 1, so it captures the scale inherited from parents.
                float distance = (secondPoint - transform.position).magnitude;
                // Dividing by that length makes the world size match expectedSize whatever scale
                // is inherited.
                transform.localScale = Vector3.one * (expectedSize / distance);
            }
        }

        if (ObjectToFollow != null)
        {
            // With ReallyDetach off, this follows only once the parent has been removed in some
            // other way.
            if (ReallyDetach || transform.parent == null)
            {
                _targetPosition = ObjectToFollow.TransformPoint(Offset);
                if(_body == null || _body.isKinematic)
                {
                    transform.position = _targetPosition;
                    _lastPosition = _targetPosition;
                }
            }
        }
        else
        {
            // ObjectToFollow turns null when the followed object is destroyed, because Unity's
            // null comparison treats destroyed objects as null.
            if (!_parentWasMissing)
            {
                _parentWasMissing = true;
                // Disabling stops LateUpdate, but FixedUpdate keeps running.
                enabled = false;
                OnParentMissing();
            }
        }
    }
}
