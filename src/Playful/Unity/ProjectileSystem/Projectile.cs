/*
 * Moves a damage-dealing object each frame by its own Velocity, optionally pulled by Unity
 * gravity, and takes hits from physics contacts, relayed collision events or, in the laser
 * subclass, periodic raycasts. Every hit path goes through OnCollisionWith, which asks the entity
 * manager what was struck, applies the damage and destroy flags for that entity type, and may
 * stick the projectile into world geometry. DoDestroy returns the object to the prefab pool when a
 * spawner supplied the prefab and destroys it otherwise. A pooled instance ignores further hits
 * until ResetState clears its destroyed and stuck flags. Lifetime, falling below the level's
 * DeathY and level unloading also trigger destruction.
 */
using UnityEngine;
using Playful.Unity.Entities;
using Playful.SuperLucky.Interactions;
using System;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Debug;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.Unity.Effects;
using Playful.Unity.Events;
using Playful.Unity.Utility;
using Playful.Events;
using System.Linq;

namespace Playful.Unity.ProjectileSystem {	
	/// <summary>
	/// Projectile is a versatile damage-dealing physics object. It can be built to travel in a straight line,
	/// on an indirect trajectory to a target, or find the ground or a target from the air.<para />
	/// Projectiles spawned from a ProjectileSpawner are returned to the prefab pool when destroyed.
	/// </summary>
	public class Projectile : Element {
		[Header("Damage")]
		public bool DamagePlayer;
		public bool DamageEnemy;
		public bool DamageObject;
		public string DamageEffect;
		public DamageType DamageType;
		/// <summary>
		/// Passed to TryDealDamage only when the Damage flag for the struck entity type is set.
		/// </summary>
		public int  DamageAmount = 1;
		/// <summary>
		/// When true, swipe events are neither accepted nor reacted to.
		/// </summary>
		public bool ImmuneToSwipe = true;

		[Header("Destroy")]
		public bool DestroyOnContactPlayer;
		public bool DestroyOnContactEnemy;
		public bool DestroyOnContactWorld;
		public string DestroyEffect;
		/// <summary>
		/// Consulted only for world hits whose destroy flag is off.
		/// </summary>
		public bool StickInWorldOnContact;

		[Tooltip("-1 for infinite lifetime")]
		public float Lifetime = 10f;
		/// <summary>
		/// A value of zero or below schedules no delayed destroy, so a stuck projectile then waits
		/// for another trigger.
		/// </summary>
		public float StuckInWorldLifetime = 1f;

		[Header("General")]
		public bool UseGravity;
		[Tooltip("Can be used for fx,etc that only make sense along ground")]
		[SerializeField]
		private GameObject _groundContactParticles;
		/// <summary>
		/// Flight time in seconds used when a swipe sends the projectile back to its parent.
		/// </summary>
		public float DefaultLaunchTimeToTarget = 1f;
		
		[Tooltip("Scale modifier, set back to 1 to retain the prefab collider scale")]
		public float ProjectileColliderScaleMultiplier = 0.5f;

		/// <summary>
		/// Advances only in Update's moving branch, so it stops while the projectile is stuck.
		/// </summary>
		public float TimeAlive { get; private set; }

		/// <summary>
		/// This stays null unless a spawner initialized the projectile.
		/// </summary>
		protected ProjectileSpawner _attachedToSpawner;
		[SerializeField]
		private bool _swipeReturnsToParent;  // should we return on swipe (parent must be turnback point)
		[HideInInspector]
		public Vector3 Velocity;

		private bool _isDestroyed;
		/// <summary>
		/// Key for the prefab pool; while it is null, DoDestroy destroys the object outright.
		/// </summary>
		private GameObject _originalPrefab;
		/// <summary>
		/// The rigidbody constraints as they were before the spawn freeze, restored when the grace
		/// period ends.
		/// </summary>
		private RigidbodyConstraints _rbc;
		private bool _isStuckInWorld;
		private Quaternion _stuckInWorldRotation;
		/// <summary>
		/// The first collider in the children, found in Start and used for the visibility check
		/// before a destroy effect.
		/// </summary>
		private Collider _collider;

		private ProjectileMover _mover;

