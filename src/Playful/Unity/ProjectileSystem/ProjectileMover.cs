/*
 * Moves a projectile every frame according to a selected movement mode, and manages that mode's
 * sounds and pooled visual effects. Awake registers every assigned effect prefab with the shared
 * pool. WarmUp then picks the mode's sounds and effects, takes effect instances from the pool,
 * parents them to the projectile, starts the looping sound and subscribes to the collision event,
 * in some scenes spreading that last step across frames. Update advances the position for the
 * chosen mode, and the collision event drives the bounce response. Several modes read TimeAlive,
 * Velocity and UseGravity from a Projectile component on the same object.
 */
using System.Collections;
using Playful.Superlucky.Effects;
using Playful.Unity.Physics;
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.Unity.ProjectileSystem
{
    public class ProjectileMover : Element
    {
        /// <summary>
        /// Update moves only Forward, SeekPlayer, Waveform, Bounce and FollowSurface; Spline and
        /// Laser fall to its default case and are not moved here. Laser also selects no effect in
        /// GetActiveEffect.
        /// </summary>
        public enum ProjectileMoverType
        {
            Forward,
            SeekPlayer,
            Bounce,
            FollowSurface,
            Waveform,
            Spline,
            Laser
        }

        /// <summary>
        /// Length of the downward ray FollowSurface casts, so a surface more than 10 units below
        /// the next position is not found.
        /// </summary>
        private const float RayLength = 10f;

        public ProjectileMoverType MoverType;

        /// <summary>
        /// Units per second along the forward axis, scaled by Time.deltaTime; for example, Speed 4
        /// at a 0.02 s frame moves 0.08 units.
        /// </summary>
        public float Speed = 1f;

        [Header("Forward")]
        public GameObject ForwardSpawnEffect;
        public GameObject ForwardEffect;
        public string ForwardExistSound;
        public string ForwardStopSound;

        [Header("Bounce")]
        public GameObject BounceSpawnEffect;
        public GameObject BounceEffect;
        public GameObject BounceContactEffect;
        public string BounceExistSound;
        public string BounceStopSound;
        public string BounceContactSound;
        /// <summary>
        /// Apex height of each bounce above the contact point; OnCollisionStayAlive adds a random
        /// amount between 0 and BounceHeightVariance.
        /// </summary>
        public float BounceHeight = 3.5f;
        public float BounceHeightVariance = 0f;

        [Tooltip("If true, then after the first bounce the absolute Y position is tracked and each subsequent bounce brings the projectile back to that height")]
        public bool MaintainAbsoluteHeight = false;


        private float _absoluteY = 0f;
        private bool _absoluteYSet = false;
        /// <summary>
        /// The contact sound plays at most once per 0.1 s; the -1 start makes the first contact
        /// always pass the check, since Time.time is never below -0.9.
        /// </summary>
        private float _bounceSoundCooldown = 0.1f;
        private float _lastTimeBounceSoundPlayed = -1f;

        [Header("SeekPlayer")]
        public GameObject SeekPlayerSpawnEffect;
        public GameObject SeekPlayerEffect;
        public string SeekPlayerExistSound;
        public string SeekPlayerStopSound;

        /// <summary>
        /// FollowPlayerLerpSpeed, SeekPlayerDistance, LockVertical and DelayLerpTime are only
        /// handed to LerpRotationToPlayer in WarmUpInternal; this class does no steering of its
        /// own.
        /// </summary>
        public float SeekPlayerDistance = 30f;
        [Tooltip("How quickly we lerp our forward vector to point towards the player (-1 to disable)")]
        public float FollowPlayerLerpSpeed = -1f;
        public float DelayLerpTime;

        [Tooltip("If true prevents this Projectile from moving along the Y axis. This allows for horizontal only target tracking.")]
        public bool LockVertical = false;

        [Header("FollowSurface")]
        public GameObject FollowSurfaceSpawnEffect;
        public GameObject FollowSurfaceEffect;
        public string FollowSurfaceExistSound;
        public string FollowSurfaceStopSound;
        public string FollowSurfaceContactSound;

        public bool AlignToSurfaceNormal = false;
        [Tooltip("Start airborne (allowing gravity to pull us back to surface)")]
        public bool Airborne = true;
        /// <summary>
        /// Half the collider's world-space bounds height, set only by the FollowSurface case of
        /// SetPrefabsForMover and left at 0 when there is no collider.
        /// </summary>
        private float _halfHeight = 0f;

        [Header("Waveform")]
        public GameObject WaveformSpawnEffect;
        public GameObject WaveformEffect;
        public string WaveformExistSound;
        public string WaveformStopSound;

        public float HorizontalSinWaveScale = 1f;
        [Range(0f, 10f)]
        public float VerticalSinWaveFrequency = 1f;
        public float VerticalSinWaveScale = 0f;
        [Range(0f, 10f)]
        public float HorizontalSinWaveFrequency = 1f;
        public bool HorizontalUseCos = false;
        public bool VerticalUseCos = false;
        /// <summary>
        /// Offsets applied in the last frame; Update subtracts each before adding the new one, so
        /// the position carries only the current wave offset rather than a running sum.
        /// </summary>
        private float _currentSinWaveHorizontal = 0f;
        private float _currentSinWaveVertical = 0f;

        [Header("Spline")]
        public GameObject SplineSpawnEffect;
        public GameObject SplineEffect;
        public string SplineExistSound;
        public string SplineStopSound;
        /// <summary>
        /// Filled by SetPrefabsForMover from the current mode; only Bounce and FollowSurface assign
        /// the contact sound.
        /// </summary>
        private string _existSound;
        private string _stopSound;
        private string _contactSound;
        /// <summary>
        /// Created on the first warm-up and reused afterwards; Stop halts it.
        /// </summary>
        private LoopingEffect _loopEffect;

        /// <summary>
        /// Prefabs are the pool keys; the instances are the pooled copies parented under this
        /// projectile.
        /// </summary>
        private GameObject _spawnVfx;
        private GameObject _existVfx;
        private GameObject _existVfxInstance;
        private GameObject _spawnVfxInstance;

        void WarmUpInternal()
        {
            if (!_registeredEvent)
            {
                // The flag keeps repeated warm-ups of a reused projectile from subscribing the
                // handler more than once.
                Events.RegisterEventHandler<Projectile.CollisionStayAliveEvent>(OnCollisionStayAlive);
            }

            _registeredEvent = true;
            // A positive lerp speed adds or updates the rotation helper; otherwise any existing
            // helper is removed, so a reused projectile does not keep steering from an earlier
            // setup.
            if (FollowPlayerLerpSpeed > 0)
            {
                var lerpTo = HelperFunctions.EnsureComponent<LerpRotationToPlayer>(gameObject);
                lerpTo.SetValues(FollowPlayerLerpSpeed, SeekPlayerDistance, LockVertical, DelayLerpTime);
            }
            else
            {
                var lerpTo = gameObject.GetComponentInChildren<LerpRotationToPlayer>();
                if(lerpTo != null)
                    Destroy(lerpTo);
            }

            if (_loopEffect == null)
            {
                // _existSound must already be set by SetPrefabsForMover, which WarmUp ensures by
                // running WarmVfxInternal first. The Play call below runs on every warm-up, so a
                // reused loop restarts.
                _loopEffect = LoopingEffect.Play(_existSound, transform);
            }
            _loopEffect.Play();
        }

        void WarmVfxInternal()
        {
            // Runs first so _spawnVfx and the sound fields match the current MoverType before
            // anything is taken from the pool.
            SetPrefabsForMover();
            _existVfx = GetActiveEffect(MoverType);

            if (_spawnVfx != null)
            {
                // Instances stay inactive while they are parented and scaled, then are switched on
                // together at the end of the method.
                _spawnVfxInstance = PrefabPooler.Instance.GetPooledPrefab(_spawnVfx, gameObject.transform.position, gameObject.transform.rotation);
                _spawnVfxInstance.SetActive(false);
                _spawnVfxInstance.transform.parent = gameObject.transform;
                _spawnVfxInstance.transform.localScale = _spawnVfx.transform.localScale;
            }

            if (_existVfx != null)
            {
                _existVfxInstance = PrefabPooler.Instance.GetPooledPrefab(_existVfx, gameObject.transform.position, gameObject.transform.rotation);
                _existVfxInstance.SetActive(false);
                _existVfxInstance.transform.parent = gameObject.transform;
                _existVfxInstance.transform.localScale = Vector3.one; //Only for the particle's duration, otherwise it just gets scaled down/up with the projectile.

                // Every ParticleSystem under the projectile, including inactive ones, gets the
                // average of the local scale axes as its size multiplier; scale (2, 1, 3) gives 2.
                var particles = GetComponentsInChildren<ParticleSystem>(true);
                for (int i = 0; i < particles.Length; i++)
                {
                    var main = particles[i].main;
                    main.startSizeMultiplier = (gameObject.transform.localScale.x + gameObject.transform.localScale.y + gameObject.transform.localScale.z) / 3;
                }

                // Clearing trails stops a pooled instance from drawing a streak from wherever it
                // was last used.
                var children = GetComponentsInChildren<TrailRenderer>(true);
                for (int i = 0; i < children.Length; ++i)
                {
                    children[i].Clear();
                }
            }

            // Unity's object truthiness skips both a null and a destroyed instance.
            if (_spawnVfxInstance)
            {
                _spawnVfxInstance.SetActive(true);
            }

            if (_existVfxInstance)
            {
                _existVfxInstance.SetActive(true);
            }
        }

        public void WarmUp()
        {
            // In flagged scenes the effects start at once but event and sound setup waits
            // _currentCount % 5 frames, so successive calls wait 0, 1, 2, 3, 4, 0, … frames. The
            // counter is static and shared by all movers.
            if (Game.CurrentSceneNeedsProjectileHacks)
            {
                WarmVfxInternal();
                StartCoroutine(StaggerWarmUp(_currentCount % _framesToStaggerAcross));
                _currentCount++;
            }
            else
            {
                WarmVfxInternal();
                WarmUpInternal();
            }
        }

        /// <summary>
        /// With zero frames there is no yield before WarmUpInternal, so it runs inside the
        /// StartCoroutine call itself.
        /// </summary>
        private IEnumerator StaggerWarmUp(uint waitFrames)
        {
            for (uint i = 0; i < waitFrames; ++i)
            {
                yield return null;
            }

            WarmUpInternal();
        }

        void SetPrefabsForMover()
        {
            // Forward, SeekPlayer, Waveform and Spline do not assign _contactSound, and the Laser
            // case assigns nothing, so those fields keep whatever they held before.
            switch (MoverType)
            {
                case ProjectileMoverType.Forward:
                    _existSound = ForwardExistSound;
                    _stopSound = ForwardStopSound;
                    _spawnVfx = ForwardSpawnEffect;
                    break;

                case ProjectileMoverType.Bounce:
                    _existSound = BounceExistSound;
                    _stopSound = BounceStopSound;
                    _contactSound = BounceContactSound;
                    _spawnVfx = BounceSpawnEffect;
                    break;

                case ProjectileMoverType.SeekPlayer:
                    _existSound = SeekPlayerExistSound;
                    _stopSound = SeekPlayerStopSound;
                    _spawnVfx = SeekPlayerSpawnEffect;
                    break;

                case ProjectileMoverType.FollowSurface:
                    _existSound = FollowSurfaceExistSound;
                    _stopSound = FollowSurfaceStopSound;
                    _contactSound = FollowSurfaceContactSound;
                    _spawnVfx = FollowSurfaceSpawnEffect;
                    // Bounds are world-space, so the projectile's scale and rotation are included
                    // in the height.
                    var collider = GetComponent<Collider>();
                    if (collider != null)
                    {
                        _halfHeight = collider.bounds.size.y * 0.5f;
                    }
                    break;

                case ProjectileMoverType.Waveform:
                    _existSound = WaveformExistSound;
                    _stopSound = WaveformStopSound;
                    _spawnVfx = WaveformSpawnEffect;
                    break;

                case ProjectileMoverType.Spline:
                    _existSound = SplineExistSound;
                    _stopSound = SplineStopSound;
                    _spawnVfx = SplineSpawnEffect;
                    break;

                case ProjectileMoverType.Laser:
                    break;

                default:
                    _existSound = ForwardExistSound;
                    _stopSound = ForwardStopSound;
                    _spawnVfx = ForwardSpawnEffect;
                    break;
            }
        }

        public void ReturnVfxToPool()
        {
            PrefabPooler.Instance.ReturnPooledPrefab(_existVfx, _existVfxInstance);
        }

        /// <summary>
        /// Pool callback for instances made by CreateVfx; it re-runs SetPrefabsForMover so the
        /// return is keyed by the spawn prefab of the current MoverType.
        /// </summary>
        void ReturnSpawnVfx(GameObject go)
        {
            SetPrefabsForMover();
            PrefabPooler.Instance.ReturnPooledPrefab(_spawnVfx, go);
        }

        /// <summary>
        /// Factory passed to the pool for every registered prefab; an instance carrying
        /// DestroyAfterSeconds hands itself back through ReturnSpawnVfx when its lifetime ends.
        /// </summary>
        GameObject CreateVfx(GameObject prefab)
        {
            var go = Instantiate(prefab);
            var remove = go.GetComponent<DestroyAfterSeconds>();
            if(remove != null)
            {
                remove.SetupPooling(ReturnSpawnVfx);
            }
            return go;
        }

        /// <summary>
        /// Return callback for the pool: resets the lifetime so a reused instance runs its full
        /// duration again, and deactivates it.
        /// </summary>
        void ReturnVfx(GameObject go)
        {
            var remove = go.GetComponent<DestroyAfterSeconds>();
            if (remove != null)
            {
                remove.ResetLifetime();
            }
            go.SetActive(false);
        }

        public GameObject GetActiveEffect(ProjectileMoverType moveType)
        {
            switch (moveType)
            {
                case ProjectileMoverType.Forward:
                    return ForwardEffect;

                case ProjectileMoverType.Bounce:
                    return BounceEffect;

                case ProjectileMoverType.SeekPlayer:
                    return SeekPlayerEffect;

                case ProjectileMoverType.FollowSurface:
                    return FollowSurfaceEffect;

                case ProjectileMoverType.Waveform:
                    return WaveformEffect;

                case ProjectileMoverType.Spline:
                    return SplineEffect;

                case ProjectileMoverType.Laser:
                    return null;
                default:
                    // Any value outside the enum falls back to the Forward effect, matching
                    // SetPrefabsForMover's default.
                    return ForwardEffect;
            }
        }

        /// <summary>
        /// Static, so the frame stagger in WarmUp is shared across every mover in the scene.
        /// </summary>
        private static uint _currentCount = 0;
        private const uint _framesToStaggerAcross = 5;
        private bool _registeredEvent = false;

        /// <summary>
        /// Registers each assigned effect and spawn effect with the same factory, return callback
        /// and arguments. Running from Awake puts this before any WarmUp call on the same object.
        /// </summary>
        private void RegisterAllPrefabs()
        {
            if (ForwardEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(ForwardEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (BounceEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(BounceEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (SeekPlayerEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(SeekPlayerEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (FollowSurfaceEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(FollowSurfaceEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (WaveformEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(WaveformEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (SplineEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(SplineEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (ForwardSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(ForwardSpawnEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (BounceSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(BounceSpawnEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (SeekPlayerSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(SeekPlayerSpawnEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (FollowSurfaceSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(FollowSurfaceSpawnEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (WaveformSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(WaveformSpawnEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }

            if (SplineSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(SplineSpawnEffect, CreateVfx, ReturnVfx, 10, 5, true);
            }
        }

        public void Stop()
        {
            if (_loopEffect != null)
            {
                _loopEffect.Stop(0f);
            }
        }

        private void Awake()
        {
            RegisterAllPrefabs();
        }

        /// <summary>
        /// Stopping here keeps the looping sound from outliving the projectile.
        /// </summary>
        void OnDestroy()
        {
            Stop();
        }

        void Update()
        {
            switch (MoverType)
            {
                case ProjectileMoverType.Forward:
                case ProjectileMoverType.SeekPlayer:
                    // SeekPlayer moves exactly like Forward; any turning toward the player comes
                    // from LerpRotationToPlayer rotating the transform.
                    gameObject.transform.position += gameObject.transform.forward * Speed * Time.deltaTime;
                    break;

                case ProjectileMoverType.Waveform:
                    // Without a Projectile the method returns and the projectile does not move at
                    // all this frame.
                    var projWaveform = GetComponent<Projectile>();
                    if (projWaveform == null)
                    {
                        return;
                    }
                    gameObject.transform.position += gameObject.transform.forward * Speed * Time.deltaTime;
                    // Each axis removes last frame's offset, computes a new one from TimeAlive and
                    // adds it. With scale 1 and frequency 1, the sideways offset is 1 at TimeAlive
                    // π/2 and about 0 at π, so between those times the projectile drifts one unit
                    // back toward its straight path.
                    gameObject.transform.position -= gameObject.transform.right * _currentSinWaveHorizontal;
                    if (HorizontalUseCos)
                    {
                        _currentSinWaveHorizontal = Mathf.Cos(projWaveform.TimeAlive * HorizontalSinWaveFrequency) * HorizontalSinWaveScale;
                    }
                    else
                    {
                        _currentSinWaveHorizontal = Mathf.Sin(projWaveform.TimeAlive * HorizontalSinWaveFrequency) * HorizontalSinWaveScale;
                    }

                    gameObject.transform.position += gameObject.transform.right * _currentSinWaveHorizontal;
                    gameObject.transform.position -= gameObject.transform.up * _currentSinWaveVertical;
                    if (VerticalUseCos)
                    {
                        _currentSinWaveVertical = Mathf.Cos(projWaveform.TimeAlive * VerticalSinWaveFrequency) * VerticalSinWaveScale;
                    }
                    else
                    {
                        _currentSinWaveVertical = Mathf.Sin(projWaveform.TimeAlive * VerticalSinWaveFrequency) * VerticalSinWaveScale;
                    }

                    gameObject.transform.position += gameObject.transform.up * _currentSinWaveVertical;
                    break;

                case ProjectileMoverType.Bounce:
                    // The only change here is the forward step; the upward Velocity for each hop
                    // is set on the Projectile in OnCollisionStayAlive.
                    gameObject.transform.position += gameObject.transform.forward * Speed * Time.deltaTime;
                    break;

                case ProjectileMoverType.FollowSurface:
                    var projFollowSurface = GetComponent<Projectile>();
                    if (projFollowSurface == null)
                    {
                        return;
                    }

                    // Tentative next position; the ray below is cast from here, and the value may
                    // be replaced by a snapped surface point.
                    var pos = gameObject.transform.position + gameObject.transform.forward * Speed * Time.deltaTime;

                    RaycastHit hit;
                    if (UnityEngine.Physics.Raycast(pos, -gameObject.transform.up, out hit, RayLength))
                    {
                        bool wasAirborne = Airborne;
                        // Compares the bottom of the projectile at its current position, not at
                        // pos, with the hit point. With y 2, half height 0.5 and hit y 1, the
                        // bottom is at 1.5, so it is still airborne.
                        Airborne = (gameObject.transform.position - gameObject.transform.up * _halfHeight).y > hit.point.y;
                        // Ground-contact particles are refreshed only on a change of state, and
                        // the contact sound plays only on landing.
                        if (wasAirborne != Airborne)
                        {
                            projFollowSurface.UpdateGroundContactParticles();
                            if(!Airborne)
                                EffectUtil.PlayEffect(this, _contactSound, true);
                        }

                        if (!Airborne)
                        {
                            // Snaps to the surface and then lifts by half the height along the
                            // possibly rotated up axis, so the bottom rests on the hit point; the
                            // Projectile's velocity is cleared while grounded.
                            pos = hit.point;
                            if (AlignToSurfaceNormal)
                            {
                                // Crossing right with the normal gives a forward direction along
                                // the surface; the rotation turns at most 90 degrees per second
                                // toward it.
                                var cross = Vector3.Cross(gameObject.transform.right, hit.normal);
                                gameObject.transform.rotation = Quaternion.RotateTowards(gameObject.transform.rotation, Quaternion.LookRotation(cross, hit.normal), 90 * Time.deltaTime);
                            }
                            if(_halfHeight > 0)
                            {
                                pos += gameObject.transform.up * _halfHeight;
                            }

                            projFollowSurface.Velocity = Vector3.zero;
                        }
                    } else if(projFollowSurface.UseGravity)
                    {
                        Airborne = true;
                    }
                    gameObject.transform.position = pos;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only the Bounce mode reacts to this event; every other mode ignores it.
        /// </summary>
        void OnCollisionStayAlive(Projectile.CollisionStayAliveEvent e)
        {
            switch (MoverType)
            {
                case ProjectileMoverType.Bounce:
                {
                    if (Time.time > _lastTimeBounceSoundPlayed + _bounceSoundCooldown)
                    {
                        EffectUtil.PlayEffect(this, _contactSound, true);
                        _lastTimeBounceSoundPlayed = Time.time;
                    }

                    // With BounceHeight 3.5 and variance 0 the height is exactly 3.5.
                    float bounceHeight = BounceHeight + Random.Range(0f, BounceHeightVariance);
                    if (MaintainAbsoluteHeight)
                    {
                        // The apex is stored on the first contact, or reset whenever a contact
                        // happens above it. For example, a contact at y 0 with height 3.5 stores
                        // 3.5, and a later contact at y -1 gives a bounce of 4.5, returning to the
                        // same apex.
                        if (!_absoluteYSet || transform.position.y > _absoluteY)
                        {
                            _absoluteY = transform.position.y + bounceHeight;
                            _absoluteYSet = true;
                        }

                        bounceHeight = _absoluteY - transform.position.y;
                    }

                    var projectile = GetComponent<Projectile>();
                    if (projectile != null)
                    {
                        // Replaces the whole velocity with a purely vertical launch from the
                        // height and gravity magnitude, zeroing any horizontal velocity; forward
                        // travel comes from Update.
                        projectile.Velocity = new Vector3(0, Ballistics.CalculateVerticalSpeed(bounceHeight, -UnityEngine.Physics.gravity.y), 0);
                    }

                    if (BounceContactEffect)
                    {
                        // The contact effect is instantiated directly rather than taken from the
                        // pool.
                        Instantiate(BounceContactEffect, gameObject.transform.position, gameObject.transform.rotation);
                    }
                    break;
                }
            }
        }
    }

}
