using UnityEngine;
using Playful.SuperLucky.Effects;

[RequireComponent(typeof(Projector))]
public class DisableProjectorAtRange : MonoBehaviour
{
	public static Camera _main;
	Projector _proj;
	
	bool _disabled = false;
	
	public float Range = 30;
	/// <summary>
	/// Unused; the check runs every frame in Update.
	/// </summary>
	public int   RangeCheckStep = 300;
	public bool ObjectWillMove = true;
    public float LastRangeSquared;
    float _rangeSquared;
    public float LastRatio;

    float _minDistance;
    float _shadowRange;
    float _distanceFromGround;
    

    
	private bool ReplaceProjector()
	{
        HelperFunctions.EnsureComponent<ReplaceProjectorWithDecal>(gameObject);
		return true;
	}

	void Start()
	{
		_proj = GetComponent<Projector>();
		
		// ReplaceProjector always returns true, so this component always removes itself after
		// adding the decal replacement.
		if(ReplaceProjector() == true)
		{
			Destroy(this);
			return;
		}
		
		
		_rangeSquared = Range * Range;
		_disabled = false;
		if(_proj == null)
		{
			Destroy(gameObject);
			return;
		}
		else
		{
			// cache constant math so we aren't doing it every frame
			_minDistance = _proj.nearClipPlane;
			// Shadow length runs from near clip at the range edge to full far clip when close.
			_shadowRange = _proj.farClipPlane - _minDistance;

			// if the project might move, then we have to disable rendering 
			// when the shadow starts intersecting the ground in the downward direction.
			// this is the distance from the projector to the floor in the downward direction
			_distanceFromGround = ComputeDistanceFromGround();
            // A static projector with nothing below it in reach never shows a shadow, so the
            // object is removed.
            if (!ObjectWillMove && (_distanceFromGround < 0))
                {
				Destroy(gameObject);
				return;
			}
		}
		
		
		RangeCheck();
	}

	private bool WorkValidator()
	{
		return this != null;
	}

    float ComputeDistanceFromGround()
    {
		Ray ray = new Ray (transform.position, Vector3.down);
		RaycastHit raycastHit;
		// Casts down up to the far clip against the layers the projector does not ignore; -1 means
		// no hit.
		if (!Physics.Raycast(ray, out raycastHit, _proj.farClipPlane, ~_proj.ignoreLayers))
		{
            return -1;
		}
		return raycastHit.distance;
	}

	void Disable(bool disable)
	{
		if (disable != _disabled) {
			_disabled = disable;
			_proj.enabled = !disable;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		RangeCheck();
	}
	
	void RangeCheck()
	{
		if(_main == null)
		{
			_main = Camera.main;
		}
		if(_main != null)
		{
			var distanceSquared = (_main.transform.position - transform.position).sqrMagnitude;
			LastRangeSquared = distanceSquared;
			// Ratio 1 at the camera and 0 at Range; with Range 30 at 15 m: 1 - 225/900 = 0.75.
			float shadowRatio = 1f - distanceSquared/_rangeSquared;
			LastRatio = shadowRatio;

			// outside of visible range?
			if (shadowRatio < 0f || shadowRatio > 1f)
			{
				Disable(true);
				return;
			}


			// fit into visible area
			shadowRatio = Mathf.Clamp01(shadowRatio);


			// make the projector smaller near the visible boundary
			float shadowDistance = _minDistance + (shadowRatio * _shadowRange);

			// disable the decals when the projected shadow intersects the floor (down vector)
			if(shadowDistance < _distanceFromGround)
			{
				Disable(true);
				return;
			}


			// Shortens the projector so the shadow fades out with distance.
			_proj.farClipPlane = shadowDistance;
			Disable(false);
		}
	}
}
