using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LookAtTarget : MonoBehaviour
{
	/// <summary>
	/// Per-bone look state: the smoothed rotation, the offset from its look-forward transform, and
	/// its rest local rotation.
	/// </summary>
	private class LookTransform
	{
		private Quaternion _realRotation = Quaternion.identity;
		private Quaternion _offsetRotation = Quaternion.identity;
		private Quaternion _baseRotation = Quaternion.identity;
		private Quaternion _tempRotation = Quaternion.identity;
		
		public LookTransform(Transform targetTransform, Transform lookForward, float lerpSpeed)
		{
			// Configure the values
			LerpSpeed = lerpSpeed;
			LookForward = lookForward;
			
			// See if we have a head look configuration
			HeadLookSettings settings = targetTransform.GetComponent<HeadLookSettings>();
			if (settings != null)
			{
				// Load all the customized values
				LerpSpeed = settings.LerpSpeed;
				MaximumRotation = settings.MaximumRotation;
				UseLocalRotation = settings.UseLocalRotation;
				AllowZRotation = settings.AllowZRotation;
				UseEulerMask = settings.UseEulerMask;
				EulerMask = settings.EulerMask;
				LinkedTransform = settings.LinkedTransform;
				LinkRatio = settings.LinkRatio;
			}
			
			// Setup the various other values
			Target = targetTransform;
			TargetParent = targetTransform.parent;
			_baseRotation = Target.localRotation;
			if (lookForward != null)
			{
				// Rotation of the target relative to its look-forward, so the look-forward axis,
				// not the bone's own forward, is what ends up aimed at the look position.
				_offsetRotation = Quaternion.Inverse(lookForward.rotation) * Target.rotation;
			}
		}
		
		public Transform Target { get; private set; }
		
		public Transform TargetParent { get; set; }
		
		public Transform LookForward { get; private set; }
		
		public float LerpSpeed { get; private set; }
		
		public float MaximumRotation { get; private set; }
		
		public bool UseLocalRotation { get; private set; }
		
		public bool AllowZRotation { get; private set; }
		
		public bool UseEulerMask { get; private set; }
		
		public Vector3 EulerMask { get; private set; }

		public Transform LinkedTransform { get; private set; }
		
		public LookAtTarget.LookTransform LinkedLookTransform { get; set; }

		public float LinkRatio { get; private set; }
		
		public float LookStrength { get; set; }
		
		public void ResetRealRotation()
		{
			_realRotation = (UseLocalRotation) ? Target.localRotation : Target.rotation;
		}

		public void LerpTo(Vector3 lookPosition, float deltaTime)
		{
			if (Target != null)
			{
				// Find the target rotation
				Quaternion targetRotation;
				if (LinkedTransform != null)
				{
					// Skip if we don't have a linked look transform as we can't calculate rotation
					if (LinkedLookTransform == null || LinkedLookTransform.LookForward == null)
					{
						return;
					}
					
					// Otherwise, use the same rotation as the linked transform
					targetRotation = LinkedLookTransform.LookForward.rotation;
				}
				else
				{
					// If we don't have a linked transform, look at the look position
					targetRotation = Quaternion.LookRotation(lookPosition - Target.position);
				}
				
				// Apply the offset rotation
				targetRotation *= _offsetRotation;
				
				// Apply the euler mask if specified
				if (UseEulerMask)
				{
					// Each mask component is a 0..1 blend per axis between the current and desired
					// euler angle, e.g. (1, 1, 0) keeps the current roll.
					Vector3 euler = EulerMask;
					Vector3 oldEuler = Target.eulerAngles;
					Vector3 newEuler = targetRotation.eulerAngles;
					newEuler.x = Mathf.Lerp(oldEuler.x, newEuler.x, euler.x);
					newEuler.y = Mathf.Lerp(oldEuler.y, newEuler.y, euler.y);
					newEuler.z = Mathf.Lerp(oldEuler.z, newEuler.z, euler.z);
					targetRotation = Quaternion.Euler(newEuler);
				}
				
				// Apply the target parent rotation if padded
				if (UseLocalRotation && TargetParent != null)
				{
					// For local rotation the stored rotation is moved into world space here and
					// converted back at the end of the method, so every step in between works in
					// world space.
					_realRotation = TargetParent.rotation * _realRotation;
				}
				
				// Cap the maximum rotation if specified
				if (MaximumRotation > 0.0F && TargetParent != null)
				{
					// Keeps the desired rotation within MaximumRotation degrees of the rest pose
					// under the current parent; zero or less means no cap.
					targetRotation = Quaternion.RotateTowards(TargetParent.rotation * _baseRotation, targetRotation, MaximumRotation);
				}
				
				// If linked look is on, go part way to the target rotation by the link ratio
				if (LinkedTransform != null)
				{
					targetRotation = Quaternion.Lerp(_realRotation, targetRotation, LinkRatio);
				}
				
				// Lerp the real rotation towards the target
				_realRotation = Quaternion.Lerp(_realRotation, targetRotation, deltaTime * LerpSpeed);
				
				// Apply the parent rotation limits again if necessary
				if (MaximumRotation > 0.0F && TargetParent != null)
				{
					// Clamped again because the lerp can drift the smoothed rotation outside the
					// cap.
					_realRotation = Quaternion.RotateTowards(TargetParent.rotation * _baseRotation, _realRotation, MaximumRotation);
				}
				
				// Assemble the list of linked targets
				LookTransform linkedTransform = LinkedLookTransform;
				// Rotating this bone moves its children, so linked bones' world rotations are
				// saved here and written back after this bone is rotated, keeping their poses
				// independent.
				while (linkedTransform != null)
				{
					// Stop if the target doesn't exist
					if (linkedTransform.Target == null)
					{
						break;
					}
					
					// Copy the existing rotation and go to the next transform
					linkedTransform._tempRotation = linkedTransform.Target.rotation;
					linkedTransform = linkedTransform.LinkedLookTransform;
				}

				// Lerp the current rotation towards the real rotation
				Target.rotation = Quaternion.Lerp(Target.rotation, _realRotation, LookStrength);
				
				// Restore all the previous rotations
				linkedTransform = LinkedLookTransform;
				while (linkedTransform != null)
				{
					// Stop if the target doesn't exist
					if (linkedTransform.Target == null)
					{
						break;
					}
					
					// Copy the existing rotation from the temp value and go to the next transform
					linkedTransform.Target.rotation = linkedTransform._tempRotation;
					linkedTransform = linkedTransform.LinkedLookTransform;
				}
				
				// Revert the target parent if we were using local rotation
				if (UseLocalRotation && TargetParent != null)
				{
					_realRotation = Quaternion.Inverse(TargetParent.rotation) * _realRotation;
				}
			}
		}
		
		/// <summary>
		/// Progress 1 keeps the current local rotation and 0 snaps to the stored rotation.
		/// </summary>
		public void LerpToResetPosition(float progress)
		{
			Target.localRotation = Quaternion.Lerp(_realRotation, Target.localRotation, progress);
		}
	}
	
	[NonSerialized]
	public bool IgnoreLookTarget;
	public float LerpSpeed = 8.0F;
	public float TargetReleaseDuration = 0.5F;
	public float TargetGainDuration = 0.5F;
	public bool AllowLinkedTransforms = true;
	[SerializeField]
	protected Animator _animator;
	[SerializeField]
	private string _aimXProperty = "AimX";
	[SerializeField]
	private string _aimYProperty = "AimY";
	[SerializeField]
	private float _animatorLookDamping = 0.1F;
	[SerializeField]
	private float _animatorLookHeadHeight = 1.5F;
	[SerializeField]
	private bool _useAnimatorLookAt;
	[SerializeField]
	private List<Transform> _transforms = new List<Transform>();
	
	[SerializeField]
	[Tooltip("How much time to take to turn towards the player seconds")]
	private float _facePlayerTime = 0.25F;
	private List<LookTransform> _lookTransforms = new List<LookTransform>();
	private bool _hadTarget;
	private Vector3 _lastLookPosition;
	private int _aimXPropertyId;
	private int _aimYPropertyId;
	private float _initialFaceYaw;
	private Coroutine _faceCoroutine;
	private const float _facePlayerTolerance = 1.0F;
	
	public Transform LookTarget;
	
	// Use this for initialization
	protected void Start()
	{
		// If the animator pointer isn't set, fall back to trying to find it
		if (_animator == null)
		{
			// Find the animator on the object or a child
			_animator = GetComponentInChildren<Animator>();
		}
		
		// Setup the animator parameters
		_aimXPropertyId = Animator.StringToHash(_aimXProperty);
		_aimYPropertyId = Animator.StringToHash(_aimYProperty);
		
		// Setup the transforms
		for (int i = 0; i < _transforms.Count; i++)
		{
			Transform transform = _transforms[i];
			if (transform != null)
			{
				// Attempt to find a LookForward transform in the object, but fall back to this
				// transform if one isn't specified
				Transform childTransform = transform.Find("_LookForward");
				// Without a _LookForward child this object's own transform is used as the
				// look-forward.
				if (childTransform == null) childTransform = this.transform;
				
				// Add a new record in the transform list
				LookTransform lookTransform = new LookTransform(transform, childTransform, LerpSpeed);
				_lookTransforms.Add(lookTransform);
			}
		}
		
		// Go through the list of look transforms
		for (int i = 0; i < _lookTransforms.Count; i++)
		{
			LookTransform lookTransform = _lookTransforms[i];
			// Pairs each bone with a LinkedTransform to the first other entry whose target
			// matches; a link to a transform not in the list stays unresolved.
			if (lookTransform.LinkedTransform == null) continue;
			
			// Go through the linked look list of find the one that matches
			for (int j = 0; j < _lookTransforms.Count; j++)
			{
				// Skip this transform
				if (i == j) continue;
				
				// Check to see if it matches
				LookTransform linkedLookTransform = _lookTransforms[j];
				if (lookTransform.LinkedTransform == linkedLookTransform.Target)
				{
					// Configure it
					lookTransform.LinkedLookTransform = linkedLookTransform;
					break;
				}
			}
		}
		
		// Setup the home direction
		_initialFaceYaw = this.transform.eulerAngles.y;
	}
	
	protected virtual void LateUpdate()
	{
		// See if we have a target
		bool hasTarget = LookTarget != null && !IgnoreLookTarget;
		
		// Clear the target if we're in no head look
		if (hasTarget && _animator != null && _animator.enabled)
		{
			// Check the animator state
			if (_animator.GetCurrentAnimatorStateInfo(0).IsTag("NoHeadLook"))
			{
				// Clear the target
				hasTarget = false;
			}
		}

		// If we didn't have a target before but have one now, reset the real rotation values
		if (hasTarget && !_hadTarget)
		{
			// Reset the rotation of each part
			_hadTarget = true;
			// Smoothing restarts from the current pose when a target is gained, so the head does
			// not swing from an old stored rotation.
			for (int i = 0; i < _lookTransforms.Count; i++)
			{
				_lookTransforms[i].ResetRealRotation();
			}
		}
		
		// Update the last seen look position
		Vector3 lookPosition;
		if (LookTarget != null)
		{
			lookPosition = LookTarget.transform.position;
			_lastLookPosition = lookPosition;
		}
		else if (_hadTarget)
		{
			// While blending out after losing the target, the bones keep facing the last known
			// position.
			lookPosition = _lastLookPosition;
		}
		else
		{
			// Look forward of the object
			lookPosition = transform.position + transform.forward * 100.0F;
		}
		
		// Update the look parameters
		bool needsAnotherFrame = false;
		// Step per frame so strength goes 0 to 1 over the gain or release duration, e.g. 0.5 s at
		// 60 fps moves about 0.033 per frame. A duration of zero makes this infinite and the
		// strength jumps at once.
		float lookStrengthScale = 1.0F / (hasTarget ? TargetGainDuration : TargetReleaseDuration) * Time.deltaTime;
		for (int i = 0; i < _lookTransforms.Count; i++)
		{
			// Get the look transform
			LookTransform lookTransform = _lookTransforms[i];

			// With AllowLinkedTransforms off, linked bones fade out while the others track.
			if (hasTarget && (AllowLinkedTransforms || lookTransform.LinkedLookTransform == null))
			{
				lookTransform.LookStrength = Mathf.MoveTowards(lookTransform.LookStrength, 1.0F, lookStrengthScale);
				needsAnotherFrame = true;
			}
			else
			{
				lookTransform.LookStrength = Mathf.MoveTowards(lookTransform.LookStrength, 0.0F, lookStrengthScale);
				if (lookTransform.LookStrength > 0.0F)
				{
					needsAnotherFrame = true;
				}
			}
			
			lookTransform.LerpTo(lookPosition, Time.deltaTime);
		}
		
		// Toggle another frame if necessary
		if (needsAnotherFrame == false)
		{
			// Only after every bone has faded to zero does the look state end, so the next target
			// triggers a rotation reset.
			_hadTarget = false;
		}
		
		// Update the animator if we have one
		if (_animator != null && _useAnimatorLookAt)
		{
			// Update the look position
			float normalizedX = 0.0F;
			float normalizedY = 0.0F;
			if (LookTarget != null)
			{
				// Figure out where the look target is
				Vector3 lookAtTargetPosition = _animator.transform.InverseTransformPoint(LookTarget.position);
				// Measured from head height, not the animator's origin, so AimY stays near zero
				// for targets level with the head.
				lookAtTargetPosition.y -= _animatorLookHeadHeight;
				lookAtTargetPosition.Normalize();
				
				// Update the look position
				normalizedX = lookAtTargetPosition.x;
				normalizedY = lookAtTargetPosition.y;
				// A target behind the character pins the aim to the nearest extreme, each axis
				// becoming -1, 0 or 1 by sign.
				if (lookAtTargetPosition.z < 0.0F)
				{
					normalizedX = Mathf.Sign(normalizedX);
					normalizedY = Mathf.Sign(normalizedY);
				}
			}

			// Update the animator		
			_animator.SetFloat(_aimXPropertyId, normalizedX, _animatorLookDamping, Time.deltaTime);
			_animator.SetFloat(_aimYPropertyId, normalizedY, _animatorLookDamping, Time.deltaTime);
		}
	}
	
	public void FaceHomeDirection()
	{
		FaceTo(_initialFaceYaw);
	}
	
	public void FaceTowardsTarget()
	{
		// Skip if the target is null
		if (LookTarget == null) return;
		
		// Find the direction towards the target
		Vector3 direction = LookTarget.transform.position - transform.position;
		direction.y = 0.0F;
		float yaw = Quaternion.LookRotation(direction, Vector3.up).eulerAngles.y;
		FaceTo(yaw);
	}
	
	private void FaceTo(float targetYaw)
	{
		// Stop any existing coroutine
		if (_faceCoroutine != null)
		{
			StopCoroutine(_faceCoroutine);
		}
		
		// Start a new coroutine
		_faceCoroutine = StartCoroutine(FaceRoutine(targetYaw));
	}
		
	private IEnumerator FaceRoutine(float targetYaw)
	{
		// Setup
		float startYaw = transform.eulerAngles.y;
		float startTime = Time.time;
		// Runs until the yaw is within one degree of the target. Large time fractions clamp the
		// lerp to the target yaw; both sides use the remainder mod 360, so a negative targetYaw
		// can keep this loop from ending.
		while (Mathf.Abs(targetYaw % 360.0F - transform.eulerAngles.y % 360.0F) > _facePlayerTolerance)
		{
			Vector3 eulerAngles = transform.eulerAngles;
			// LerpAngle takes the shortest way round, and the whole turn takes _facePlayerTime
			// seconds.
			eulerAngles.y = Mathf.LerpAngle(startYaw, targetYaw, (Time.time - startTime) / _facePlayerTime);
			transform.eulerAngles = eulerAngles;
			yield return null;
		}
	}
}
