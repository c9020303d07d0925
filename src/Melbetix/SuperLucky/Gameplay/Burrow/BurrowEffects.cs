/*
 * Drives the dirt, rock and mud-spray particles, looping sound, rumble, mud decals and NPC mud
 * overlays shown while the player burrows. OnBurrowBegin spawns the looping effect, caches the
 * particle modules of its named children and queues a ring of mud-decal raycast requests. Each
 * frame Update rescales dirt and rocks from the player's horizontal speed, runs at most one decal
 * raycast, and fades mud overlays on hit characters. UpdateTurnMudSpray, called from outside,
 * steers the left and right spray and queues side decal requests during turns. OnBurrowEnd
 * detaches the looping effect, stops sound and rumble and queues a final splash ring; OnDisable
 * releases any materials still borrowed for overlays.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Burrow
{
	public class BurrowEffects : MonoBehaviour
	{
		/// <summary>
		/// Serialized level effect type, exposed read-only.
		/// </summary>
		public Playful.SuperLucky.Config.LevelSettings.LevelFXType RequiredLevelFX
		{
			get
			{
				return this._requiredLevelFx;
			}
		}

		private void Start()
		{
			this._playerVisualController = base.GetComponent<PlayerVisualController>();
		}

		/// <summary>
		/// Undoes every live overlay: turns the overlay keyword off on character-shader materials
		/// and hands the instanced materials back to MaterialInstanceController, so no NPC keeps
		/// mud once this component is disabled.
		/// </summary>
		private void OnDisable()
		{
			for (int i = this._npcMudOverlayList.Count - 1; i >= 0; i--)
			{
				SkinnedMeshRenderer npcRenderer = this._npcMudOverlayList[i].NPCRenderer;
				if (!(npcRenderer == null))
				{
					foreach (Material material in this._npcMudOverlayList[i].InstancedMaterials)
					{
						if (material.shader.name.Contains("Playful/Character"))
						{
							material.DisableKeyword("USE_TILED_OVERLAY");
						}
					}
					MaterialInstanceController.ReleaseInstancedMaterials(this, npcRenderer);
				}
			}
			this._npcMudOverlayList.Clear();
		}

		private void PlayDefaultBurrowRumbleLoop()
		{
			if (this._loopBurrowRumble != null)
			{
				this._loopBurrowRumble.TryPlay(false);
			}
		}

		/// <summary>
		/// Called when a burrow starts; all effect names are optional and an empty name skips that
		/// effect.
		/// </summary>
		public void OnBurrowBegin(bool IsPlayerDiving = false, SurfaceModifier surfaceMod = null)
		{
			this._burrowing = true;
			if (!string.IsNullOrEmpty(this._loopBurrowFx))
			{
				this._loopingFx = Effect.Play(this._loopBurrowFx, base.transform, base.transform.position, false, false, false);
			}
			if (!string.IsNullOrEmpty(this._beginBurrowFx))
			{
				// When diving, the entry effect is placed 1 unit ahead of the player instead of at
				// the player's position.
				Effect.Play(this._beginBurrowFx, base.transform, (!IsPlayerDiving) ? base.transform.position : (base.transform.position + base.transform.forward * 1f), false, false, false);
			}
			if (!string.IsNullOrEmpty(this._loopBurrowSfx))
			{
				this._loopSound = LoopingEffect.Play(this._loopBurrowSfx, base.transform);
			}
			// Particle modules are cached from children found by name under the looping effect; a
			// child that is absent leaves its Transform null, and later updates skip it. The
			// rumble loop only starts when the looping effect exists.
			if (this._loopingFx != null)
			{
				this._dirtChild = this._loopingFx.transform.Find("Burrow_Dirt");
				if (this._dirtChild != null)
				{
					this._dirtMain = this._dirtChild.GetComponent<ParticleSystem>().main;
					this._dirtEmit = this._dirtChild.GetComponent<ParticleSystem>().emission;
					this._dirtMainSpeedMax = BurrowEffects._dirtMainSpeedMaxInit;
				}
				this._rockChild = this._loopingFx.transform.Find("Burrow_Rocks");
				if (this._rockChild != null)
				{
					this._rockMain = this._rockChild.GetComponent<ParticleSystem>().main;
					this._rockMainSpeedMax = BurrowEffects._rockMainSpeedMaxInit;
				}
				this._mudSprayChildLeft = this._loopingFx.transform.Find("MudSprayArcTurningLeft");
				if (this._mudSprayChildLeft != null)
				{
					this._mudSprayEmitLeft = this._mudSprayChildLeft.GetComponent<ParticleSystem>().emission;
					this._mudSprayMainLeft = this._mudSprayChildLeft.GetComponent<ParticleSystem>().main;
					this._mudSprayMainSpeedMax = BurrowEffects._mudMainSpeedMaxInit;
					// Spray starts at full speed and rate; UpdateMudSprayParticleModules then
					// eases it toward its speed-based target each turn update.
					this._mudSprayMainLeft.startSpeedMultiplier = BurrowEffects._mudMainSpeedMaxInit;
					this._mudSprayEmitLeft.rateOverTimeMultiplier = BurrowEffects._mudEmitRateMaxInit;
				}
				this._mudSprayChildRight = this._loopingFx.transform.Find("MudSprayArcTurningRight");
				if (this._mudSprayChildRight != null)
				{
					this._mudSprayEmitRight = this._mudSprayChildRight.GetComponent<ParticleSystem>().emission;
					this._mudSprayMainRight = this._mudSprayChildRight.GetComponent<ParticleSystem>().main;
					this._mudSprayMainRight.startSpeedMultiplier = BurrowEffects._mudMainSpeedMaxInit;
					this._mudSprayEmitRight.rateOverTimeMultiplier = BurrowEffects._mudEmitRateMaxInit;
				}
				this.PlayDefaultBurrowRumbleLoop();
			}
			this.CreateMudDecalSplash();
			this._mudSprayEnabled = true;
			if (surfaceMod != null)
			{
				// A surface modifier turns spray and decals off unless it asks for NormalSpray;
				// with no modifier they stay on.
				this._mudSprayEnabled = (surfaceMod.MudSprayModifier == SurfaceModifier.MudSpraySettings.NormalSpray);
			}
		}

		private void Update()
		{
			if (this._burrowing)
			{
				Vector3 velocity = PlayerController.Instance.Velocity;
				// Only horizontal speed counts, so falling or rising does not change the effect
				// strength.
				velocity.y = 0f;
				// Maps speed to 0 at MinBurrowSpeed and 1 at MaxBurrowSpeed, capped at 1.25 so a
				// speed a quarter of the range above the maximum already hits the cap; below the
				// minimum it is 0.
				this._normalizedBurrowSpeed = Mathf.Clamp((velocity.magnitude - PlayerBurrowMotor.MinBurrowSpeed) / (PlayerBurrowMotor.MaxBurrowSpeed - PlayerBurrowMotor.MinBurrowSpeed), 0f, BurrowEffects._scaledBurrowSpeedMax);
				this.UpdateDirtAndRocks();
			}
			// Decal requests and overlay fades are processed even when not burrowing, so the exit
			// splash ring queued by OnBurrowEnd still runs.
			this.HandleMudDecalRequests();
			for (int i = this._npcMudOverlayList.Count - 1; i >= 0; i--)
			{
				SkinnedMeshRenderer npcRenderer = this._npcMudOverlayList[i].NPCRenderer;
				Material[] instancedMaterials = this._npcMudOverlayList[i].InstancedMaterials;
				float fadeStartTime = this._npcMudOverlayList[i].StartTime + BurrowEffects._mudOverlayFadeStartTime;
				// An entry is dropped when its materials or renderer are gone, or once its fade
				// has ended, which is 3.75 seconds after it started.
				if (instancedMaterials == null || npcRenderer == null || Time.time > fadeStartTime + BurrowEffects._mudOverlayFadeLength)
				{
					if (instancedMaterials != null)
					{
						for (int j = 0; j < instancedMaterials.Length; j++)
						{
							Material material = instancedMaterials[j];
							if (!(material == null) && !(material.shader == null))
							{
								if (material.shader.name.Contains("Playful/Character"))
								{
									material.DisableKeyword("USE_TILED_OVERLAY");
								}
							}
						}
					}
					if (npcRenderer != null)
					{
						MaterialInstanceController.ReleaseInstancedMaterials(this, npcRenderer);
					}
					this._npcMudOverlayList.RemoveAt(i);
				}
				else
				{
					for (int k = 0; k < instancedMaterials.Length; k++)
					{
						Material overlayMaterial = instancedMaterials[k];
						if (!(overlayMaterial == null))
						{
							// Strength falls from 1 at StartTime + 3 to 0 at StartTime + 3.75,
							// e.g. 0.5 at StartTime + 3.375; before the fade starts the value is
							// above 1, e.g. about 3.67 at StartTime + 1. Only the y component of
							// the shader vector is replaced.
							float overlayStrength = 1f - (Time.time - fadeStartTime) / BurrowEffects._mudOverlayFadeLength;
							Vector4 overlayParams = overlayMaterial.GetVector(this._hashTiledOverlayParams);
							overlayParams.y = overlayStrength;
							overlayMaterial.SetVector(this._hashTiledOverlayParams, overlayParams);
						}
					}
				}
			}
		}

		/// <summary>
		/// Examples: at normalized speed 0 the emission and speed scales are 0.65 and lifetime
		/// scale is 1; at 1 they are 2.65 and 1.25 with lifetime 0.2; at the 1.25 cap they are 3.15
		/// and 1.4. Dirt rate therefore runs from 1.95 to 9.45 and lifetime from 0.7 down to 0.14.
		/// </summary>
		private void UpdateDirtAndRocks()
		{
			float emissionScale = BurrowEffects._minimumDirtMultiplier + BurrowEffects._dirtRockEmitRateRange * this._normalizedBurrowSpeed;
			float speedScale = BurrowEffects._minimumDirtMultiplier + BurrowEffects._dirtRockSpeedRange * this._normalizedBurrowSpeed;
			float lifetimeScale = Mathf.Max(1f - this._normalizedBurrowSpeed, BurrowEffects._minimumLifetimeMultiplier);
			if (this._dirtChild != null)
			{
				this._dirtMain.startSpeedMultiplier = this._dirtMainSpeedMax * speedScale;
				this._dirtMain.startLifetimeMultiplier = BurrowEffects._baseDirtRockLifetime * lifetimeScale;
				this._dirtEmit.rateOverTimeMultiplier = BurrowEffects._baseDirtEmitRateOverTime * emissionScale;
			}
			if (this._rockChild != null)
			{
				this._rockMain.startSpeedMultiplier = this._rockMainSpeedMax * speedScale;
				this._rockMain.startLifetimeMultiplier = BurrowEffects._baseDirtRockLifetime * lifetimeScale;
			}
		}

		/// <summary>
		/// The y of the cross product is the sine of the angle from velocity to input; e.g. moving
		/// along +z with input along +x gives 1, which counts as turning right. The threshold 0.1
		/// is about 5.7 degrees.
		/// </summary>
		public void UpdateTurnMudSpray(bool isWideTurning)
		{
			if (this._mudSprayChildLeft != null)
			{
				float turnAmount = Vector3.Cross(PlayerController.Instance.GetXZVelocity().normalized, PlayerController.Instance.Input.WorldSpaceInput.normalized).y;
				bool turningRight = turnAmount > 0f;
				// Each side only sprays during a wide turn in its matching direction, and a speed
				// override from PlayerBurrowMotor forces both on.
				bool leftSprayActive = isWideTurning && turningRight;
				bool rightSprayActive = isWideTurning && !turningRight;
				this.UpdateMudSprayParticleModules(this._mudSprayMainLeft, this._mudSprayEmitLeft, leftSprayActive || PlayerBurrowMotor.HasSpeedOverride);
				this.UpdateMudSprayParticleModules(this._mudSprayMainRight, this._mudSprayEmitRight, rightSprayActive || PlayerBurrowMotor.HasSpeedOverride);
				if (!string.IsNullOrEmpty(this._mudDecalEffectName) && this._mudSprayEnabled)
				{
					// A side request is queued only when the queue is empty, so it never stacks
					// behind the splash ring, and at most once per 0.016 seconds since the last
					// completed request.
					if (this._mudDecalRequests.Count == 0)
					{
						if (Mathf.Abs(turnAmount) >= BurrowEffects._turnThresholdToSpawnMudDecal)
						{
							if (Time.time >= this._lastMudDecalTime + BurrowEffects._minSecondsBetweenMudDecals)
							{
								float tilt = 0.2f;
								Vector3 forward = base.transform.forward;
								// Traces go to the outer side of the turn, to the left when
								// turning right, each tilted 0.2 toward back, forward or up before
								// normalizing.
								Vector3 sideDirection = (!turningRight) ? base.transform.right : (-base.transform.right);
								Vector3 backTrace = (sideDirection - forward * tilt).normalized;
								Vector3 forwardTrace = (sideDirection + forward * tilt).normalized;
								Vector3 upTrace = (sideDirection + Vector3.up * tilt).normalized;
								// The origin is lifted 1 to 1.5 units above the player, with
								// random jitter.
								Vector3 originOffset = new Vector3(0f, BurrowEffects._mudDecalUpOffset + UnityEngine.Random.value * BurrowEffects._mudDecalMaxUpwardJitter, 0f);
								BurrowEffects.MudDecalRequest item = new BurrowEffects.MudDecalRequest(base.transform.position + originOffset, BurrowEffects._mudDecalTraceDist, backTrace, forwardTrace, upTrace);
								this._mudDecalRequests.Enqueue(item);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Advances the current decal request by one raycast per call. A request needs all three of
		/// its traces to hit before a decal is spawned at the last hit point; a trace that hits a
		/// character with a SkinnedMeshRenderer puts a mud overlay on it instead.
		/// </summary>
		private void HandleMudDecalRequests()
		{
			if (string.IsNullOrEmpty(this._mudDecalEffectName))
			{
				return;
			}
			if (!this._mudSprayEnabled)
			{
				return;
			}
			// A NumTracesLeft of 0 means idle, which is also the state of a default request, so
			// the next queued request is taken.
			if (this._curMudDecalRequest.NumTracesLeft == 0)
			{
				if (this._mudDecalRequests.Count == 0)
				{
					return;
				}
				this._curMudDecalRequest = this._mudDecalRequests.Dequeue();
			}
			if (this._curMudDecalRequest.NumTracesLeft == 0)
			{
				return;
			}
			// Before the first trace, a request is discarded whole when the burrow exit blocker
			// carries a BurrowTileWobble, moving on to the next queued request or to idle.
			if (this._curMudDecalRequest.NumTracesLeft == 3)
			{
				PlayerBurrowMotor burrowMotor = PlayerController.Instance.GetComponentInChildren<PlayerBurrowMotor>();
				if (burrowMotor != null)
				{
					Component burrowExitBlocker = burrowMotor.GetBurrowExitBlocker();
					if (burrowExitBlocker != null)
					{
						if (HelperFunctions.FindComponent<BurrowTileWobble>(burrowExitBlocker.gameObject))
						{
							if (this._mudDecalRequests.Count > 0)
							{
								this._curMudDecalRequest = this._mudDecalRequests.Dequeue();
							}
							else
							{
								this._curMudDecalRequest = default(BurrowEffects.MudDecalRequest);
							}
							return;
						}
					}
				}
			}
			Vector3 nextTrace = this._curMudDecalRequest.GetNextTrace();
			Ray ray = new Ray(this._curMudDecalRequest.TraceOrigin, nextTrace);
			RaycastHit raycastHit = new RaycastHit();
			if (UnityEngine.Physics.Raycast(ray, out raycastHit, this._curMudDecalRequest.TraceDist, GameConfiguration.LayerMaskForDefaultSurfaces, QueryTriggerInteraction.Collide))
			{
				this._curMudDecalRequest.NumSuccessfulTraces++;
				Transform transform = raycastHit.transform;
				SkinnedMeshRenderer hitRenderer = transform.GetComponentInChildren<SkinnedMeshRenderer>();
				if (hitRenderer != null)
				{
					bool recentlySplashed = false;
					// An overlay already on this renderer is replaced once it is more than 0.5
					// seconds old; a younger one marks the hit as recently splashed, so the trace
					// counts only as a surface hit.
					for (int i = 0; i < this._npcMudOverlayList.Count; i++)
					{
						if (this._npcMudOverlayList[i].NPCRenderer == hitRenderer)
						{
							if (Time.time > this._npcMudOverlayList[i].StartTime + 0.5f)
							{
								this._npcMudOverlayList.RemoveAt(i);
								break;
							}
							recentlySplashed = true;
							break;
						}
					}
					if (!recentlySplashed)
					{
						// Materials are borrowed with this component as owner and must later go
						// back through ReleaseInstancedMaterials, as the Update fade and OnDisable
						// do.
						Material[] instancedMaterials = MaterialInstanceController.RequestInstancedMaterials(this, hitRenderer);
						if (instancedMaterials != null)
						{
							for (int j = 0; j < instancedMaterials.Length; j++)
							{
								Material material = instancedMaterials[j];
								if (!(material == null))
								{
									if (material.shader.name.Contains("Playful/Character"))
									{
										material.EnableKeyword("USE_TILED_OVERLAY");
										material.SetTexture(this._hashTiledOverlayTex, this._mudOverlayTexture);
										// Overlay colour comes from GlobalFogControl's character
										// mud colour.
										material.SetVector(this._hashTiledOverlayColor, Playful.SuperLucky.PostProcess.GlobalFogControl.Instance.CharacterMudColor);
									}
								}
							}
							BurrowEffects.NPCMudOverlay item = new BurrowEffects.NPCMudOverlay
							{
								StartTime = Time.time,
								NPCRenderer = hitRenderer,
								InstancedMaterials = instancedMaterials
							};
							this._npcMudOverlayList.Add(item);
						}
						if (!string.IsNullOrEmpty(this._npcMudSplashAnimTrigger))
						{
							Animator hitAnimator = transform.GetComponentInChildren<Animator>();
							if (hitAnimator != null)
							{
								hitAnimator.SetTrigger(this._npcMudSplashAnimTrigger);
							}
						}
						// Returning here skips the completion step even on the last trace, so no
						// decal is spawned and the request timestamp is not updated; the next call
						// takes a new request.
						return;
					}
				}
			}
			// Completion of a request: its three traces are used up.
			if (this._curMudDecalRequest.NumTracesLeft == 0)
			{
				if (this._mudDecalRequests.Count > 0)
				{
					this._mudDecalRequests.Dequeue();
				}
				if (this._curMudDecalRequest.NumSuccessfulTraces == 3)
				{
					GameObject gameObject = EffectUtil.PlayEffectAt(this, this._mudDecalEffectName, raycastHit.point, false, false);
					if (gameObject != null)
					{
						Vector3 surfaceInward = -raycastHit.normal;
						// The decal's up axis points into the surface, and its forward is a
						// direction perpendicular to both that axis and world up, spun randomly
						// around the surface axis so repeated decals vary.
						Vector3 decalForward = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), surfaceInward) * Vector3.Cross(surfaceInward, Vector3.up).normalized;
						gameObject.transform.rotation = Quaternion.LookRotation(decalForward, surfaceInward);
						// Uniform scale is picked between the serialized minimum and maximum, 0.75
						// to 1.25 by default.
						float scale = UnityEngine.Random.Range(this._minDecalScaleVariation, this._maxDecalScaleVariation);
						gameObject.transform.localScale = new Vector3(scale, scale, scale);
					}
				}
				this._lastMudDecalTime = Time.time;
			}
		}

		/// <summary>
		/// Particle modules are structs, but their setters write straight to the particle system,
		/// so assigning on these copies takes effect. Active sprays ramp ten times faster toward a
		/// speed-scaled target; inactive ones fall to zero at the base rate, e.g. with a speed
		/// maximum of 12 they ramp at 120 per second and fade at 12 per second, while emission
		/// ramps at 330 and fades at 33.
		/// </summary>
		private void UpdateMudSprayParticleModules(ParticleSystem.MainModule main, ParticleSystem.EmissionModule emit, bool isActive)
		{
			float targetSpeed = this._normalizedBurrowSpeed * this._mudSprayMainSpeedMax;
			float targetEmission = this._normalizedBurrowSpeed * BurrowEffects._maxMudSprayEmitRate;
			float speedRate = this._mudSprayMainSpeedMax;
			float emitRate = BurrowEffects._maxMudSprayEmitRate;
			if (isActive)
			{
				speedRate *= BurrowEffects._mudSprayRampUpRate;
				emitRate *= BurrowEffects._mudSprayRampUpRate;
			}
			else
			{
				targetSpeed = 0f;
				targetEmission = 0f;
			}
			// The current speed is read from the constant maximum of startSpeed, so it follows the
			// values written here.
			main.startSpeedMultiplier = Mathf.MoveTowards(main.startSpeed.constantMax, targetSpeed, Time.deltaTime * speedRate);
			emit.rateOverTimeMultiplier = Mathf.MoveTowards(emit.rateOverTimeMultiplier, targetEmission, Time.deltaTime * emitRate);
		}

		/// <summary>
		/// Called when a burrow ends; it stops the per-frame dirt and rock scaling and queues one
		/// more splash ring at the exit point.
		/// </summary>
		public void OnBurrowEnd()
		{
			this._burrowing = false;
			this._dirtChild = null;
			if (this._loopingFx != null)
			{
				// The looping effect is unparented so it stops following the player, and its
				// SelfDestruct is enabled to remove it.
				this._loopingFx.transform.parent = null;
				SelfDestruct selfDestruct = HelperFunctions.EnsureComponent<SelfDestruct>(this._loopingFx);
				selfDestruct.enabled = true;
			}
			if (!string.IsNullOrEmpty(this._endBurrowFx))
			{
				// The exit effect spawns 0.25 units in front of the player.
				Effect.Play(this._endBurrowFx, base.transform, base.transform.position + base.transform.forward * BurrowEffects._burrowExitFxOffset, false, false, false);
			}
			if (this._loopSound != null)
			{
				this._loopSound.Stop(0f);
				UnityEngine.Object.Destroy(this._loopSound.gameObject);
			}
			if (this._loopBurrowRumble != null)
			{
				this._loopBurrowRumble.Stop();
			}
			if (this._loopBurrowBoostRumble != null)
			{
				this._loopBurrowBoostRumble.Stop();
			}
			this.CreateMudDecalSplash();
		}

		/// <summary>
		/// Starts the boost rumble; OnBurrowEnd stops it.
		/// </summary>
		public void OnBoostBegin()
		{
			if (this._loopBurrowBoostRumble != null)
			{
				this._loopBurrowBoostRumble.TryPlay(false);
			}
		}

		/// <summary>
		/// Queues 8 requests from a point 1 unit above the player, each covering three world-space
		/// directions 45 degrees apart in the horizontal plane. The first uses the directions at
		/// -45, 0 and +45 degrees from +z, and each later request steps the centre 45 degrees
		/// around, covering a full circle. Traces run centre, next, then previous, so the decal
		/// lands at the previous direction's hit.
		/// </summary>
		private void CreateMudDecalSplash()
		{
			if (string.IsNullOrEmpty(this._mudDecalEffectName))
			{
				return;
			}
			if (!this._mudSprayEnabled)
			{
				return;
			}
			Vector3 originOffset = new Vector3(0f, BurrowEffects._mudDecalUpOffset, 0f);
			Vector3 traceOrigin = base.transform.position + originOffset;
			Vector3 previousTrace = new Vector3(-0.707f, 0f, 0.707f);
			Vector3 currentTrace = new Vector3(0f, 0f, 1f);
			Quaternion rotation = Quaternion.AngleAxis(45f, Vector3.up);
			for (int i = 0; i < 8; i++)
			{
				Vector3 trace = rotation * currentTrace;
				BurrowEffects.MudDecalRequest item = new BurrowEffects.MudDecalRequest(traceOrigin, BurrowEffects._mudDecalTraceDist, previousTrace, trace, currentTrace);
				this._mudDecalRequests.Enqueue(item);
				previousTrace = currentTrace;
				currentTrace = trace;
			}
		}

		[SerializeField]
		private Playful.SuperLucky.Config.LevelSettings.LevelFXType _requiredLevelFx;

		[SerializeField]
		private string _beginBurrowFx;

		[SerializeField]
		private string _endBurrowFx;

		[SerializeField]
		private string _loopBurrowFx;

		[SerializeField]
		private string _boostBeginFx = "Burrow_Pickup";

		[SerializeField]
		private string _loopBurrowSfx;

		[SerializeField]
		private RumbleProfile _loopBurrowRumble;

		[SerializeField]
		private RumbleProfile _loopBurrowBoostRumble;

		[SerializeField]
		private Texture _mudOverlayTexture;

		[SerializeField]
		private string _npcMudSplashAnimTrigger;

		[SerializeField]
		private string _mudDecalEffectName;

		/// <summary>
		/// Instance of the looping burrow effect; after OnBurrowEnd it is left to its SelfDestruct.
		/// </summary>
		private GameObject _loopingFx;

		private LoopingEffect _loopSound;

		private bool _burrowing;

		private bool _mudSprayEnabled;

		private Transform _dirtChild;

		private Transform _rockChild;

		private Transform _mudSprayChildLeft;

		private Transform _mudSprayChildRight;

		private const string _mudSprayParticleRight = "MudSprayArcTurningRight";

		private const string _mudSprayParticleLeft = "MudSprayArcTurningLeft";

		private const string _dirtChunkParticle = "Burrow_Dirt";

		private const string _rockChunkParticle = "Burrow_Rocks";

		private ParticleSystem.EmissionModule _dirtEmit;

		private ParticleSystem.EmissionModule _mudSprayEmitLeft;

		private ParticleSystem.MainModule _mudSprayMainLeft;

		private ParticleSystem.EmissionModule _mudSprayEmitRight;

		private ParticleSystem.MainModule _mudSprayMainRight;

		private ParticleSystem.MainModule _dirtMain;

		private ParticleSystem.MainModule _rockMain;

		private float _dirtMainSpeedMax;

		private float _rockMainSpeedMax;

		private float _mudSprayMainSpeedMax;

		private const float _maxMudSprayEmitRate = 33f;

		/// <summary>
		/// Range 0 to 1.25, written only while burrowing.
		/// </summary>
		private float _normalizedBurrowSpeed;

		private const float _scaledBurrowSpeedMax = 1.25f;

		private const float _minimumDirtMultiplier = 0.65f;

		private const float _dirtRockEmitRateRange = 2f;

		private const float _dirtRockSpeedRange = 0.6f;

		private const float _minimumLifetimeMultiplier = 0.2f;

		private const float _baseDirtEmitRateOverTime = 3f;

		private const float _baseDirtRockLifetime = 0.7f;

		private const float _mudSprayRampUpRate = 10f;

		/// <summary>
		/// Pending decal requests; each burrow begin or end adds 8, and turns add one at a time.
		/// </summary>
		private Queue<BurrowEffects.MudDecalRequest> _mudDecalRequests = new Queue<BurrowEffects.MudDecalRequest>(30);

		/// <summary>
		/// Request being traced, one ray per Update.
		/// </summary>
		private BurrowEffects.MudDecalRequest _curMudDecalRequest = default(BurrowEffects.MudDecalRequest);

		private const float _burrowExitFxOffset = 0.25f;

		private PlayerVisualController _playerVisualController;

		private const float _minSecondsBetweenMudDecals = 0.016f;

		private const float _turnThresholdToSpawnMudDecal = 0.1f;

		private const float _mudDecalTraceDist = 5f;

		private const float _mudDecalUpOffset = 1f;

		private const float _mudDecalMaxUpwardJitter = 0.5f;

		/// <summary>
		/// Time the last request completed, read by UpdateTurnMudSpray to space out side requests.
		/// </summary>
		private float _lastMudDecalTime;

		[SerializeField]
		private float _minDecalScaleVariation = 0.75f;

		[SerializeField]
		private float _maxDecalScaleVariation = 1.25f;

		/// <summary>
		/// Characters currently showing a mud overlay, with the materials borrowed for them.
		/// </summary>
		private List<BurrowEffects.NPCMudOverlay> _npcMudOverlayList = new List<BurrowEffects.NPCMudOverlay>(32);

		private const float _mudOverlayFadeStartTime = 3f;

		private const float _mudOverlayFadeLength = 0.75f;

		/// <summary>
		/// Shader property IDs are cached once per instance instead of being looked up by name
		/// every frame.
		/// </summary>
		private int _hashTiledOverlayParams = Shader.PropertyToID("_TiledOverlayParams2");

		private int _hashTiledOverlayTex = Shader.PropertyToID("_TiledOverlayTex");

		private int _hashTiledOverlayColor = Shader.PropertyToID("_TiledOverlayMultiplier");

		private static readonly Color _defaultCharacterMudColor = new Color(0.1999f, 0.0976f, 0.0507f, 1f);

		private const float _dirtMainSpeedMaxInit = 12f;

		private const float _rockMainSpeedMaxInit = 8.5f;

		private const float _mudMainSpeedMaxInit = 12f;

		private const float _mudEmitRateMaxInit = 15f;

		private static string _characterShaderName = "Playful/Character";

		/// <summary>
		/// Three ray directions cast from one origin over three calls, with a count of how many
		/// hit.
		/// </summary>
		private struct MudDecalRequest
		{
			public MudDecalRequest(Vector3 traceOrigin, float traceDist, Vector3 trace1, Vector3 trace2, Vector3 trace3)
			{
				this = default(BurrowEffects.MudDecalRequest);
				this.TraceOrigin = traceOrigin;
				this.TraceDist = traceDist;
				this.NumTracesLeft = 3;
				this._trace1 = trace1;
				this._trace2 = trace2;
				this._trace3 = trace3;
				this.NumSuccessfulTraces = 0;
			}

			/// <summary>
			/// Returns the directions in reverse order: the third on the first call, then the
			/// second, then the first. Once none are left it logs an error and returns
			/// Vector3.zero.
			/// </summary>
			public Vector3 GetNextTrace()
			{
				if (this.NumTracesLeft == 0)
				{
					DebugPlayful.LogError("MudDecalRequest.GetNextTrace() called with 0 traces left");
					return Vector3.zero;
				}
				this.NumTracesLeft--;
				if (this.NumTracesLeft == 0)
				{
					return this._trace1;
				}
				if (this.NumTracesLeft == 1)
				{
					return this._trace2;
				}
				return this._trace3;
			}

			public Vector3 TraceOrigin { get; private set; }

			public int NumTracesLeft { get; private set; }

			public float TraceDist { get; private set; }

			public int NumSuccessfulTraces { get; set; }

			private Vector3 _trace1;

			private Vector3 _trace2;

			private Vector3 _trace3;
		}

		/// <summary>
		/// One character's mud overlay: its renderer, the time it was applied, and the instanced
		/// materials borrowed for it.
		/// </summary>
		public struct NPCMudOverlay
		{
			public SkinnedMeshRenderer NPCRenderer;

			public float StartTime;

			public Material[] InstancedMaterials;
		}
	}
}
