/*
 * Pushes the serialized tiling and displacement values into the cloud floor's shared material
 * every frame, in edit mode too, and exposes them through getters. Because the shared material is
 * edited, every renderer using that material sees the change.
 */
using UnityEngine;

using Playful.Unity.Debug;

namespace Playful.SuperLucky.Effects
{
[ExecuteInEditMode]
public class CloudFloor : MonoBehaviour 
{
	[SerializeField]
	private GameObject 	_cloudFloor;
	private Material	_cloudFloorMat;
	
	
	[SerializeField]
	private float 		_displacment = 30;
	[SerializeField]
	private Vector4		_tiling1 = new Vector4( 1, 1, 1, 0 );
	[SerializeField]
	private Vector4		_tiling2 = new Vector4( 0.03f, -0.03f, 0.0f, 0.0f );
	
	void Start() 
	{
		if ( _cloudFloor != null )
		{
			_cloudFloorMat = _cloudFloor.GetComponent<MeshRenderer>().sharedMaterial;
		}
		else
		{
			DebugPlayful.LogError( "Cloud Floor reference is null", this );
		}
	}

	/// <summary>
	/// Needs _cloudFloor assigned; this getter has no null check.
	/// </summary>
	public float GetHeight()
	{
		return _cloudFloor.transform.position.y;
	}
	
	public float GetDisplacement()
	{
		return _displacment;
	}
	
	public Vector4 GetTiling1()
	{
		return _tiling1;
	}
	
	public Vector4 GetTiling2()
	{
		return _tiling2;
	}
	
	void Update() 
	{
		if ( _cloudFloorMat != null )
		{
			_cloudFloorMat.SetVector( "_Tiling1", _tiling1 );
			_cloudFloorMat.SetVector( "_Tiling2", _tiling2 );
			_cloudFloorMat.SetFloat( "_Displacement", _displacment );
		}
	}
}

}
