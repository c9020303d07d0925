/*
 * Lets this particle system emit only while the main camera is farther away than Distance,
 * comparing squared distances to avoid a square root. A FireHazardController in a parent can also
 * keep emission off.
 */
using UnityEngine;


[RequireComponent(typeof(ParticleSystem))]
public class DisableEmissionIfTooClose : MonoBehaviour
{
	public float Distance = 30;

	private ParticleSystem _particleSystem;
	private float _distanceSquared;
	private Camera _camera;
	private FireHazardController _fireController;

	void Start()
	{
		_particleSystem = GetComponent<ParticleSystem>();
		if(_particleSystem == null) Destroy(_particleSystem);
		_distanceSquared = Distance * Distance;
		_fireController = GetComponentInParent<FireHazardController>();
	}
	
	void Update()
	{
		if(_camera == null)
		{
			_camera = Camera.main;
			if(_camera == null) return;
		}
		var distance = (_camera.transform.position - transform.position).sqrMagnitude;
		// Example: Distance 30 gives 900, and a camera 20 units away gives 400, so emission is
		// turned off.
		var shouldEnableEmission = distance > _distanceSquared;
		if(_particleSystem.enableEmission != shouldEnableEmission)
		{
			_particleSystem.enableEmission = shouldEnableEmission && (_fireController == null || _fireController.EmissionEnabled);
		}
	}

}
