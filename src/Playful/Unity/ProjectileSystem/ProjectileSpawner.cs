/*
 * Fires pooled projectiles from a launcher on a cooldown. It fires either by itself from Update,
 * or on demand through shared triggers or an external Spawn call. Start registers the prefab
 * chosen by GetProperPrefab with PrefabPooler, so that prefab is the pool key for both taking and
 * returning instances. Each shot runs Spawn, then the DelayedSpawn coroutine (telegraph, wait,
 * output trigger), then DefaultSpawn, which fans NumShots calls to SpawnProjectile that copy this
 * component's settings onto each pooled instance. The timing fields _nextSpawn and _lastSpawn are
 * shared by Update, Spawn, OnEnable and the start trigger, and the launcher Animator bool is
 * opened and closed around them.
 */
namespace Playful.Unity.ProjectileSystem
{
	using UnityEngine;
	using System.Collections.Generic;
	using Playful.SuperLucky.Gameplay.Player;
	using Newtonsoft.Json.Serialization;
	using Playful.SuperLucky.Global;
	using UnityEngine.Serialization;
	using Playful.Unity.Utility;
	using System.Linq;
	using Playful.Unity.Events;
	using Playful.Unity.Animation;
	using Playful.Unity.Debug;
	using System.Collections;
	
	public class ProjectileSpawner : MonoBehaviour
	{
		public Projectile ProjectilePrefab;
		public Projectile LaserPrefab;
		public string SpawnEffect;
		
