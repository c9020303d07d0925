/*
 * Runs a fuse countdown once a ProjectileStuckInWorldEvent arrives. It flickers this object's
 * instanced material between red and black, with flips coming faster as time runs out, then leaves
 * it red. Start fetches the material and registers the handler, and Update does nothing until the
 * material exists.
 */
using UnityEngine;
using static Playful.Unity.ProjectileSystem.Projectile;
using Playful.SuperLucky.Utilities;
using Playful.Events;

namespace Playful.SuperLucky.Effects
{
public class BombFuseEffect : MonoBehaviour 
{
	private Material _material;
	private float _fuseTime;
	private float _flickerTimer;
	private float _flickerSpeed = 0.5f;
	private bool _flickerOn = true;
	
	private void Start() 
	{
		_material = MaterialInstanceController.RequestFirstInstancedMaterial(this, this);
		this.RegisterEventHandler<ProjectileStuckInWorldEvent>(OnProjectileStuckInWorldEvent);
	}
	
	private void StartFuse(float time)
	{
		_fuseTime = time;
		_flickerTimer = _flickerSpeed;
		_flickerOn = true;
	}
	
	private void OnProjectileStuckInWorldEvent(ProjectileStuckInWorldEvent e)
	{
		StartFuse(e.StuckTime);
	}
	
	private void Update() 
	{
		if (_material == null)
			return;
		
		if (_fuseTime > 0.0f)
		{
			_fuseTime -= Time.deltaTime;
			if (_fuseTime <= 0.0f)
			{
				// Once the fuse reaches zero the outer check fails on later frames, so the red set
				// here stays.
				_material.SetColor("_Color", Color.red);
			}
			else
			{
				if (_flickerTimer > 0.0f)
				{
					_flickerTimer -= Time.deltaTime;
					
					if (_flickerTimer <= 0.0f)
					{
						_flickerOn = !_flickerOn;
						_material.SetColor("_Color", _flickerOn ? Color.red : Color.black);
						// The next flip waits a fifth of the remaining fuse: with 2 s left it
						// comes after 0.4 s, and with 0.5 s left after 0.1 s.
						_flickerTimer = _fuseTime / 5;
					}
				}
			}
		}
	}
}

}
