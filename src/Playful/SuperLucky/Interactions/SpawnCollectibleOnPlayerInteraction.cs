/*
 * Makes an object react to player interactions by emitting collectibles, bobbing, and finally
 * shattering. Start registers handlers for damage, bonk, stomp, swipe and exit-burrow events, plus
 * burrow events when their flag is set; each handler checks InteractionBitFlags and calls OnHit
 * with the event's player or the global PlayerController. OnHit emits collectibles while uses
 * remain, bobs the object, counts down multi-use charges and, when breaking is due, grants score,
 * raises a platform break event and calls BreakBlock. BreakBlock spawns a grid of pieces, explodes
 * the death prefab, requests a coin reward, destroys the object and wakes nearby rigidbodies.
 */
using System;
using System.Collections;
using Playful.Events;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Utilities;
using UnityEngine;
using Playful.Unity.Audio;
using UnityEngine.Serialization;
using System.Linq;

namespace Playful.SuperLucky.Interactions
{
	public class SpawnCollectibleOnPlayerInteraction : Element, IGrantShimmers
	{
		/// <summary>
		/// Bit values tested against InteractionBitFlags; each handler checks its own bit before
		/// reacting.
		/// </summary>
		public enum InteractionType
        {
			Damage = 1,
			Bonk = 2,
			Stomp = 4,
			Swipe = 8,
			ExitBurrow = 16,
			BurrowInteraction = 32,
		}

		/// <summary>
		/// Single spawns one collectible and hands it to the last player; Fountain releases
		/// EmissionCount objects spread over several frames.
		/// </summary>
		public enum EmissionType
        {
            Single,
            Fountain,
        }

		/// <summary>
		/// Score granted once, at the moment the object breaks.
		/// </summary>
		public const int BreakScore = 50;
		/// <summary>
		/// Capacity used for the ShatterPrefab pool both when it is filled in Start and when pieces
		/// are taken from it.
		/// </summary>
		public const int PoolSize = 20;

		public int ParticlesPerSide = 4;
		/// <summary>
		/// Caps the shatter pieces below the full ParticlesPerSide cubed grid.
		/// </summary>
		public int MaximumBlocks = 8;
		public float ParticleVelocity = 10;
		public float ParticleRotationSpeed = 8;
		public float ParticlePositionScale = 1;
		public bool IsBreakable = true;
		/// <summary>
		/// Charges left; collectibles are emitted only while this is above zero, and only multi-use
		/// objects count it down.
		/// </summary>
		public int UsesRemaining = 10;
		public int CollectablePrefabSpawnCount = 3;
		public float CollectablePrefabSpawnRadius = 0.5f;
		public float CollectablePrefabLaunchRadius = 6;
		public float CollectableMinimumLaunchSpeed = 16;
		/// <summary>
		/// Fountain settings: EmissionCount objects in total, launched at EmissionSpeed along a
		/// blend of the hit direction and a random direction weighted by EmissionDirectionBias,
		/// released at EmissionRatePerSecond.
		/// </summary>
		public int EmissionCount = 8;
		public float EmissionSpeed = 10;
		public float EmissionDirectionBias = 0.5f;
        public float EmissionRatePerSecond = 8f;
		public bool HasCoins;
		public bool IsMultiUse;
		public bool ProceduralShatter = false;
		/// <summary>
		/// When set, OnHit ignores every hit until a damage event has arrived; the damage handler
		/// sets _hitFromDamage and it stays set from then on.
		/// </summary>
		public bool ImmuneToAllButDamage = false;
		public PrefabManager.PrefabType PrefabType = PrefabManager.PrefabType.CollectableStar;
		public SpawnCoinReceiver.RewardType RewardType = SpawnCoinReceiver.RewardType.Small;

		public string ShatterEffect;
        public string ShatterSound;

		public string PrefabToCreateOnDeath;
		public EmissionType EmitType = EmissionType.Single;

		public GameObject ShatterPrefab;

		/// <summary>
		/// All bits are set by default, so every interaction type triggers, including burrow
		/// interactions, until flags are cleared in the inspector.
		/// </summary>
		[EnumBitFlag("Trigger Action Types")]
		public InteractionType InteractionBitFlags = (InteractionType)~0; // Default all can be triggered

        /// <summary>
        /// Shimmers per death prefab times the number of copies exploded on break; e.g. 2 per
        /// prefab with the default 3 copies gives 6.
        /// </summary>
        public int ShimmerSpawnCount
        {
            get
            {
                return HelperFunctions.CountShimmersInPrefab(PrefabToCreateOnDeath) * CollectablePrefabSpawnCount;
            }
        }