		/// <summary>
		/// Requires a non-null spawner, because its ignore duration is read unconditionally when
		/// the restore is scheduled.
		/// </summary>
		public virtual void InitializeWithSpawner(ProjectileSpawner projectileSpawner) {
			_attachedToSpawner = projectileSpawner;
			if (_attachedToSpawner != null) {
				_originalPrefab = _attachedToSpawner.GetProperPrefab();
			}
			_mover = GetComponent<ProjectileMover>();

			// Prevent interaction between owner and projectile while it is still really close
			var rb = transform.GetComponent<Rigidbody>();
			if (rb != null) {
				_rbc = rb.constraints;
				// The position axes are added with a bitwise OR, so rotation constraints already
				// present are kept.
				rb.constraints |= RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
			}
			HelperFunctions.DelayAction(this, () => {
				// Reset constraints
				if (rb != null)
					rb.constraints = _rbc;
			}, projectileSpawner.IgnoreCollisionProjectileDuration);
		}

		/// <summary>
		/// Unity forces the initializer to allow only one argument, so we need to have two versions of this function
		/// to enable effects playback when manually destroying a projectile.
		/// </summary>
		public void DoDestroy(bool playFx = true) {
			// A zero location tells the private overload to use the current position.
			DoDestroy(Vector3.zero, playFx);
		}

		private void DoDestroy(Vector3 fxLocation, bool playFx = true)
        {
			// Zero doubles as "no location", so a real hit exactly at the world origin also plays
			// at the transform position.
			if (fxLocation == Vector3.zero)
            {
				 fxLocation = transform.position;
            } 
			// Play a destruction effect
			if (_collider != null && HelperFunctions.IsVisible(_collider))
			{
				// Passing playFx as false still plays the effect whenever DestroyEffect is set.
				if(playFx || !string.IsNullOrEmpty(DestroyEffect))
					EffectUtil.PlayEffectAt(this, DestroyEffect, fxLocation, false, false);
			}

			// Despawn this object
			if (_originalPrefab != null)
			{
				if (_mover != null)
				{
					// Effects owned by the mover go back to the pool before the projectile itself
					// does.
					_mover.ReturnVfxToPool();
				}
				PrefabPooler.Instance.ReturnPooledPrefab(_originalPrefab, gameObject);
			}
			else
			{
				Destroy(gameObject);
			}
			
			// Set only after despawning; from then on OnCollisionWith ignores every hit.
			_isDestroyed = true;
			// With the flag now true, this only hides the ground particles.
			UpdateGroundContactParticles();
        }

		public void Stop()
        {
			if (_mover != null)
            {
				_mover.Stop();
            }
        }

		/// <summary>
		/// Re-enables the root collider and mover that OnStuckInWorld disabled, and clears velocity
		/// and age for reuse.
		/// </summary>
		public void ResetState()
        {
			TimeAlive = 0f;
			_isDestroyed = false;
			_isStuckInWorld = false;
			var col = GetComponent<Collider>();
			if (col != null)
				col.enabled = true;
			var projMover = GetComponent<ProjectileMover>();
			if (projMover != null)
				projMover.enabled = true;
			Velocity = Vector3.zero;
			UpdateGroundContactParticles();
		}

		/// <summary>
		/// Runs each frame before gravity and movement, but only while the projectile is neither
		/// timed out nor stuck.
		/// </summary>
		protected virtual void SpecializedUpdate() { }

		/// <summary>
		/// Ignores hits while the projectile is destroyed or stuck, and hits on objects in the
		/// Projectile layer.
		/// </summary>
		protected void OnCollisionWith(GameObject go, Vector3 point, Vector3 hitNormal) {
			if (_isDestroyed) {
				return;
			}
			if (_isStuckInWorld) {
				return;
			}
			if (go.layer == LayerMask.NameToLayer("Projectile")) {
				return;
			}
			// Without a registered entity manager, the hit is dropped.
			var entMan = TypeRegistry.Resolve<IEntityManager>();
			if (entMan == null) {
				return;
			}
			var damageTarget = false;
			var destroyOnContact = false;
			// Entity types other than these three leave both flags false, so the hit neither
			// damages nor destroys but still raises the stay-alive event.
			switch (entMan.GetEntityType(go)) {
				case EntityType.Player:
					damageTarget = DamagePlayer;
					destroyOnContact = DestroyOnContactPlayer;
					break;
				case EntityType.Npc:
					damageTarget = DamageEnemy;
					destroyOnContact = DestroyOnContactEnemy;
					break;

				case EntityType.World:
					damageTarget = DamageObject;
					destroyOnContact = DestroyOnContactWorld;
					// A hit on the spawner's own object is ignored for the same grace period that
					// freezes the rigidbody at spawn.
					if (_attachedToSpawner != null && go == _attachedToSpawner.gameObject && TimeAlive < _attachedToSpawner.IgnoreCollisionProjectileDuration) {
						return;
					}
					if (destroyOnContact)
					{
						this.SendExplicitEvent(new CollisionWithEnvironmentEvent(point, go.tag));
					}
					else
                    {
						if (StickInWorldOnContact)
                        {
							// Sticking does not end this call: damage may still be dealt below,
							// and the stay-alive event is still sent.
							OnStuckInWorld(go, point, hitNormal);
                        }
                    }
					break;
			}

			var hasDamaged = false;
			if (damageTarget) {
				hasDamaged = entMan.TryDealDamage(this, go, DamageAmount, DamageEffect, point, hitNormal, DamageType);
			}

			if (destroyOnContact) {
				// Whether damage landed decides whether the effect is forced; for example, a
				// destroying hit that deals no damage plays it only if DestroyEffect is set.
				DoDestroy(point, hasDamaged);
			}
			if (!_isDestroyed) {
				this.SendExplicitEvent(new CollisionStayAliveEvent(point, hitNormal));
			}
		}


