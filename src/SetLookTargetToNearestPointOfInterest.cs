using UnityEngine;
using Playful.SuperLucky.Camera;

public class SetLookTargetToNearestPointOfInterest : MonoBehaviour {
	public bool UseDefaultDistance = true;
	public float MaximumDistance = 10.0F;
	public bool OnlyTargetPlayer = false;
	public bool RecalculateIfTargetIsNull = true;
	
	private LookAtTarget _lookAtTarget;
	private bool _hadTarget;
	
	private void Start ()
	{
		// Get the look at target object
		_lookAtTarget = this.FindComponentUpwards<LookAtTarget>();
		
		// Calculate the target A few frames in
		DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckForTarget), 100);
	}
	
	private bool TransformFilter(PointOfInterest poi)
	{
		// Excludes this object and its own children from being chosen.
		return poi.transform != transform && !poi.transform.IsDeepChildOf(transform);
	}
	
	private void CheckForTarget()
	{
		// Skip if we don't have a look at target
		if (_lookAtTarget == null) return;
		
		// Calculate the nearest point of interest
		float maximumDistance = UseDefaultDistance ? 10.0F : MaximumDistance;
		PointOfInterest poi = PointOfInterest.CalculateNearest(transform.position, transform.forward, maximumDistance,
			OnlyTargetPlayer, TransformFilter);
		if (poi != null)
		{
			_lookAtTarget.LookTarget = poi.transform;
		}
		else if (CameraMotor.Instance != null)
		{
			// Point towards the camera
			_lookAtTarget.LookTarget = CameraMotor.Instance.CenterAnchor;
		}
		
		// Save whether we actually had a target
		_hadTarget = (_lookAtTarget.LookTarget != null);
	}
	
	private void Update()
	{
		// Check if the look target is null and recalculate if necessary
		if (RecalculateIfTargetIsNull && _hadTarget && _lookAtTarget.LookTarget == null)
		{
			CheckForTarget();
		}
	}
}