		[Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
		public string StartTrigger;
		
		[Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
		public string StopTrigger;
		
		[Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
		public string FireSingleSalvo;
		
		[Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true), Tooltip("Output trigger sent whenever we spawn our projectiles")]
		public string FireTrigger;

		[Tooltip("The position and rotation from which the projectile is launched. None = this.transform")]
		public Transform LaunchPoint;
		[Tooltip("Angle to align fired projectiles to immediately after spawning")]
		public float LaunchAngle;
		public bool IsControlledBySequencer;

		[Header("Projectile Settings")]
		public ProjectileMover.ProjectileMoverType MoverType;
		/// <summary>
		/// Seconds between automatic shots; Spawn adds it to the previous scheduled time rather
		/// than to Time.time, so the cadence does not drift with frame timing.
		/// </summary>
		public float Cooldown = 1.0f;
		[Tooltip("-1 to disable")]
		public float TriggerRadius = -1f;
		[Tooltip("The rate at which the spawner turns to face the player. (-1 = disabled)")]
		public float TurnTowardsPlayerLerpSpeed = -1f;
		public bool StartEnabled = true;
		[Tooltip("How long to ignore collision between projectile spawner, root.transform, and projectile")]
		public float IgnoreCollisionProjectileDuration = 1f;

		// Projectile starting settings
		public Vector3 Size = Vector3.one;
		public float Speed = 1.0f;
		public float Lifetime = 15.0f;
		public bool UseGravity = true;
		[Header("Projectile Lerp")]
		[Tooltip("How quickly we lerp our forward vector to point towards the player (-1 to disable)")]
		public float FollowPlayerLerpSpeed = -1f;
		public float SeekPlayerDistance = 30.0f;

		[Header("Spread")]
		[Tooltip("Number of shots to fire in a spread pattern")]
		public int NumShots = 1;
		[SerializeField]
		private bool _useParent;
		[SerializeField]
		private Transform _parentTransform;
		public float DelayLerpTime;
		public bool LockVertical;
		[Tooltip("Amount of circle to spread shots evenly (0 - 360)")]
		public float MaxSpreadDegrees;
		public bool DamageObject;
		public bool StickInWorldOnContact;

		/// <summary>
		/// Static, so setting it makes SpawnProjectile return null on every spawner at once;
		/// DefaultSpawn then yields an empty array while Spawn still advances the cooldown.
		/// </summary>
		public static bool DisableAllProjectileSpawning = false;
		[Header("Damage")]
		public bool DamagePlayer = true;
		public bool DamageEnemy = true;
		public int DamageAmount = 1;
		public string DamageEffect = "Mine Explode";
		public Playful.SuperLucky.Interactions.DamageType DamageType = SuperLucky.Interactions.DamageType.Default;

		[Header("Destroy")]
		public bool DestroyOnContactPlayer = true;
		public bool DestroyOnContactEnemy = true;
		public bool DestroyOnContactWorld = true;
		public bool ImmuneToSwipe = true;
		public string DestroyEffect = "SmokePuff3D";
		public float StuckInWorldLifetime = 1.0f;

		#region Mover Types
		[Header("Forward")]
		public GameObject ForwardTopEffect;

		[Header("Bounce")]
		public GameObject BounceTopEffect;
		public float BounceHeight = 3.5f;
		public float BounceHeightVariance = 0.5f;
		[Tooltip("If true, then after the first bounce the absolute Y position is tracked and each subsequent bounce brings the projectile back to that height")]
		public bool MaintainAbsoluteHeight;
		
		[Header("SeekPlayer")]
		public GameObject SeekPlayerTopEffect;

		[Header("FollowSurface")]
		public GameObject FollowSurfaceTopEffect;
		public bool AlignToSurfaceNormal;
		[Tooltip("Start airborne (allowing gravity to pull us back to surface)")]
		public bool Airborne;

		[Header("Waveform")]
		public GameObject WaveformTopEffect;
		public float HorizontalSinWaveScale = 1.0f;
		public float VerticalSinWaveScale = 0.0f;
		[Range(0.0f, 10.0f)]
		public float VerticalSinWaveFrequency = 1.0f;
		[Range(0.0f, 10.0f)]
		public float HorizontalSinWaveFrequency = 1.0f;
		public bool HorizontalUseCos = false;
		public bool VerticalUseCos = false;

		[Header("Spline")]
		public GameObject SplineTopEffect;
		public Spline FollowSpline;
		public bool DestroyOnEnd;
		public bool GoBackwards;

		[Header("Laser")]
		public GameObject LaserTopEffect;
		public float RaycastDistance = 100.0f;
		[Tooltip("Cast a ray to update beam collision every X seconds (0 to disable limiter)")]
		public float RaycastFrequency = 0;
		public string ImpactFx = "SmokePuff3D";
		[Tooltip("Surge increases acceleration by a set amount each frame. -1 to disable")]
		public float FollowPlayerLerpSurge = 0.025f;
		#endregion Mover Types

		[SerializeField]
		private string _spawnerLaunchBool = "LaunchFront";

		[SerializeField]
		private Animator _spawnerAnimator;

		[SerializeField, FormerlySerializedAs("_mouthOpenClip")]
		private AnimationClip _launcherOpenClip;
		private float _launcherOpenClipLength;
		/// <summary>
		/// Distance a projectile travels before the launcher closes; Spawn divides it by Speed to
		/// get the close delay.
		/// </summary>
		private float _distanceToLeaveLauncher = 0.5f;

		[SerializeField]
		private string _spawnerTelegraphAnimTrigger = "Telegraph";
		[SerializeField]
		private float _telegraphTime = 0.5f;
		[SerializeField]
		private MeshRenderer _innerFlame;
		[SerializeField] 
		private GameObject _effectsParent;
		
		private GameObject _spawnerTopEffect;
		/// <summary>
		/// Whether automatic firing is on. Start sets it from StartEnabled and the start and stop
		/// triggers toggle it; OnFireSingleSalvo ignores it.
		/// </summary>
		private bool _enabled = false;
		/// <summary>
		/// Radius result from the previous frame; Update uses its false state to re-arm the
		/// schedule before testing again.
		/// </summary>
		private bool _isTriggered = false;
		/// <summary>
		/// Scheduled time of the next automatic shot; _lastSpawn receives the scheduled time, not
		/// the real time, whenever Spawn runs.
		/// </summary>
		private float _nextSpawn = -1f;
		private float _lastSpawn = -1f;
		
		private DelayedWorkAction _delayedWork;

		// Track all currently spawned projectiles that are following a spline
		private readonly List<PlayfulSplineAnimator> _spawnedSplineProjectiles = new List<PlayfulSplineAnimator>();

		private void SpecializedUpdate()
		{
			// Only spline movers need per-frame work here; other mover types fall through with
			// nothing to do.
			switch ( MoverType )
			{
				case ProjectileMover.ProjectileMoverType.Spline:
					CleanupProjectiles();
					break;
			}
		}
		
		private Projectile[] DefaultSpawn()
		{
			var result = new List<Projectile>();
			// Shots are spaced evenly: 90 degrees with 3 shots gives a step of 90/2 = 45 and
			// angles -45, 0, 45. A full 360 divides by NumShots so the last shot does not overlap
			// the first: 4 shots give -180, -90, 0, 90. Max(NumShots - 1, 1) keeps a single shot
			// from dividing by zero.
			float spread = (MaxSpreadDegrees / (MaxSpreadDegrees == 360.0f ? NumShots : Mathf.Max( NumShots - 1, 1 )));
			float startAngle = -MaxSpreadDegrees / 2.0f;

			for (int i = 0; i < NumShots; i++)
			{
				var proj = SpawnProjectile();
				// Null when spawning is globally disabled, no prefab applies, the pool returns
				// nothing, or the object has no Projectile.
				if ( proj == null )
					continue;

				// Turns the launch direction set in SpawnProjectile about the spawner's up axis,
				// so the fan spreads in the spawner's horizontal plane.
				var newAngle = Quaternion.AngleAxis ( startAngle, transform.up ) * proj.transform.forward;
				proj.transform.rotation = Quaternion.LookRotation ( newAngle, proj.transform.up );

				startAngle += spread;

				result.Add ( proj );
			}

			return result.ToArray();
		}

		public void Spawn( float spawnerCooldown = -1f )
		{
			_lastSpawn = _nextSpawn;
			// A sequencer-supplied cooldown replaces Cooldown for good, so later OnEnable and
			// start-trigger timing use it too.
			if ( IsControlledBySequencer && spawnerCooldown > 0f )
				Cooldown = spawnerCooldown;
			_nextSpawn += Cooldown;

			// Example: 0.5 units at Speed 1 gives 0.5 s; with a 0.2 s open clip the close
			// animation is queued only if Cooldown exceeds 0.9 s, so fast cadences keep the
			// launcher open. Speed 0 makes the float delay infinite and skips the close.
			var delay = _distanceToLeaveLauncher / Speed;
			if(Cooldown > delay + (_launcherOpenClipLength * 2))
				StartCoroutine ( AnimateWithDelay ( _spawnerLaunchBool, false, delay ) );

			// The cooldown advances now, but projectiles appear only after the telegraph wait
			// inside DelayedSpawn.
			StartCoroutine( DelayedSpawn() );
		}
		
		private IEnumerator DelayedSpawn()
		{
			// Telegraph the launcher
			if ( _spawnerAnimator != null && _telegraphTime != 0)
				_spawnerAnimator.SetTrigger ( _spawnerTelegraphAnimTrigger );
			// The wait runs even without an animator. Deactivating the GameObject during it stops
			// the coroutine, so that salvo never fires.
			yield return new WaitForSeconds (_telegraphTime);
			// The output trigger goes out before the projectiles exist.
			if ( !string.IsNullOrEmpty(FireTrigger) )
				SharedTrigger.Send ( FireTrigger, gameObject, ClockworkTriggerType.Manual );
			DefaultSpawn();
		}

		private Projectile SpawnProjectile()
		{
			if (DisableAllProjectileSpawning) return null;
			// Unity's implicit bool conversion makes an unassigned or destroyed LaunchPoint fall
			// back to this transform.
			var planeQuat = LaunchPoint ? LaunchPoint.rotation : transform.rotation;
			// A non-zero LaunchAngle replaces the LaunchPoint rotation with the spawner's forward
			// pitched about its right axis. A positive value tilts it upward, and the cross
			// product keeps the up vector square to the new direction.
			if ( LaunchAngle != 0 )
			{
				var dir = Quaternion.AngleAxis ( -LaunchAngle, transform.right ) * transform.forward;
				var up = Vector3.Cross ( dir, transform.right );
				planeQuat = Quaternion.LookRotation ( dir, up );
			}

			if ( !string.IsNullOrEmpty ( SpawnEffect ) )
			{
				Effect.PlayUnattached( SpawnEffect, LaunchPoint ? LaunchPoint.position : transform.position, planeQuat );
			}
			
			// Taken from the pool under the key GetProperPrefab returns; that key must match the
			// one registered in Start.
			GameObject projectile = PrefabPooler.Instance.GetPooledPrefab( GetProperPrefab(),
				LaunchPoint ? LaunchPoint.position : transform.position, planeQuat );
			if ( projectile == null )
				return null;

			// Reparenting happens only when _useParent is set and a parent is assigned; otherwise
			// the pool's placement stands.
			if ( _useParent && _parentTransform != null )
				projectile.transform.parent = _parentTransform;
			
			var p = projectile.GetComponent<Projectile>();
			if ( p != null )
			{
				SetupProjectile ( p );
				projectile.transform.rotation = planeQuat;
			}

			return p;
		}

		private void RegisterProjectile()
		{
			var prefab = GetProperPrefab ();
			if ( prefab != null )
			{
				var ll = GameConfiguration.Instance.ActiveLevelSettings;
				// Pool sizes come from the active level settings; CreatePooledInstance and
				// ResetPooledInstance are the callbacks the pool uses for new and reused
				// instances.
				PrefabPooler.Instance.RegisterPrefab ( prefab, CreatePooledInstance, ResetPooledInstance, ll.ProjectilePoolDefaultSize, ll.ProjectilPoolGrowSize, true );
			}
		}

		private GameObject CreatePooledInstance(GameObject prefab)
		{
			var instance = GameObject.Instantiate ( prefab );
			return instance;
		}

		private void ResetPooledInstance(GameObject go)
		{
			// Stops the projectile and zeroes its rigidbody velocity so a reused instance does not
			// keep motion from its last flight.
			var p = go.GetComponent<Projectile>();
			if ( p != null )
				p.Stop();

			var r = go.GetComponent<Rigidbody>();
			if ( r != null )
				r.velocity = Vector3.zero;
		}

		public void ReturnProjectile(Projectile p)
		{
			// The key is recomputed from the current MoverType and prefab fields, which must be
			// unchanged since the instance was taken from the pool.
			PrefabPooler.Instance.ReturnPooledPrefab ( GetProperPrefab(), p.gameObject );
		}

		public GameObject GetProperPrefab()
		{
			// Laser movers use LaserPrefab and all other mover types use ProjectilePrefab; a
			// missing prefab for the active type gives null.
			if ( ProjectilePrefab != null && MoverType != ProjectileMover.ProjectileMoverType.Laser )
				return ProjectilePrefab.gameObject;
			else if ( LaserPrefab && MoverType == ProjectileMover.ProjectileMoverType.Laser )
				return LaserPrefab.gameObject;
			return null;
		}

		void SetupProjectile( Projectile p )
		{
			if ( p != null )
			{
				// Links the projectile back to this spawner before any of its values are set.
				p.InitializeWithSpawner ( this );
				var rootBasePoint = p.transform;
				var root = HelperFunctions.FindComponentUpwards<Rigidbody> ( this, false );
				if ( root != null )
					rootBasePoint = root.transform;

				SetProjectileValues ( p );

				if ( MoverType == ProjectileMover.ProjectileMoverType.Spline )
				{
					// Set spline parameters
					var anim = p.GetComponent<PlayfulSplineAnimator> ();
					if ( anim != null )
					{
						// Spline projectiles are tracked so CleanupProjectiles can end them at the
						// spline end. Entries are removed once ended here or once the object is
						// destroyed, and a reused instance is not added twice.
						if ( !_spawnedSplineProjectiles.Contains ( anim ) )
							_spawnedSplineProjectiles.Add ( anim );
						anim.Speed = Speed;
						anim.GoBackwards = GoBackwards;
						anim.StartFollowingSpline ( FollowSpline, true );
					}
					else
					{
						DebugPlayful.LogError ( "Projectile spawned with ProjectileMover.ProjectileMoverType.Spline but no PlayfulSplineAnimator component was found." );
					}
				}

				// Every collider on the spawner and its children ignores the projectile's
				// collider, so shots do not hit their own launcher.
				var allColliders = this.gameObject.GetComponentsInChildren<Collider>();
				var collider = p.GetComponent<Collider>();
				for ( int i = 0; i < allColliders.Length; i++ )
					Physics.IgnoreCollision ( allColliders[i], collider );
			}
		}

		private void SetProjectileValues( Projectile p )
		{
			var mover = p.GetComponent<ProjectileMover>();
			if ( mover )
			{
				mover.MoverType = MoverType;
				mover.Speed = Speed;
				mover.FollowPlayerLerpSpeed = FollowPlayerLerpSpeed;
				mover.DelayLerpTime = DelayLerpTime;
				mover.SeekPlayerDistance = SeekPlayerDistance;
				mover.BounceHeight = BounceHeight;
				mover.MaintainAbsoluteHeight = MaintainAbsoluteHeight;
				mover.AlignToSurfaceNormal = AlignToSurfaceNormal;
				mover.Airborne = Airborne;
				mover.VerticalSinWaveScale = VerticalSinWaveScale;
				mover.HorizontalSinWaveScale = HorizontalSinWaveScale;
				mover.VerticalSinWaveFrequency = VerticalSinWaveFrequency;
				mover.HorizontalSinWaveFrequency = HorizontalSinWaveFrequency;
				mover.HorizontalUseCos = HorizontalUseCos;
				mover.VerticalUseCos = VerticalUseCos;
				mover.LockVertical = LockVertical;
				mover.BounceHeightVariance = BounceHeightVariance;

				// Called only after every mover value above is assigned.
				mover.WarmUp();
			}

			p.UseGravity = UseGravity;
			p.DamagePlayer = DamagePlayer;
			p.DamageEnemy = DamageEnemy;
			p.DamageObject = DamageObject;
			p.DamageAmount = DamageAmount;
			p.DamageEffect = DamageEffect;
			p.DamageType = DamageType;
			p.DestroyOnContactPlayer = DestroyOnContactPlayer;
			p.DestroyOnContactEnemy = DestroyOnContactEnemy;
			p.DestroyOnContactWorld = DestroyOnContactWorld;
			p.ImmuneToSwipe = ImmuneToSwipe;
			p.StickInWorldOnContact = StickInWorldOnContact;
			p.DestroyEffect = DestroyEffect;
			p.Lifetime = Lifetime;
			p.StuckInWorldLifetime = StuckInWorldLifetime;

			// Scale, rotation and the reset follow the value copies, so ResetState runs on a fully
			// configured instance.
			p.transform.localScale = Size;
			// This overrides the pool's spawn rotation with the spawner's. SpawnProjectile sets the
			// launch rotation again after setup, and the spread in DefaultSpawn is relative to that.
			p.transform.rotation = this.transform.rotation;
			p.ResetState(); // Force it to reinitialize

			// Laser settings reach only laser movers that carry a ProjectileLaser component;
			// otherwise they are unused.
			if ( MoverType == ProjectileMover.ProjectileMoverType.Laser )
			{
				var laser = p.gameObject.GetComponent<ProjectileLaser> ();
				if ( laser != null )
				{
					laser.RaycastDistance = RaycastDistance;
					laser.RaycastFrequency = RaycastFrequency;
					laser.ImpactFx = ImpactFx;
					laser.FollowPlayerLerpSurge = FollowPlayerLerpSurge;
				}
			}

			// The hardblade has a component that attempts to orient the sword's billboard
			//	quad to face the camera when the blade is out. When a projectile gets swiped
			//	we need to disable this behavior, or the projectile will start flipping
			//  around as if it's still in the launcher.
			var spasm = p.GetComponentInChildren<Playful.Unity.Effects.LocalToWorldRotation> ();
			if ( spasm != null )
				spasm.enabled = false;

			// OrientToVelocity also attempts to orient child objects, which we may not want to do immediately
			//	after a projectile is fired, as it leads to some awkward 1-frame situations
			var o2v = p.GetComponentInChildren<Playful.Unity.Effects.OrientToVelocity> ();
			if ( o2v != null )
				o2v.DontReorientThisFrame = true;

			// Faces the first child mesh opposite the spawner's forward.
			var mr = p.GetComponentInChildren<MeshRenderer> ();
			if ( mr != null )
				mr.transform.forward = -this.transform.forward;
		}

		void Start()
		{
			// In scenes that Game flags, the telegraph is skipped: no animator trigger and a zero
			// wait.
			if (Game.IsSceneForNoProjectileTelegraphHack) _telegraphTime = 0f;
			
			// Single salvos work through their trigger even while automatic firing is disabled.
			SharedTrigger.Listen ( this, OnStartTrigger, StartTrigger, -1f );
			SharedTrigger.Listen ( this, OnStopTrigger, StopTrigger, -1f );
			SharedTrigger.Listen ( this, OnFireSingleSalvo, FireSingleSalvo, -1f );
			_enabled = StartEnabled;
			// Overrides what OnEnable computed, since OnEnable runs before Start; the first
			// automatic shot can come on the first eligible frame.
			_nextSpawn = Time.time;

			// ProjectilePrefab and its ProjectileMover are used here without a null check, so both
			// must be assigned even for laser spawners.
			var effectPrefab = ProjectilePrefab.GetComponent<ProjectileMover>().GetActiveEffect ( MoverType );
			if ( effectPrefab != null )
			{
				// Replace our inner flame's material with the one from the effect prefab
				var rend = effectPrefab.GetComponentInChildren<MeshRenderer> ();
				if ( _innerFlame != null && _innerFlame.sharedMaterial != null && rend != null )
				{
					var con = Playful.SuperLucky.Utilities.MaterialInstanceController.EnsureController ( _innerFlame, null );

					con.ReplaceOriginalMaterial ( rend.sharedMaterial );
				}
			}

			// Add top effects based on our projectile type
			SetTopEffect();
			
			// Without a clip the length stays zero, so the launcher opens only once the cooldown
			// has passed and the close check ignores clip time.
			if(_launcherOpenClip != null) _launcherOpenClipLength = _launcherOpenClip.length;

			RegisterProjectile();
		}
		
		/// <summary>
		/// Spawns a top effect based on our projectile type
		/// </summary>
		private void SetTopEffect()
		{
			// Mover types not listed leave _spawnerTopEffect null and nothing is created. The
			// field first holds the chosen prefab, then the instance replaces it.
			switch( MoverType)
			{
				case ProjectileMover.ProjectileMoverType.Forward:
					_spawnerTopEffect = ForwardTopEffect;
					break;
				case ProjectileMover.ProjectileMoverType.Bounce:
					_spawnerTopEffect = BounceTopEffect;
					break;
				case ProjectileMover.ProjectileMoverType.SeekPlayer:
					_spawnerTopEffect = SeekPlayerTopEffect;
					break;
				case ProjectileMover.ProjectileMoverType.FollowSurface:
					_spawnerTopEffect = FollowSurfaceTopEffect;
					break;
				case ProjectileMover.ProjectileMoverType.Waveform:
					_spawnerTopEffect = WaveformTopEffect;
					break;
				case ProjectileMover.ProjectileMoverType.Spline:
					_spawnerTopEffect = SplineTopEffect;
					break;
				case ProjectileMover.ProjectileMoverType.Laser:
					_spawnerTopEffect = LaserTopEffect;
					break;
			}

			if( _spawnerTopEffect != null)
			{
				// Placed 2.5 units above the spawner and parented to it so it moves with the
				// spawner.
				_spawnerTopEffect = Instantiate(_spawnerTopEffect, gameObject.transform.position + (Vector3.up * 2.5f), gameObject.transform.rotation);
				_spawnerTopEffect.transform.parent = gameObject.transform;
			}
		}
		
		void OnEnable()
		{
			// Keeps a disable and enable cycle from firing early: last shot at 10 s with Cooldown
			// 2, re-enabled at 11 s, so the next shot comes at 12 s.
			_nextSpawn = Mathf.Max( Time.time, _lastSpawn + Cooldown );
		}

		void OnDisable()
		{
			// Closes the launcher so it is not left open while inactive.
			if ( _spawnerAnimator != null )
				_spawnerAnimator.SetBool ( _spawnerLaunchBool, false );
		}

		void Update()
		{ 
			// Nothing runs while there is no player, spline cleanup included.
			var player = PlayerController.Instance;
			if ( player == null )
				return;
			var targetPos = player.transform.position;

			// Do the mover-type-specific update (cleaning up spline projectiles, etc)
			SpecializedUpdate();

			if ( TurnTowardsPlayerLerpSpeed > 0f )
			{
				transform.rotation = Quaternion.Lerp ( transform.rotation, Quaternion.LookRotation ( targetPos - transform.position ), TurnTowardsPlayerLerpSpeed * Time.deltaTime );
			}

			if(TriggerRadius > 0)
			{
				// If we weren't triggered before but are now, set the next spawn time to now
				// so we don't spawn over and over again way too fast
				if(!_isTriggered)
				{
					_nextSpawn = Mathf.Max ( Time.time, _lastSpawn + Cooldown );
				}
					
				// While enabled and out of range, the branch below stamps _lastSpawn every frame.
				// On the frame the player enters, _nextSpawn is therefore about the previous frame
				// plus Cooldown, so with Cooldown 2 the first shot comes about 2 s after entry.
				_isTriggered = (transform.position - targetPos).sqrMagnitude <= (TriggerRadius*TriggerRadius);
			}
			else
			{
				_isTriggered = true;
			}

			// Enabled and no longer triggered? close the mouth
			if(_enabled && !_isTriggered)
			{
				if ( _spawnerAnimator != null )
					_spawnerAnimator.SetBool( _spawnerLaunchBool, false );
				_lastSpawn = Time.time;
				return;
			}
			// Wait until we're triggered or our cooldown has expired
			else if ( !_enabled || !_isTriggered || Time.time < _nextSpawn || IsControlledBySequencer )
			{
				// Animate the launch piece to its starting point
				if ( Time.time > _nextSpawn - _launcherOpenClipLength && _spawnerAnimator != null )
					_spawnerAnimator.SetBool ( _spawnerLaunchBool, true );

				return;
			}

			if(_enabled)
			{
				// Checked only for automatic firing; Spawn from triggers or a sequencer ignores
				// this flag.
				if ( GameConfiguration.Instance.DisableProjectileSpawners )
					return;

				Spawn ( -1f );
			}
		}

		IEnumerator AnimateWithDelay( string openBoolName, bool isOpen, float delay )
		{
			yield return new WaitForSeconds ( delay );
			// Checked after the wait, since the animator may be unassigned.
			if ( _spawnerAnimator != null )
				_spawnerAnimator.SetBool ( openBoolName, isOpen );
		}

		private void OnStartTrigger()
		{
			// Re-arms the schedule only on an off-to-on change, so repeated start triggers do not
			// reset the cadence.
			if ( !_enabled )
				_nextSpawn = Mathf.Max( Time.time, _lastSpawn + Cooldown );
			_enabled = true;
		}

		private void OnStopTrigger()
		{
			// Stops only automatic firing; DelayedSpawn coroutines already running still fire
			// their salvo.
			_enabled = false;
		}

		private void OnFireSingleSalvo()
		{
			// Fires at once regardless of _enabled, range or cooldown, and still pushes _nextSpawn
			// forward by Cooldown.
			Spawn ( -1f );
		}
		
		void OnDrawGizmos()
		{
			VisualLinkManager.DrawInputTrigger( StartTrigger, this);
			VisualLinkManager.DrawInputTrigger( StopTrigger, this);
			VisualLinkManager.DrawOutputTrigger(FireTrigger, this);

			if( MoverType == ProjectileMover.ProjectileMoverType.Forward && !DestroyOnContactWorld)
			{
				// Length is Speed times Lifetime: Speed 2 and Lifetime 15 draw a 30-unit line
				// along the spawner's local forward.
				var beamVect = new Vector3(0, 0, Speed * Lifetime);
				Gizmos.matrix = gameObject.transform.localToWorldMatrix;
				Gizmos.color = Color.yellow;
				Gizmos.DrawLine(Vector3.zero, beamVect);
			}
		}
		
		void OnValidate()
		{
			// Keeps inspector values at one or more shots and a spread of 0 to 360 degrees, the
			// ranges the spread math in DefaultSpawn expects.
			this.NumShots = Mathf.Max ( 1, this.NumShots );
			this.MaxSpreadDegrees = Mathf.Clamp ( this.MaxSpreadDegrees, 0f, 360f );
		}

		void CleanupProjectiles()
		{
			// Iterate backwards for safe removal
			for(int i = _spawnedSplineProjectiles.Count-1; i >= 0; i--)
			{
				var proj = _spawnedSplineProjectiles[i];
				// Unity's null check is also true for destroyed objects, so destroyed entries are
				// dropped here.
				if(proj == null)
				{
					_spawnedSplineProjectiles.RemoveAt(i);
					continue;
				}

				// Without DestroyOnEnd, entries stay in the list until their object is destroyed.
				if ( DestroyOnEnd && proj.ReachedEnd )
				{
					var p = proj.GetComponent<Projectile>();
					if ( p != null )
						p.DoDestroy ( true );
					_spawnedSplineProjectiles.RemoveAt(i);
				}
			}
		}
	}
}
