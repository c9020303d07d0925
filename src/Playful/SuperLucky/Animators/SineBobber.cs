using UnityEngine;
using Playful;

namespace Playful.SuperLucky.Animators {

    /// <summary>
    /// Moves a platform up and down on a sine wave driven by SimTime, with optional effects played
    /// when the direction flips.
    /// </summary>
    public class SineBobber : LT.Platform
    {
    	public float BobHeight = 1.0f;
    	public float Interval = 1.0f;
    	public bool AddRandomOffset;
    	public string EffectOnMoveUp = string.Empty;
    	public string EffectOnMoveDown = string.Empty;
    	public Transform EffectAnchor; // if null, EffectOnMoveUp and EffectOnMoveDown use this transform as their anchor. If not null, effect is located at this transform. (All offset values and such use the platform transform)
    	public float EffectMaximumDistanceToPlay = 30f;

    	private float _timeOffset;
    	private bool _movingUp = true;
    	private Vector3 _basePosition;

    	public bool isAdditive = true;

    	protected override void Start()
    	{
    		base.Start();
    		_basePosition = transform.position;
    		if( AddRandomOffset ){
    			// The random offset is drawn from 0 to Interval and added to the already scaled
    			// time. With Interval 2 the offset is between 0 and 2 radians, so bobbers placed
    			// together fall out of phase.
    			_timeOffset = UnityEngine.Random.value * Interval;
    		}
    	}
    	
    	// our approximate Y offset from parent object
    	public Vector3 GetYOffset()
    	{
    		float time = SimTime * Interval + _timeOffset;
    		return Vector3.up * Mathf.Sin(time) * BobHeight;
    	}
    	
    	protected override void Simulate(float deltaTime)
    	{
    		// Compute time based on bobbing interval
    		float time = SimTime * Interval + _timeOffset;

    		// Update the platform positions
    		Vector3 dest = transform.position + Vector3.up * Mathf.Sin(time) * BobHeight;
    		// Additive mode moves only part of the way toward the target each step, scaled by
    		// deltaTime. Otherwise the Rigidbody is moved straight to the bob position around its
    		// starting point, and a Rigidbody is then required on this object.
    		if(isAdditive)
    			transform.position = new Vector3(transform.position.x, transform.position.y+(dest.y-transform.position.y)*deltaTime, transform.position.z);
    		else
    			GetComponent<Rigidbody>().MovePosition(_basePosition + Vector3.up * Mathf.Sin(time) * BobHeight);

    		// Have we reversed direction? Are we now going up? If so, play the up effect.
    		bool nowUp = Mathf.Cos(time) >= 0f;
    		if( nowUp != _movingUp ) {
    			_movingUp = nowUp;

    			Transform effectAnchor = transform;
    			if( EffectAnchor != null ) {
    				effectAnchor = EffectAnchor;
    			}

    			// only play these effects if the anchor is near the camera
    			if( HelperFunctions.InRangeOfCamera( effectAnchor, EffectMaximumDistanceToPlay ) ) {
    				if( nowUp && !string.IsNullOrEmpty( EffectOnMoveUp ) ) {
    					EffectUtil.PlayEffect( effectAnchor, EffectOnMoveUp );
    				}
    				else if( !nowUp && !string.IsNullOrEmpty( EffectOnMoveDown ) ) {
    					EffectUtil.PlayEffect( effectAnchor, EffectOnMoveDown );
    				}
    			}
    		}
    	}
    }
}
