/*
 * Makes a rigidbody bounce off whatever it hits using its own reflected velocity, count impacts
 * after the player has handled it, and explode when the configured conditions are met. FixedUpdate
 * stores the velocity from before contact, and OnCollisionEnter reflects that stored value. The
 * event handlers registered in Start set Thrown, latch player involvement and reset the impact
 * count. OnCollisionEnter then runs a fixed chain: collision event, optional bonk, bonk-settings
 * explosion, splode checks, impact counting and finally the bounce. Splode applies damage, plays
 * effects and destroys the object.
 */
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Physics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Playful.SuperLucky.Gameplay.Physics
{
	public class BallPhysics : Element
	{
		/// <summary>
		/// Set by the throw, bounce and swipe handlers, and cleared only when a collision produces
		/// a bounce too weak to apply.
		/// </summary>
		public bool Thrown { get; private set; }

		[Tooltip("What ratio of the velocity is converted into bounce velocity.")]
		public float Bounciness = .5f;

		/// <summary>
		/// Scales only the horizontal part of the bounce velocity by (1 - Friction), because the
		/// vertical part is restored afterwards; 1 removes it and 0 keeps it.
		/// </summary>
		[Tooltip("What ratio of the velocity is converted into bounce velocity.")]
		[Range(0, 1)]
		public float Friction = .5f;

		[Tooltip("The effect to play when bouncing.")]
		public string BounceEffect;

		[Tooltip("An animation trigger to set when bouncing.")]
		public string AnimTrigger = "Action";

		[Tooltip("Whether or not to send a BonkInteractionEvent to targets we hit.")]
		public bool BonkTargetsOnHitAfterThrow = false;

		[Tooltip("Whether or not to explode on hit after we've been thrown. Any NPC projectile counts as thrown.")]
		public bool SplodeOnImpactAfterThrow = false;
		/// <summary>
		/// Compared with _numImpacts before that collision adds to it, so 2 explodes on the third
		/// counted impact after a reset, and 0 explodes on the first qualifying hit.
		/// </summary>
		[Tooltip("Number of impacts before exploding after thrown. -1 = Infinite number of bounces allowed. Requires 'SplodeOnImpactAfterThrow'")]
		public int NumberOfImpactsBeforeSplode = 0;

		[Tooltip("If we SplodeOnImpactAfterThrow, this makes it so that it will only explode if the throw was from the player.")]
		public bool RequiresPlayerThrow = false;

		[Tooltip("The effect to play when exploding.")]
		public string SplodeEffect = "Enemy/Mob_Death";

		[Tooltip("The effect asset to play when exploding.")]
		public EffectData ExplosionEffectAsset;

		[Tooltip("The damage radius on the explosion.")]
		public float SplodeDamageRadius = 0;

		[Tooltip("If true, sends one damage event to the first hit collider")]
		[SerializeField] private bool _singleTargetExplosion = false;

		[Tooltip("Whether or not the explosion can damage the player. This is set to false automagically whenever the player swipes or throws this object.")]
		public bool CanDamagePlayer = false;

		public int CoinAmount = 1;

		[Tooltip("Displays particle effect on bounce to indicate number of bounces remaining.")]
		public bool LightUpOnBounce = false;

		[Tooltip("Modifies blink rate on bounce to indicate number of bounces remaining.")]
		public bool BlinkOnBounce = false;

		[Tooltip("Bomb explodes instantly upon colliding with a gameobject using one of these tags")]
		[SerializeField] private List<string> InstantSplodeOnTags = new List<string>();

		[SerializeField] private GameObject _toEnableOnPlayerInteraction = null;

		private Vector3 _lastVelocity;
		private Animator _animator;
		private Rigidbody _body;
		/// <summary>
		/// Counted only once a player interaction is latched, at most once per
		/// _impactsIncreasedCooldown seconds. It is reset to 0 by a player bounce, swipe or pickup,
		/// or set directly by ActivateBounceTracking.
		/// </summary>
		private int _numImpacts = 0;

		/// <summary>
		/// Every collision stamps this time, so OnCollisionStay reruns the collision logic at most
		/// once per _stayCollisionCooldown seconds.
		/// </summary>
		private float _lastTimeCollision = -1.0f;
		private float _stayCollisionCooldown = 1.0f;
		private float _lastTimeImpactsIncreased = -1.0f;
		private float _impactsIncreasedCooldown = 0.25f;
		
		public const float ReboundHeight = 6f;
		public const float MinimumBounceSquareMagnitude = 1f;

		private BounceInteractionEvent _lastBounce;

		/// <summary>
		/// Every assignment only ORs in true, so once any player interaction is seen this stays set
		/// for the object's lifetime.
		/// </summary>
		private bool _wasPlayerInteraction = false;
		private GameObject _bounceColorEffect = null;
		private MomentumFudge _fudge;

		/// <summary>
		/// On first access, ensures a MomentumFudge component exists and caches it.
		/// </summary>
		public MomentumFudge Fudge
		{
			get
			{
				if (_fudge == null)
				{
					_fudge = HelperFunctions.EnsureComponent<MomentumFudge>(this);
				}

				return _fudge;
			}
		}

		/// <summary>
		/// Collision callbacks run after the physics step has already changed the velocity, so the
		/// bounce reflects the value stored here. _body is also first assigned here, and
		/// OnCollisionEnter does nothing until it is.
		/// </summary>
		private void FixedUpdate()
		{
			_body = GetComponent<Rigidbody>();
			if (_body != null)
			{
				_lastVelocity = _body.velocity;
			}
		}

		/// <summary>
		/// The old indicator is always destroyed first. Counts 0, 1 and 2 then pick an effect and
		/// blink levels 1 to 3, while any other count leaves no effect and keeps the previous blink
		/// setting.
		/// </summary>
		private void DisplayBounceColorEffect(int numBounces)
		{
			if (_bounceColorEffect)
			{
				Destroy(_bounceColorEffect);
			}

			switch (numBounces)
			{
				case 0:
					if (LightUpOnBounce) { _bounceColorEffect = EffectUtil.PlayEffect(this, "BallBounceGreenSetup", true); }
					if (BlinkOnBounce) { HelperFunctions.SetBlinkParam(this.gameObject, 1); }
					break;
				case 1:
					if (LightUpOnBounce) { _bounceColorEffect = EffectUtil.PlayEffect(this, "BallBounceYellowSetup", true); }
					if (BlinkOnBounce) { HelperFunctions.SetBlinkParam(this.gameObject, 2); }
					break;

				case 2:
					if (LightUpOnBounce) { _bounceColorEffect = EffectUtil.PlayEffect(this, "BallBounceRedSetup", true); }
					if (BlinkOnBounce) { HelperFunctions.SetBlinkParam(this.gameObject, 3); }
					break;
			}
		}

		private void OnPlayerInteraction()
		{
			if (_toEnableOnPlayerInteraction != null)
			{
				_toEnableOnPlayerInteraction.SetActive(true);
			}
		}

		/// <summary>
		/// Latches player involvement and starts the count at the given value, so a caller can
		/// begin part-way through the bounce budget.
		/// </summary>
		public void ActivateBounceTracking(int numImpacts)
		{
			_wasPlayerInteraction = true;
			OnPlayerInteraction();

			_numImpacts = numImpacts;
			DisplayBounceColorEffect(numImpacts);
		}

		private void OnThrowInteraction(ThrowInteractionEvent e)
		{
			Thrown = true;
			_wasPlayerInteraction = _wasPlayerInteraction || e.IsPlayerInteraction;
			if (e.IsPlayerInteraction)
			{
				CanDamagePlayer = false;
				OnPlayerInteraction();
			}
		}

		private void OnBounceInteractionEvent(BounceInteractionEvent e)
		{
			// A zero-force bounce, like the one OnCollisionEnter broadcasts, is dropped here, so
			// it cannot reset the impact count if it reaches this handler.
			if (e.Force.sqrMagnitude <= 0)
			{
				return;
			}

			_lastBounce = e;
			_wasPlayerInteraction = _wasPlayerInteraction || e.IsPlayerInteraction;

			// Once player involvement is latched, every accepted bounce restarts the impact
			// budget.
			if (_wasPlayerInteraction)
			{
				_numImpacts = 0;
				DisplayBounceColorEffect(0);
				OnPlayerInteraction();
			}
			Thrown = true;
		}

		private void OnSwipeInteraction(SwipeInteractionEvent e)
		{
			Thrown = true;
			_wasPlayerInteraction = _wasPlayerInteraction || e.IsPlayerInteraction;
			if (e.IsPlayerInteraction)
			{
				_numImpacts = 0;
				_wasPlayerInteraction = true;
				DisplayBounceColorEffect(0);
				CanDamagePlayer = false;

				// Diffuse the bomb
				FlashColorAndExplodeOnDamage explode = GetComponent<FlashColorAndExplodeOnDamage>();
				if (explode != null)
				{
					explode.Diffuse();
				}

				OnPlayerInteraction();
			}
		}

		/// <summary>
		/// Unlike the other handlers, this does not set Thrown, and only a Player-tagged source
		/// resets the count.
		/// </summary>
		private void OnPickupInteraction(PickupInteractionEvent e)
		{
			// Basically a dupe of 'OnBounceInteractionEvent()' except for player
			if (e.SourceObject.CompareTag("Player"))
			{
				_numImpacts = 0;
				_wasPlayerInteraction = true;
				DisplayBounceColorEffect(0);
				OnPlayerInteraction();
			}
		}

		/// <summary>
		/// Reruns the collision logic while contact persists. OnCollisionEnter stamps the same
		/// time, so a fresh contact also holds off the next repeat for a full cooldown.
		/// </summary>
		void OnCollisionStay(Collision collision)
		{
			// Collision Stay is called even if the object is resting and NOT moving!
			// Thus, we should only call this if the bomb has been moving
			if (Time.time >= (_lastTimeCollision + _stayCollisionCooldown))
			{
				OnCollisionEnter(collision);
				_lastTimeCollision = Time.time;
			}
		}

		private void OnCollisionEnter(Collision collision)
		{
			// This runs before every early return, so each collision enqueues the trinket,
			// including contacts with the player and collisions while kinematic.
			if (_trinket != null)
			{
				TrinketCollectQueue.Enqueue(_trinket);
			}

			_lastTimeCollision = Time.time;

			if (_body == null)
			{
				return;
			}

			if (_body.isKinematic)
			{
				return;
			}

			if (collision.collider.gameObject.CompareTag("Player"))
			{
				return;
			}

			// The hit object goes first: if it consumes this event, nothing else here runs.
			CollisionInteractionEvent collisionEvent = new CollisionInteractionEvent(this, collision);
			collision.transform.SendEvent(collisionEvent);
			if (collisionEvent.IsConsumed)
			{
				return;
			}

			// Before bonking, stored momentum and the last bounce are cleared; a consumed bonk
			// stops the bounce.
			if (BonkTargetsOnHitAfterThrow && Thrown)
			{
				var m = Fudge.MomentumDirection;
				m.y = 0;
				m.Normalize();
				Fudge.MomentumDirection = Vector3.zero;
				_lastBounce = null;

				BonkInteractionEvent e = new BonkInteractionEvent(this);
				collision.transform.SendEvent(e);
				if (e.IsConsumed)
				{
					return;
				}
			}

			var enemyRigidBody = collision.rigidbody;

			if (enemyRigidBody != null)
			{
				var settings = enemyRigidBody.GetComponent<BonkInteractionSettings>();
				// The hit body can request this object's explosion. Splode receives no body here,
				// so with single-target explosions on it returns without effects or destruction.
				if (settings != null && settings.ShouldSplodeSourceOnBonk)
				{
					Splode();
					return;
				}
			}

			// Exploding needs SplodeOnImpactAfterThrow plus either latched player involvement or
			// RequiresPlayerThrow off. A negative NumberOfImpactsBeforeSplode never meets the
			// count, which leaves InstantSplodeOnTags as the only trigger.
			bool satisfiesSplodeConditions = SplodeOnImpactAfterThrow && (this._wasPlayerInteraction || !this.RequiresPlayerThrow);
			bool satisfiesNumberOfImpactConditions = this._numImpacts >= this.NumberOfImpactsBeforeSplode && this.NumberOfImpactsBeforeSplode >= 0;
			
			if ((satisfiesSplodeConditions && satisfiesNumberOfImpactConditions)
				|| this.InstantSplodeOnTags.Contains(collision.gameObject.tag))
			{
				Splode(enemyRigidBody);
				return;
			}

			if (this._wasPlayerInteraction)
			{

				// Trigger events for items kicked and enemy kicked. These are meant to trigger whenever an item is kicked, even if it dies from it
				BounceInteractionEvent hitEvent = new BounceInteractionEvent(null, Vector3.zero, 0, 0, false, PlayerJumpType.PlatformBounce);
				Events.SendEvent(hitEvent);

				// Cooldown clamp the increment of impacts
				if (Time.time >= (_lastTimeImpactsIncreased + _impactsIncreasedCooldown))
				{
					_numImpacts++;
					DisplayBounceColorEffect(_numImpacts);
					_lastTimeImpactsIncreased = Time.time;
				}
			}

			// Sums all contact normals into one direction. Reflect gives the same result for
			// either sign of the normal, so the negation below does not change the bounce.
			Vector3 normal = new Vector3();

			for (int i = 0; i < collision.contacts.Length; i++)
			{
				normal += collision.contacts[i].normal;
			}

			normal.Normalize();


			Vector3 dir = Vector3.Reflect(_lastVelocity, -normal).normalized;
			// Example: a pre-impact velocity of (4,-10,0) on flat ground reflects to (4,10,0), and
			// Bounciness .5 gives (2,5,0). Friction .5 halves only x and z, giving (1,5,0), whose
			// square magnitude of 26 passes the minimum check.
			Vector3 newVelocity = dir * _lastVelocity.magnitude * Bounciness;

			float newYVelocity = newVelocity.y;
			newVelocity *= (1 - Friction);
			newVelocity.y = newYVelocity;

			if (newVelocity.sqrMagnitude > MinimumBounceSquareMagnitude)
			{
				EffectUtil.PlayEffectAt(this, BounceEffect, collision.contacts[0].point, false);
				GetComponent<Rigidbody>().velocity = newVelocity;

				if (_animator != null && !string.IsNullOrEmpty(AnimTrigger))
				{
					// Fires only on a real rebound, where the new velocity opposes the old one and
					// changed by more than 2 units per second (compared squared). In the example,
					// the dot product is -46 and the change squares to 234. Otherwise the trigger
					// is reset so a stale one cannot fire later.
					if (Vector3.Dot(_body.velocity, _lastVelocity) < 0f && (_lastVelocity - GetComponent<Rigidbody>().velocity).sqrMagnitude > 2f * 2f)
					{
						_animator.SetTrigger(AnimTrigger);
					}
					else
					{
						_animator.ResetTrigger(AnimTrigger);
					}
				}
			}
			else
			{
				// The bounce is too weak, so the engine's own contact response stands and bonking
				// stays off until the next throw.
				Thrown = false;
			}
		}

		/// <summary>
		/// Single-target mode sends 1 damage and a zero-strength knockback, aimed away from this
		/// object, to hitBody only, and returns early when there is none. Otherwise a positive
		/// radius damages the area, passing CanDamagePlayer along. Effects then play and the object
		/// is destroyed.
		/// </summary>
		public void Splode(Rigidbody hitBody = null)
		{
			if (_singleTargetExplosion)
			{
				if (hitBody == null)
				{
					return;
				}
				else
				{
					var damageEvent = new DamageInteractionEvent(this.transform, DamageType.Default, 1, DeathType.Damage, Vector3.zero);

					// Apply damage to target
					hitBody.SendEvent(damageEvent);

					var forceEvent = new KnockbackInteractionEvent(this.transform, 0, (hitBody.position - this.transform.position).normalized, DeathType.Damage);
					hitBody.SendEvent(forceEvent);
				}
			}
			else if (SplodeDamageRadius > 0)
			{
				HelperFunctions.DamageInRadius(this.gameObject, SplodeDamageRadius, CanDamagePlayer);
			}

			// Play the effects
			EffectUtil.PlayEffect(this, SplodeEffect, false);

			if (this.ExplosionEffectAsset != null)
			{
				this.ExplosionEffectAsset.DoEffects(this.transform.position, transform.rotation);
			}

			_sploded = true;

			Destroy(gameObject);
		}

		private bool _sploded = false;

		private Trinket _trinket;

		private void Start()
		{
			_animator = GetComponent<Animator>();

			_trinket = GetComponent<Trinket>();

			// Apart from ActivateBounceTracking, these handlers are the only code that sets Thrown
			// or latches player involvement.
			Events.RegisterEventHandler<ThrowInteractionEvent>(OnThrowInteraction);
			Events.RegisterEventHandler<BounceInteractionEvent>(OnBounceInteractionEvent);
			Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
			Events.RegisterEventHandler<PickupInteractionEvent>(OnPickupInteraction);
		}
	}
}
