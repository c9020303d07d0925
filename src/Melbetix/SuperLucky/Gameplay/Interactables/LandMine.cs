/*
 * Drives a buried mine that reacts to a burrowing player. Each frame, Update compares the player's
 * squared distance with a warning radius and an explosion radius. As the player closes in, it arms
 * the Animator and raises its playback speed, and inside the inner radius it fires the Explode
 * trigger. In bump-only mode the radii only set the blink, and Explode runs when a burrow
 * collision event arrives; it spawns projectiles, flings the mine's kinematic child pieces as
 * timed debris and enables the mine's own SelfDestruct.
 */
using Playful.SuperLucky.Interactions;
using System.Collections.Generic;
using UnityEngine;
using Playful.SuperLucky;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.ProjectileSystem;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Events;

namespace Playful.SuperLucky.Gameplay.Interactables
{
	[RequireComponent(typeof(SelfDestruct))]
	[RequireComponent(typeof(Animator))]
	public class LandMine : Element
	{
		[SerializeField] 
		private float _warningDistance;
		private float DebrisLifeTime = 2;
		[SerializeField] 
		private float _explodeDistance;
		[SerializeField]
		private float _blinkSpeed = 5;
		[SerializeField] 
		private float _rigidbodyExplosiveForce = 3000;
		private float _rigidbodyExplosionRadius = 5;
		private ProjectileSpawner _projectileSpawner;
		private SelfDestruct _selfDestruct;
		private bool _isExploding;
		private Animator _animator;
		private float _blinkParam;
		[SerializeField]
		private bool _onlyExplodeOnBump=false;
		private KillPlayerOnHit _damageOnContact;
		// Extra materials we pickup so our glows can fade out correctly
		private List<Material> _materials = new List<Material>();
		
		private void Start()
		{
			_selfDestruct = GetComponent<SelfDestruct>();
			_projectileSpawner = GetComponent<ProjectileSpawner>();
			var renderers = GetComponentsInChildren<MeshRenderer>();
			_animator=GetComponent<Animator>();
			_damageOnContact = HelperFunctions.EnsureComponent<KillPlayerOnHit>(this);
			if(_damageOnContact!=null)
			{
				_damageOnContact.AlwaysLethal = false;
			}

			// Nothing in this class unregisters this handler, so OnBurrowStateEvent checks this !=
			// null, which Unity's overloaded equality makes false once the mine is destroyed.
			Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowStateEvent);

			for (var i=0;i<renderers.Length;++i) 
			{
				var material = MaterialInstanceController.RequestFirstInstancedMaterial(this, renderers[i]);

				if(material!=null)
				{
					_materials.Add(material);
				}
			}
		}

		protected virtual void OnBurrowStateEvent(BurrowStateEvent e)
		{
			if (this != null && PlayerController.Instance != null)
			{
				if (_onlyExplodeOnBump && e.StateEventType == BurrowStateEvent.BurrowStateEventType.Collision)
				{
					Explode();
				}
			}
		}
		
		private void Update()
		{
			var playerMagnitude = (PlayerController.Instance.transform.position -transform.position).sqrMagnitude;
			
			// Squared distances avoid a square root; outside the warning radius, or whenever the
			// player is not burrowing, the mine disarms and plays at normal speed.
			if (PlayerController.Instance.IsBurrowing == false || playerMagnitude > _warningDistance*_warningDistance)
			{
				_animator.SetBool("Armed", false);
				_animator.speed = 1;

				return;
			}

			// In bump-only mode the player can stand inside the explosion radius without setting
			// it off; the code falls through and the blink ratio clamps to 1 there.
			if (playerMagnitude < _explodeDistance*_explodeDistance)
			{
				if (!_onlyExplodeOnBump)
				{
					_animator.speed = 1;
					_animator.SetTrigger("Explode");
					_animator.SetBool("Armed", true);
					return;
				}
			}
			
			_animator.SetBool("Armed", true);

			var playerDistance = Mathf.Sqrt(playerMagnitude);
			
			// The blink ratio runs from 0 at the warning radius to 1 at the explosion radius and
			// moves toward it by at most 1 per second. With warning 10, explode 2 and the player 6
			// away, the target is (10-6)/(10-2)=0.5, giving speed 0.5*5=2.5 once reached.
			_blinkParam = Mathf.MoveTowards(_blinkParam, Mathf.Clamp01((_warningDistance - playerDistance) / (_warningDistance - _explodeDistance)), Time.deltaTime);

			var speed = _blinkParam * _blinkSpeed;

			_animator.speed = speed;
		}

		void Explode()
		{
			var rigidbodies =GetComponentsInChildren<Rigidbody>();
			var rigidbody = GetComponent<Rigidbody>();

			if (_projectileSpawner != null)
			{
				_projectileSpawner.Spawn();
			}

			// Loop through rigidbodies and add force to obliterate the mine
			for (int i = 0; i < rigidbodies.Length; i++)
			{
				var rigidBody = rigidbodies[i];

				// Only kinematic pieces other than the mine's own root Rigidbody become debris;
				// GetComponentsInChildren includes the root object itself, hence the Equals check.
				if (rigidBody.isKinematic == false || rigidBody.Equals(rigidbody)) continue;

				rigidBody.isKinematic = false;
				rigidBody.transform.parent = null;
				rigidBody.angularVelocity = Random.onUnitSphere * 40f;
				rigidBody.AddExplosionForce(_rigidbodyExplosiveForce, transform.position, _rigidbodyExplosionRadius);

				var col = rigidBody.GetComponent<Collider>();
				if (col != null && !col.isTrigger)
				{
					col.enabled = true;
				}
					
				// Each piece gets its own SelfDestruct that waits DebrisLifeTime, 2 seconds, then
				// scales out over 1 second.
				var selfDestruct = rigidBody.gameObject.AddComponent<SelfDestruct>();
				selfDestruct.ScaleOut = true;
				selfDestruct.Delay = DebrisLifeTime;
				selfDestruct.ScaleOutDuration = 1;
			}

			_selfDestruct.enabled = true;
		}
		
		
		private void OnDrawGizmos()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(transform.position, _warningDistance);
			
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, _explodeDistance);
		}
		
	}
}