		#region Events
		/// <summary>
		/// Start runs once per instance, so a pooled projectile is not registered or shrunk again
		/// when reused.
		/// </summary>
		private void Start() {
			var pOITemp = HelperFunctions.EnsureComponent<PointOfInterest>(this);
			pOITemp.Type = PointOfInterestType.Shiny;

			Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
			Events.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionInteraction);

			_collider = GetComponentInChildren<Collider>();
			var sc = _collider as SphereCollider;
			if (sc != null) {
				sc.radius *= ProjectileColliderScaleMultiplier;
			}

			ApplicationEvents.Node.RegisterEventHandler("before_load_level", OnBeforeLoadLevel);
		}

		private void OnDestroy() {
			// Once the application events object is gone, there is no handler left to remove.
			if (!ApplicationEvents.HasInstance) {
				return;
			}
			ApplicationEvents.Node.RemoveEventHandler("before_load_level", OnBeforeLoadLevel);
		}

		private void OnBeforeLoadLevel() {
			// Only active projectiles are despawned here, and without effects.
			if (gameObject.activeSelf)
            {
				DoDestroy(false);
            }			// We can't be counted on to clean up ourselves even if we're disabled,
						// as our parents contollers may no longer exist after level change.
		}

		private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
			if (ImmuneToSwipe)
				return;
			// A projectile that is not immune accepts the swipe, then either flies back to its
			// parent or is destroyed.
			e.Accept();
			ReactToSwipe();
        }
		#endregion

		private void Update() {
			// && binds tighter than ||, so the lifetime test needs a positive Lifetime, while a
			// missing GameConfiguration or a position below DeathY destroys regardless; for
			// example, Lifetime 10 with TimeAlive 10.02 destroys.
			if (Lifetime > 0f && TimeAlive >= Lifetime || (GameConfiguration.Instance == null || transform.position.y < GameConfiguration.Instance.ActiveLevelSettings.DeathY)) {
				DevModeController.RecordProjectileTimeout(this);
				// Destroy this object
				DoDestroy();
				return;
			}
			// A stuck projectile skips movement and ageing, so its lifetime no longer counts down;
			// only the delayed destroy, the DeathY test or the configuration test can remove it.
			if (_isStuckInWorld) {
				// keep up with the parent
				transform.rotation = _stuckInWorldRotation;
				return;
			}

			// hook for derived classes
			SpecializedUpdate();

			if (UseGravity) {
				// Explicit Euler step; for example, with gravity y = -9.81 and a deltaTime of
				// 0.02, the vertical velocity drops by about 0.196 each frame.
				Velocity += UnityEngine.Physics.gravity * Time.deltaTime;
			}
			transform.position += Velocity * Time.deltaTime;
			TimeAlive += Time.deltaTime;
		}

		/// <summary>
		/// Disables ground contact particles when the projectile is destroyed or airborne. Only affects projectiles that use surface-following movement type.
		/// </summary>
		public void UpdateGroundContactParticles()
		{
			// Does nothing without both a mover and a particle object.
			if (_mover != null && _groundContactParticles != null)
			{
				_groundContactParticles.SetActive(!_isDestroyed);
				if (_isDestroyed)
				{
					return;
				}
				var particlesEmits = _groundContactParticles.GetComponentsInChildren<ParticleSystem>();
				for (var i = 0; i < particlesEmits.Length; i++)
				{
					var emission = particlesEmits[i].emission;
					// Emission stays on unless the mover is both airborne and of the FollowSurface
					// type, so other movers keep emitting even in the air.
					emission.enabled = !_mover.Airborne || !(_mover.MoverType == ProjectileMover.ProjectileMoverType.FollowSurface);
				}
			}
		}
	

		private void ReactToSwipe() {
			// Destroy or effects/collide, etc
			if (_swipeReturnsToParent) {
				LaunchBackToParent();
			} else {
				DoDestroy();
			}
		}

		private void LaunchBackToParent() {
			// may want to add more rotation at the end to realign 'forward'
			if (transform.parent != null) {
				// Launches toward the parent's position at this moment, arriving after
				// DefaultLaunchTimeToTarget seconds.
				HelperFunctions.LaunchAndHitExactTime(transform, transform.parent.position, DefaultLaunchTimeToTarget);
			} else {
				DebugPlayful.LogError("Launching back to parent failed because transform.parent is null");
			}
		}

		private void OnCollisionInteraction(CollisionInteractionEvent e)
        {
			// Relayed collisions use the projectile's own position as the hit point.
			OnCollisionWith(e.SourceObject, gameObject.transform.position, e.Normal);     
		}

		private void OnCollisionEnter(Collision collision) {
			// Unity sends collision callbacks to disabled scripts too, so this check filters them
			// out.
			if (!enabled)
			{
				return;
			}

			DevModeController.RecordProjectileCollision(gameObject, collision);
			// Only the first contact's point and normal are used.
			OnCollisionWith(collision.collider.gameObject, collision.contacts[0].point, collision.contacts[0].normal);
		}

		private void OnStuckInWorld(GameObject go, Vector3 point, Vector3 hitNormal) {
			_isStuckInWorld = true;
			RaycastHit hit;
			// Casts down from 2 units above the contact, against only the struck object's layer,
			// so the ray reaches exactly the contact height; it snaps to the surface only if that
			// same object is hit, and otherwise keeps the raw contact point.
			if (UnityEngine.Physics.Raycast(new Ray(point + Vector3.up * 2f, Vector3.down), out hit, 2f, 1 << go.layer) && hit.collider.gameObject == go) {
				// Snap to the hit ground surface. Try a simple downward ray
				transform.position = hit.point;
			} else {
				transform.position = point;
			}

			// HACK: delay destroying because random bullets flying around and colliding with you
			// sucks in most of our games.
			if (StuckInWorldLifetime > 0f) {
				HelperFunctions.DelayAction(this, () => {
					// The delayed destroy forces the effect when DamageObject is set.
					DoDestroy(DamageObject);
				}, StuckInWorldLifetime);
			}

			// Disable any movement scripts
			var projMover = GetComponent<ProjectileMover>();
			if (projMover != null) {
				projMover.enabled = false;
			}
			var autoRot = GetComponentInChildren<AutoRotate>();
			if (autoRot != null) {
				autoRot.enabled = false;
			}
			var orientToVelo = GetComponentInChildren<OrientToVelocity>();
			if (orientToVelo != null) {
				orientToVelo.enabled = false;
			}
			var world2Projectile = GetComponentInChildren<LocalToWorldRotation>();
			if (world2Projectile != null) {
				world2Projectile.enabled = false;
			}

			// We can no longer collide with anything
			GetComponent<Collider>().enabled = false;
			// Update reapplies this rotation every frame while the projectile is stuck.
			_stuckInWorldRotation = transform.rotation;

			// let other things know we just got stuck
			this.SendExplicitEvent(new ProjectileStuckInWorldEvent(StuckInWorldLifetime, point, hitNormal));
		}		
		
