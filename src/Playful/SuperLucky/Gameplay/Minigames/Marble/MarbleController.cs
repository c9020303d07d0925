/*
 * Drives a physics marble that takes over from the player object during this minigame. Start grabs
 * the Rigidbody and PlayerController, waits one frame, then disables the player controller, its
 * visual controller and any GroundCollisionTracker, and turns gravity on. Each frame Update shifts
 * the flat-screen camera by the board's balance value and handles falling below the level's death
 * height. FixedUpdate adds extra gravity only while a short ray finds ground below. NotifyLaunch,
 * called by sockets and on damage, suspends that extra gravity for a cooldown.
 */
using System.Collections;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Platforms;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Minigames.Marble
{
    public class MarbleController : Element
    {
        [SerializeField] private GroundCollisionTracker _groundTracker;

        [SerializeField] private float _radius = 0.5f;
        
        private Rigidbody _body;

        private PlayerController _player;

        /// <summary>
        /// Seconds after NotifyLaunch during which FixedUpdate skips the ground check, so the
        /// on-board gravity can't pull a launch back down; 0.5 by default.
        /// </summary>
        [SerializeField] private float _gravityCooldownAfterLaunch = 0.5f;
        private bool _isOnGround;
        
        [SerializeField, Tooltip("Added gravity when the marble is on the board. Generally, the added gravity makes the marble more controllable.")]
        private float _gravityOnBoardModifier = 3.0f;
        private GravityModifier _gravityModifier;
        private SphereCollider _sphereCollider;
        
        /// <summary>
        /// Also true when no PlayerController was found in Start, so later code touches _player
        /// only after this check.
        /// </summary>
        public bool IsDead => _player == null || _player.IsDead;
        public Rigidbody Body => _body;
        public float Radius => _radius;
        
        private BallPlayerBoard _board;
        
        private float _cameraBalanceX;

        private float _nextGravityCheck;
        public bool GetIsValid()
        {
            return !IsDead && Body != null;
        }

        /// <summary>
        /// Zeroes the extra gravity and delays the next ground check; e.g. launched at 10 s with
        /// the default 0.5 s cooldown, FixedUpdate resumes setting gravity at 10.5 s.
        /// </summary>
        public void NotifyLaunch()
        {
            _nextGravityCheck = Time.time + _gravityCooldownAfterLaunch;
            if (_gravityModifier != null)
            {
                _gravityModifier.Modifier = 0;
            }
        }

        private void Awake()
        {
            _gravityModifier = gameObject.EnsureComponent<GravityModifier>();
            _sphereCollider = gameObject.GetComponent<SphereCollider>();
            _isOnGround = true;
        }

        private void CheckOnGround()
        {
            RaycastHit hit;
            // The ray starts at the marble's centre and reaches 0.1 past the collider radius, e.g.
            // 0.6 for a radius of 0.5, so only ground just beneath counts; this reads the
            // SphereCollider's radius, not _radius, and needs that collider on this object.
            float testDist = 0.1f + _sphereCollider.radius;
            _isOnGround = UnityEngine.Physics.Raycast(transform.position, Vector3.down, out hit, testDist);
        }

        private void CheckCameraBalance()
        {
            // The board is looked up once and cached; while none exists the search repeats on
            // every call.
            if (_board == null)
            {
                _board = FindObjectOfType<BallPlayerBoard>();
            }
            
            if (_board != null)
            {
                _cameraBalanceX = _board.GetCameraBalanceForMarblePosition(transform.position);
            }
        }

        private void OnHealthChanged(TookDamageEvent e)
        {
            // NotifyLaunch comes first so board gravity doesn't cut short the 5 units/s upward
            // kick that follows.
            NotifyLaunch();
            Body.AddForce(Vector3.up * 5.0f, ForceMode.VelocityChange);
            DefaultDamageFeedback();
        }

        private void DefaultDamageFeedback()
        {
            // Fallback of 2 seconds when the player's health can't be read.
            float invulnerabilityTime = 2.0f;

            if (PlayerController.Instance != null && 
                PlayerController.Instance.Health != null)
            {
                invulnerabilityTime = PlayerController.Instance.Health.InvulnerableTimeAfterDamage;
            }
                
            TemporaryLayerToggle.ApplyToObject(
                gameObject,
                LayerMask.NameToLayer("PlayerPhased"),
                invulnerabilityTime,
                1 << LayerMask.NameToLayer("Player"));

            GameObject effect = EffectUtil.PlayEffectAt(gameObject.transform,
                "Player/DamageTaken",
                transform.position + new Vector3(0f, 1f, 0f),
                true, true);
            PlayfulAudio.PostEventAt("Vox_Hurt", transform.position);
            effect.AddComponent<UnscaledTimeParticleSystem>();
                
            StartCoroutine(FreezeForDuration(0.4f));
        }
        
        /// <summary>
        /// Waits in real time, so the hurt pose ends on schedule whatever the time scale. It
        /// returns at once, with no camera shake either, when there is no player or visual
        /// controller.
        /// </summary>
        private IEnumerator FreezeForDuration( float duration )
        {
            if (PlayerController.Instance == null ||
                PlayerController.Instance.VisualController == null)
            {
                yield break;
            }
            
            if (PlayerController.Instance.AllowCameraShake)
            {
                CameraManager.Instance.SetCameraShake();
            }
            
            PlayerController.Instance.VisualController.Hurt();
            yield return new WaitForSecondsRealtime( duration );
                
            PlayerController.Instance.VisualController.UnHurt(true);
        }

        private void Update()
        {
            // Blinking is updated before the early returns, so it keeps running while dead,
            // respawning or faded.
            if (PlayerController.Instance != null && 
                PlayerController.Instance.VisualController != null)
            {
                PlayerController.Instance.VisualController.UpdateBlink();
            }
            
            // IsDead covers a missing _player, so the respawn flag read here never dereferences
            // null.
            if (IsDead || _player.IsDoingFallRespawnSequence)
            {
                return;
            }

            // While the screen is fading, velocity is cleared every frame so the marble holds
            // still.
            if (GlobalFadeController.IsPartiallyFadedOut)
            {
                if (_body != null)
                {
                    _body.velocity = Vector3.zero;
                }

                return;
            }

            if (_groundTracker != null)
            {
                _groundTracker.UpdateContactPoints();
            }

            if (CameraManager.Instance != null)
            {
                FramingCamera flatCam = CameraManager.Instance.GetFlatScreenCamera();
                if (flatCam != null)
                {
                    CheckCameraBalance();
                    flatCam.AdditionalPositionOffset = new Vector3(_cameraBalanceX, 0, 0);
                }

            }

            // With 1 health or less the player is killed; otherwise, e.g. with 3, a fall respawn
            // to the last spawn position starts. The guard above skips this while
            // IsDoingFallRespawnSequence is true.
            if (transform.position.y < GameConfiguration.Instance.ActiveLevelSettings.DeathY)
            {
                if (_player.Health.CurrentHealth <= 1)
                {
                    _player.Kill(DamageType.BottomlessPit, DeathType.Fall);
                }
                else
                {
                    StartCoroutine(_player.FallRespawnSequence(_player.LastSpawnPosition));
                }
            }
        }

        /// <summary>
        /// As a coroutine, everything before the yield runs before the first Update. The player,
        /// visual controller and tracker are disabled only a frame later.
        /// </summary>
        private IEnumerator Start()
        {
            Events.RegisterEventHandler<TookDamageEvent>(OnHealthChanged);
            _body = GetComponent<Rigidbody>();
            _player = GetComponent<PlayerController>();
            
            yield return null;

            if (_player != null)
            {
                _player.enabled = false;
                PlayerVisualController visualController = _player.VisualController;
                if (visualController != null)
                {
                    visualController.enabled = false;
                }
            }

            GlobalInputManager.LoadBindings();

            GroundCollisionTracker groundTracker = GetComponent<GroundCollisionTracker>();
            if (groundTracker != null)
            {
                groundTracker.enabled = false;
            }

            if (_body != null)
            {
                _body.useGravity = true;
            }
        }

        private void TryCollisionForBoard(Collision collision)
        {
            // The search includes parents, so a hit on any child collider of the board counts.
            BallPlayerBoard ballPlayerBoard = collision.collider.GetComponentInParent<BallPlayerBoard>();
            if (ballPlayerBoard != null)
            {
                // Parenting makes the marble move with the board and marks it as attached, which
                // OnCollisionEnter checks.
                transform.parent = ballPlayerBoard.transform;
                ballPlayerBoard.SetMarble(this);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (transform.parent != null)
            {
                return;
            }
            
            TryCollisionForBoard(collision);
        }

        private void FixedUpdate()
        {
            // During the launch cooldown the modifier keeps the 0 set by NotifyLaunch.
            if (Time.time < _nextGravityCheck)
            {
                return;
            }
            
            CheckOnGround();
            if (_gravityModifier != null)
            {
                // On ground the board gravity applies (3 by default); in the air it is removed.
                if (_isOnGround)
                {
                    _gravityModifier.Modifier = _gravityOnBoardModifier;
                }
                else
                {
                    _gravityModifier.Modifier = 0;
                }
            }
        }
    }
}