        public int SpecialSpawnCount
        {
            get
            {
                return HelperFunctions.CountSpecialsInPrefab(PrefabToCreateOnDeath) * CollectablePrefabSpawnCount;
            }
        }

        /// <summary>
        /// Start position that each bob snaps back to, so repeated hits do not drift the object.
        /// </summary>
        private Vector3 _originPos;
		/// <summary>
		/// Controller from the latest accepted hit; single emissions deliver their object to its
		/// body collider.
		/// </summary>
		private PlayerController _lastPlayer;
		/// <summary>
		/// Set once breaking begins, after which OnHit returns at once.
		/// </summary>
		private bool _broken;
		private bool _hitFromDamage = false;

		private void InteractionHit(InteractionEvent e)
        {
			// Uses the global player when the event's source carries no PlayerController.
			OnHit(e.Player != null ? e.Player : PlayerController.Instance);
        }

		private void OnDamageInteraction(DamageInteractionEvent e)
        {
			if (!DoesTriggerForInteractionType(InteractionType.Damage))
			{
				return;
			}

			// Must be set before InteractionHit, because OnHit reads it during this same call.
			_hitFromDamage = true; // Immune mode gets triggered from this event
			InteractionHit(e);
		}

		private void OnBonkInteraction(BonkInteractionEvent e)
		{
			if (!DoesTriggerForInteractionType(InteractionType.Bonk))
			{
				return;
			}

			InteractionHit(e);
		}

		private void OnStompInteraction(StompInteractionEvent e)
		{
			if (!DoesTriggerForInteractionType(InteractionType.Stomp))
			{
				return;
			}

			InteractionHit(e);
		}

		private void OnSwipeInteraction(SwipeInteractionEvent e)
		{
			if (!DoesTriggerForInteractionType(InteractionType.Swipe))
			{
				return;
			}

			InteractionHit(e);
			// Marks the swipe's damage as accepted; the reaction setter only takes a stronger
			// reaction than the one already set, so this cannot weaken another receiver's choice.
			e.AcceptDamage();
			e.SwipeResultReaction = SwipeResultReaction.PushBackNormal; // Spawn platform prefabs sort of last resort, and hence can use "normal"
		}

		private void OnExitBurrowInteractionEvent(ExitBurrowInteractionEvent e)
        {
			if (!DoesTriggerForInteractionType(InteractionType.ExitBurrow))
			{
				return;
			}

			InteractionHit(e);
		}

		private void OnBurrowInteractionEvent(BurrowInteractionEvent e)
        {
			// No flag check here, since Start registers this handler only when the
			// BurrowInteraction bit is set.
			InteractionHit(e);
		}

		private void Start()
		{
			// Recorded before any bob tween has moved the object.
			_originPos = transform.position;
			Events.RegisterEventHandler<DamageInteractionEvent>(OnDamageInteraction);
			Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);
			Events.RegisterEventHandler<StompInteractionEvent>(OnStompInteraction);
			Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
			Events.RegisterEventHandler<ExitBurrowInteractionEvent>(OnExitBurrowInteractionEvent);

			// With the default all-bits flags this branch runs, so a missing BurrowInteractable is
			// logged as an error but the handler is still registered.
			if (DoesTriggerForInteractionType(InteractionType.BurrowInteraction))
			{
				if (!GetComponent<Gameplay.Burrow.BurrowInteractable>())
				{
					UnityEngine.Debug.LogError("[SpawnCollectibleOnPlayerInteraction " + name + "] has been set to trigger on BurrowInteractions but is missing the REQUIRED component BurrowInteractable.");
				}

				Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteractionEvent);
			}