#region EventTypes
		/// <summary>
		/// Sent after any handled hit that leaves the projectile alive.
		/// </summary>
		public class CollisionStayAliveEvent : CoreEvent
		{
			public CollisionStayAliveEvent(Vector3 hitPosition, Vector3 hitNormal)
			{
				HitPoint = hitPosition;
				HitNormal = hitNormal;
			}

			public Vector3 HitPoint { get; private set; }

			public Vector3 HitNormal { get; private set; }
		}
		/// <summary>
		/// Sent only for world hits that destroy the projectile, and carries the struck object's
		/// tag.
		/// </summary>
		public class CollisionWithEnvironmentEvent : CoreEvent
		{
			public CollisionWithEnvironmentEvent(Vector3 hitPosition, string environmentTypeTag)
			{
				HitPoint = hitPosition;
				EnvironmentTypeTag = environmentTypeTag;
			}

			public Vector3 HitPoint { get; private set; }
			public string EnvironmentTypeTag { get; private set; }
		}
		/// <summary>
		/// Sent once when the projectile sticks; StuckTime is the configured delay before its
		/// removal.
		/// </summary>
		public class ProjectileStuckInWorldEvent : CoreEvent
		{
			public ProjectileStuckInWorldEvent(float stuckTime, Vector3 hitPoint, Vector3 hitNormal)
			{
				StuckTime = stuckTime;
				HitPoint = hitPoint;
				HitNormal = hitNormal;
			}

			public float StuckTime { get; private set; }

			public Vector3 HitPoint { get; private set; }

			public Vector3 HitNormal { get; private set; }
		}

        /// <summary>
        /// Pairs a projectile's object with Unity collision data.
        /// </summary>
        public class ProjectileCollisionEvent : CoreEvent
        {
            public ProjectileCollisionEvent(GameObject projectileObject, Collision collisionData)
            {
                ProjectileObject = projectileObject;
                CollisionData = collisionData;
            }

            public GameObject ProjectileObject { get; private set; }

            public Collision CollisionData { get; private set; }
        }
#endregion
    }

		/// <summary>
		/// Special projectile that uses a line as the emission source to resolve collisions.
		/// </summary>
		public class ProjectileLaser : Projectile
		{
			public float RaycastDistance = 100f;
			[Tooltip("Cast a ray to update beam collision every X seconds (0 to disable limiter)")]
			public float RaycastFrequency;
			public string ImpactFx;
			/// <summary>
			/// Unscaled time of the last raycast, which makes the frequency limit independent of
			/// time scale.
			/// </summary>
			private float _lastRaycast;
			private LineRenderer _renderer;
		
			[Tooltip("Surge increases acceleration by a set amount each frame. -1 to disable")]
			public float FollowPlayerLerpSurge = -1f;
			/// <summary>
			/// Both values only grow and are never reset, so tracking keeps getting faster for the
			/// laser's whole life.
			/// </summary>
			private float _accelRate = 0f;
			private float _lerpSpeed = 0f;

			/// <summary>
			/// Skips the base setup, so there is no pool prefab, mover or rigidbody freeze, and
			/// DoDestroy destroys a laser outright.
			/// </summary>
			public override void InitializeWithSpawner(ProjectileSpawner projectileSpawner) {
				transform.parent = projectileSpawner.transform;
				_attachedToSpawner = projectileSpawner;
			}


			protected override void SpecializedUpdate() {


				var player = TypeRegistry.Resolve<IEntityManager>().GetActivePlayer();
				if (FollowPlayerLerpSurge > 0f && player != null && _attachedToSpawner != null) {
					// Surge feeds acceleration, which feeds lerp speed; for example, with surge 2
					// and 0.02 s frames, acceleration gains 0.04 per frame and speed reaches 1
					// after about 50 frames, from which point Lerp snaps straight to the player.
					_accelRate += FollowPlayerLerpSurge * Time.deltaTime;
					_lerpSpeed += _accelRate * Time.deltaTime;
					var playerPosition = player.GetTransform().position;
					_attachedToSpawner.transform.rotation = Quaternion.Lerp(_attachedToSpawner.transform.rotation, Quaternion.LookRotation(playerPosition - _attachedToSpawner.transform.position),
						_lerpSpeed);
				}

				// With RaycastFrequency at 0, the difference is never below it, so the ray is cast
				// every frame.
				if (Time.unscaledTime - _lastRaycast < RaycastFrequency) {
					return;
				}
				_lastRaycast = Time.unscaledTime;

				var usedDistance = RaycastDistance;
				RaycastHit hit;
				// take a hit right where we're at
				if (UnityEngine.Physics.Raycast(transform.position, transform.forward, out hit, RaycastDistance)) {
					usedDistance = hit.distance;
					// Each ray hit goes through the common handler, so a laser that destroys on
					// contact is removed at its first hit.
					OnCollisionWith(hit.collider.gameObject, hit.point, hit.normal);
					if (!string.IsNullOrEmpty(ImpactFx)) {
						EffectUtil.PlayEffectAt(this, ImpactFx, hit.point, false, false);
					}
				}

				// extend the line portion
				if (_renderer != null) {
					// Point 1 is placed along z at the hit distance, or at RaycastDistance on a
					// miss.
					_renderer.SetPosition(1, new Vector3(0, 0, usedDistance));
				}
			}

			private void Start() {
				_renderer = GetComponent<LineRenderer>(); 
			}
		}
}