			if (ShatterPrefab != null)
			{
				// Pre-fills the pool so pieces can be taken from it when the block breaks.
				var pool = LimitedPrefabPool.GetPool(ShatterPrefab, PoolSize);
				pool.Fill();
			}
		}

        /// <summary>
        /// Re-enables a collider after 0.1 seconds, letting emitted objects and shatter pieces fly
        /// clear before they collide.
        /// </summary>
        private IEnumerator EnableCollisionOnObject(Collider collider)
        {
            yield return new WaitForSeconds(0.1f);
            collider.enabled = true;
        }

		/// <summary>
		/// Releases collectibles over time using a fractional counter that gains
		/// EmissionRatePerSecond × deltaTime each frame and spends whole units, with the total
		/// capped at EmissionCount.
		/// </summary>
		private IEnumerator FountainEmission(Vector3 direction)
        {
            // Captured once, so every emission leaves from where the object stood when it was hit,
            // even if it bobs afterwards.
            var origin = transform.position;

            // A rate of zero or less emits nothing at all.
            if (EmissionRatePerSecond > 0)
            {
                // Starting at 1 releases one object on the first frame; e.g. at rate 8 and 60 fps
                // each frame adds about 0.133, so the next leaves roughly every 8 frames and 8
                // emissions finish after about 7/8 s.
                float counter = 1.0f;
                int emissionsRemaining = EmissionCount;

                while (emissionsRemaining > 0)
                {
                    // The whole part of the counter is emitted now and the fraction carries over
                    // to the next frame.
                    int emitThisCycle = (int)counter;
                    if (emitThisCycle > 0)
                    {
                        if (emitThisCycle > emissionsRemaining) { emitThisCycle = emissionsRemaining; }
                        emissionsRemaining -= emitThisCycle;
                        counter -= emitThisCycle;

                        for (int i = 0; i < emitThisCycle; i++)
                        {
                            var emittedGO = PrefabManager.Instance.CreateObject(PrefabType, origin);

                            if (emittedGO != null)
                            {
                                // ignore kinematics(coins)
                                if (emittedGO.GetComponent<Rigidbody>() && !emittedGO.GetComponent<Rigidbody>().isKinematic)
                                {
                                    // do the hacky thing of disabling collision for a moment and let it fly off.
                                    if (emittedGO.GetComponent<Collider>())
                                        emittedGO.GetComponent<Collider>().enabled = false;
                                    StaticCoroutine.Do(EnableCollisionOnObject(emittedGO.GetComponent<Collider>()));
                                    // A bias of 0.5 aims midway between the hit direction and a
                                    // random unit vector, so the speed can fall below
                                    // EmissionSpeed when the two differ, while a bias of 0 fires
                                    // straight along the hit direction.
                                    emittedGO.GetComponent<Rigidbody>().velocity = Vector3.Lerp(direction, UnityEngine.Random.onUnitSphere, EmissionDirectionBias) * EmissionSpeed;
                                }
                            }
                        }
                    }

                    // next frame
                    counter += EmissionRatePerSecond * Time.deltaTime;
                    // Resumes once per rendered frame, which is why the counter grows by
                    // Time.deltaTime each pass.
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        /// <summary>
        /// Creates one object at the current position and schedules, through StaticCoroutine with a
        /// 0.01 argument, an OnTriggerEnter message carrying the last player's body collider, so
        /// the object reacts as if that player touched it.
        /// </summary>
        private void DoSingleEmission(Vector3 direction)
        {
            var spawnedObj = PrefabManager.Instance.CreateObject(PrefabType, transform.position);
            if (spawnedObj != null && _lastPlayer != null)
            {
                StaticCoroutine.Do(() => {
                    spawnedObj.SendMessage("OnTriggerEnter", _lastPlayer.BodyCollider, SendMessageOptions.DontRequireReceiver);
                }, 0.01f);
            }
        }

		private void EmitCollectable(Vector3 direction)
        {
            switch(EmitType)
            {
                case EmissionType.Fountain:
                    StaticCoroutine.Do(FountainEmission(direction));
                    break;

                // Any value not listed falls through to a single emission.
                default:
                case EmissionType.Single:
                    DoSingleEmission(direction);
                    break;
            }
		}

		private void BreakBlock()
		{
            // The default break sound plays only when no shatter effect is set; a set ShatterSound
            // plays in addition to it.
            if (string.IsNullOrEmpty(ShatterEffect))
            {
                PlayfulAudio.PostEventAt("BreakBlock", transform.position);
            }

            if (!string.IsNullOrEmpty(ShatterSound))
            {
                PlayfulAudio.PostEventAt(ShatterSound, transform.position);
            }

			if (ProceduralShatter)
			{
				DebugPlayful.LogError("TODO: Implement if we actually want this.");
			}
			else
			{
				bool exceededMaxBlocks = false;
				// Pieces share the ParticlePositionScale span; e.g. scale 1 with 4 per side gives
				// spacing 0.25, which is also the size of each generated piece.
				float spacing = ParticlePositionScale / ParticlesPerSide;
				Vector3 center = EffectUtil.CalculateCenter(this);
				int count = 0;

				for (int i = 0; i < ParticlesPerSide; i++)
				{
					if (exceededMaxBlocks) { break; }

					for (int j = 0; j < ParticlesPerSide; j++)
					{
						if (exceededMaxBlocks) { break; }

						for (int k = 0; k < ParticlesPerSide; k++)
						{
							if (exceededMaxBlocks) { break; }

							// The post-increment lets count values 0 through MaximumBlocks
							// through, so at most MaximumBlocks + 1 pieces appear; the defaults 4
							// per side and 8 give 9 of the 64 grid cells.
							if (count++ > MaximumBlocks)
							{
								exceededMaxBlocks = true;
								break;
							}

							// With one piece per side there is no spread, so the piece sits at the
							// centre.
							float minusOne = ParticlesPerSide - 1;
							GameObject particle;

							// Maps each index to an offset from -0.5 to 0.5 per axis; e.g. with 4
							// per side, indices 0 to 3 give -0.5, -0.167, 0.167 and 0.5, which the
							// spacing then scales and the object's rotation turns.
							Vector3 positionMod = minusOne > 0 ? new Vector3((i / minusOne) - 0.5f, (j / minusOne) - 0.5f, (k / minusOne) - 0.5f) : Vector3.zero;
							Vector3 position = center + transform.rotation * (positionMod * spacing);

							var rotation = transform.rotation;

							// Without a ShatterPrefab, each piece is built from this object's own
							// mesh and material with a box collider and a 0.1-mass rigidbody.
							if (ShatterPrefab == null)
							{
								particle = new GameObject("Destruction Particle");
								particle.AddComponent<BoxCollider>();
								particle.AddComponent<Rigidbody>().mass = 0.1f;
								particle.AddComponent<MeshFilter>().sharedMesh = HelperFunctions.FindComponent<MeshFilter>(this).sharedMesh;
								particle.AddComponent<MeshRenderer>().sharedMaterial = HelperFunctions.FindComponent<MeshRenderer>(this).sharedMaterial;
								
								particle.transform.localScale = Vector3.one * spacing;
								particle.transform.position = position;
								particle.transform.rotation = rotation;
							}
							else
							{
								// The pooled path shares its capacity with the pool filled in
								// Start.
								particle = LimitedPrefabPool.GetPooledObject(ShatterPrefab, position, rotation, true, PoolSize);
							}

							// Moves the piece so that its computed centre, rather than its pivot,
							// lands on the grid point; e.g. a centre 0.1 above the pivot moves the
							// piece down by 0.1.
							var newPosition = particle.transform.position + (particle.transform.position - EffectUtil.CalculateCenter(particle.transform));
							particle.transform.position = newPosition;

							// A piece with no root rigidbody but with rigidbodies in its children
							// has each child launched instead; otherwise the root itself is set
							// up.
							bool foundRootBody = true;
							if (particle.GetComponent<Rigidbody>() == null)
							{
								var rigidbodies = particle.GetComponentsInChildren<Rigidbody>();
								if (rigidbodies.Length > 0)
								{
									for (int bodyIndex = 0; bodyIndex < rigidbodies.Length; bodyIndex++)
									{
										SetupNewParticle(rigidbodies[bodyIndex].gameObject);
									}

									foundRootBody = false;
								}
							}
							
							if (foundRootBody)
							{
								SetupNewParticle(particle);
							}
						}
					}
				}
				
				if (!string.IsNullOrEmpty(PrefabToCreateOnDeath))
				{
					// Explodes CollectablePrefabSpawnCount copies of the death prefab outward from
					// the block's centre.
					EffectUtil.ExplodePrefabFromArea(PrefabToCreateOnDeath, CollectablePrefabSpawnCount, center, CollectablePrefabSpawnRadius, CollectablePrefabLaunchRadius, true, CollectableMinimumLaunchSpeed);
				}

                // And the normal one ^_^
                if(PlayerController.Instance != null && !PlayerController.Instance.IsDead && GameConfiguration.IsGameReallyRunning)
                {
                    // The reward is requested only while a live player exists and the game is
                    // running.
                    PlayerController.Instance.SendEvent(new SpawnCoinEvent(this, RewardType));
                }
                
                // Destroy is deferred until the end of the frame, so the wake-up queries and the
                // effect below still use this transform.
                Destroy(gameObject);
			}

			// Wakes non-kinematic bodies straight above and within 3 units, so objects resting on
			// or next to the block react once it is gone.
			var originalPositionCasts = Physics.RaycastAll(transform.position, Vector3.up);
			for (int iCast = 0; iCast < originalPositionCasts.Length; iCast++)
			{
				var remoteRigidbody = originalPositionCasts[iCast].rigidbody;
				if (remoteRigidbody != null && !remoteRigidbody.isKinematic)
				{
					remoteRigidbody.WakeUp();
				}
			}

			var neighbors = Physics.OverlapSphere(transform.position, 3f);
			foreach (var neighbor in neighbors)
			{
				var remoteRigidbody = neighbor.GetComponent<Rigidbody>();
				if (remoteRigidbody != null && !remoteRigidbody.isKinematic)
				{
					remoteRigidbody.WakeUp();
				}
			}

            EffectUtil.PlayEffect(this, ShatterEffect, false, false);
		}

        /// <summary>
        /// Already broken or immune hits return before _lastPlayer is recorded, so they emit, bob
        /// and count down nothing.
        /// </summary>
        public void OnHit(PlayerController controller)
        {
			if (_broken)
			{
				return;
			}

			if (ImmuneToAllButDamage && !_hitFromDamage)
			{
				// BAIL on this.
				return;
			}

			_lastPlayer = controller;

			// Special case for stomping
			var direction = controller.AttackController.IsStomping ? Vector3.down : Vector3.up;

			// Collectibles are emitted only while uses remain; when none are left, a null sound
			// plays in their place.
			if (HasCoins)
			{
				if (UsesRemaining > 0)
				{
					EmitCollectable(direction);
				}
				else
				{
					PlayfulAudio.PostEventAt("BlockNull", transform.position);
				}

			}

			// Breaks when the block is breakable and either single-use or out of charges. The
			// count is checked before it drops, so a multi-use block with 1 use left bobs, falls
			// to 0 and then breaks on the following hit.
			bool shouldBreakOnReturn = IsBreakable && (!IsMultiUse || !(UsesRemaining > 0));

			if (!shouldBreakOnReturn && UsesRemaining > 0)
			{
				// Snapping back before each tween stops overlapping bobs from adding up into an
				// offset.
				transform.position = _originPos;

				var tween = new GoTweenConfig();
				// A relative move of 0.25 along the hit direction, played as two ping-pong
				// iterations, so the object goes out and comes back.
				tween.position(direction * 0.25f, true);
				tween.setIterations(2, GoLoopType.PingPong);
				Go.to(transform, 0.09f, tween);
			}

			if (IsMultiUse)
			{
				// Counts down even when HasCoins is false.
				UsesRemaining--;
				if (UsesRemaining <= 0)
				{
					// Change the appearance to the "spent" look	
					var renderer = GetComponentInChildren<MeshRenderer>();
					if (renderer != null)
					{
						// The per-object material instance lets the half-height texture offset
						// change only this block's look, not others that share the material.
						var mat = MaterialInstanceController.RequestFirstInstancedMaterial(this, renderer);
						if (mat != null)
						{
							mat.SetTextureOffset("_MainTex", new Vector2(0, 0.5f));
						}
					}
				}
			}

			if (shouldBreakOnReturn)
			{
				// Set before BreakBlock so any hit that arrives while breaking is under way is
				// ignored.
				_broken = true;
				Score.Grant(BreakScore, transform.position);
				Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBreak));
				BreakBlock();
			}
		}

        private bool DoesTriggerForInteractionType(InteractionType actionType)
        {
			// Triggers on any overlap with the requested bit; e.g. flags Bonk|Stomp (6) tested
			// against Stomp (4) gives 4, so it triggers.
			return (InteractionBitFlags & actionType) > 0;
        }

		/// <summary>
		/// Disables the piece's collider for 0.1 s, resets smoothing physics if present, then
		/// launches the piece away from the block with an upward tilt at 0.5 to 1 times
		/// ParticleVelocity and random spin.
		/// </summary>
		private void SetupNewParticle(GameObject particle)
        {
            if (particle.GetComponent<Collider>() != null)
            {
                particle.GetComponent<Collider>().enabled = false;
                StaticCoroutine.Do(EnableCollisionOnObject(particle.GetComponent<Collider>()));
            }

            var smartPhysics = particle.GetComponent<AutomagicalSmoothPhysics>();
            if (smartPhysics != null)
            {
                smartPhysics.ResetPositioning();
            }

            if (particle.GetComponent<Rigidbody>() != null)
            {
                var diff = particle.transform.position - transform.position;
                // E.g. a piece 1 unit to the right of the block flies along (1,1,0) normalized,
                // about 45 degrees upward.
                particle.GetComponent<Rigidbody>().velocity = (diff + Vector3.up).normalized * UnityEngine.Random.Range(0.5f, 1f) * ParticleVelocity;
                particle.GetComponent<Rigidbody>().angularVelocity = UnityEngine.Random.onUnitSphere * ParticleRotationSpeed;
            }
        }
	}
}
