/*
 * Runs the balloon flight minigame: once started, it locks the player into the balloon's basket,
 * drives a BalloonDashMotor from input each frame, and handles death on damage. BeginMiniGame
 * starts the camera and player setup coroutines and resumes any MinigameManager found in the
 * scene; with _beginOnStart it runs from Awake. Damage calls Die, which either ends the minigame
 * as a win near the end of the timer or starts a level reload. Collisions are forwarded to the
 * object hit as CollisionInteractionEvents.
 */
using System.Collections;
using Playful.Events;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Motors;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Minigames.BalloonDash
{
    [RequireComponent(typeof(BalloonDashMotor))]
    public partial class BalloonDashController : PlayerControlOverride
    {
        [SerializeField] private CameraZone _balloonCameraZone;

        // flags
        private bool _miniGameActive;
        /// <summary>
        /// Set as soon as player setup begins. While it is true, Update keeps overwriting the
        /// player's last ground contact with the player's current position.
        /// </summary>
        private bool _luckyLockedToBasket;

        // references
        private BalloonDashMotor _motor;

        // config
        [Tooltip("The transform that lucky snaps to during flight")]
        [SerializeField] private Transform _basketLuckyTransform;
        [Tooltip("Where this balloon flight ends")]
        [SerializeField] private DisembarkZone _disembarkZone;
        /// <summary>
        /// Found in BeginMiniGame and left null when no MinigameManager exists, so every use checks
        /// for null.
        /// </summary>
        private MinigameManager _timer;
        private float _movementDelayAfterSpawn = 2.0f;//The time in seconds after the minigame starts before the player can start controlling the wind. This is to prevent the player from losing immediately upon landing in the minigame.
        /// <summary>
        /// Cleared on the first death so Die runs only once. After that, Update stops reading input
        /// but still applies the motor.
        /// </summary>
        private bool _isAlive = true;
        [SerializeField] private string _deathVisualEffect = "Bomb_Explosion";
        [SerializeField] private string _deathAudioEffect = "Lucky_Death";
        [SerializeField] private string _respawnAudioEffect = "Lucky_Respawn";
        [Tooltip("Begin balloon flight as soon as scene loads")]
        [SerializeField] private bool _beginOnStart = true;

        private void Awake()
        {
            _motor = GetComponent<BalloonDashMotor>();

            // subscribe to events
            Events.RegisterEventHandler<DamageInteractionEvent>(OnDamageInteraction);

            if (_beginOnStart)
            {
                BeginMiniGame();
            }
        }

        public void BeginMiniGame()
        {
            StartCoroutine(SetupCameraMotor());
            StartCoroutine(SetupPlayerController());

            _timer = (MinigameManager)FindObjectOfType(typeof(MinigameManager));
            if (_timer != null)
            {
                _timer.Resume();
            }
        }

        public void EndMiniGame()
        {
            StartCoroutine(EndBalloonDashTransition());
        }

        // override from super class PlayerControlOverride
        public override void OnDamageInteraction(DamageInteractionEvent e)
        {
            Die();
        }

        private void Die()
        {
            if (!_isAlive)
            {
                return;//this prevents making multiple death sounds when hit.
            }

            _isAlive = false;

            PlayfulAudio.PostEvent(_deathAudioEffect);
            EffectUtil.PlayEffect(this, _deathVisualEffect);

            if(_timer != null)
            {
                _timer.Pause();
                // The timer is already paused here. A hit in the last ten seconds ends the
                // minigame and returns before the level reload below.
                if(_timer.TimeRemaining < 10f)
                {
                    _timer.EndMinigame(MinigameManager.MinigameEndResult.Win);//hitting the obstacle at the end of the minigame is acceptable as a win.
                    return;
                }
            }

            StartCoroutine(ReloadLevel());
        }

        private void OnCollisionEnter(Collision collision)
        {
            CollisionInteractionEvent collisionInteractionEvent = new CollisionInteractionEvent(this, collision, transform.position);

            collision.transform.SendEvent(collisionInteractionEvent);
        }

        /// <summary>
        /// Sets the lock flag first; Update starts overriding the ground contact once
        /// PlayerController.Instance exists.
        /// </summary>
        private IEnumerator SetupPlayerController()
        {
            _luckyLockedToBasket = true;

            // The player may not exist yet when the minigame begins from Awake, so setup waits one
            // frame at a time for it and then for its spawn to finish.
            while (PlayerController.Instance == null)
            {
                yield return null;
            }

            while (!PlayerController.Instance.HasFinishedSpawning)
            {
                yield return null;
            }

            PlayerController player = PlayerController.Instance;

            if (CheckpointManager.HasCheckpoint)
            {
                // The checkpoint position is used only when it was saved in the persistent level
                // and the active mode is not a RedCoinModeController.
                if (CheckpointManager.CheckpointScene == GameScenesInterface.PersistentLevelName && Game.ActiveMode as RedCoinModeController == null)
                {
                    PlayerController.Instance.Warp(CheckpointManager.CheckpointPosition, true);
                }
            }

            // The balloon is moved under the player, so its XZ follows the player's world position
            // (the spawn or the checkpoint warp) while keeping its own height.
            transform.position = new Vector3(player.transform.position.x, transform.position.y, player.transform.position.z);

            // The player is snapped to the basket point and registered as a position lock by this
            // controller.
            player.transform.position = _basketLuckyTransform.position;
            player.AddPositionLock(this);

            player.VisualController.UseExternalLookDirection = true;
            player.SetXZVelocity(Vector3.zero);
            player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            TakeControl();

            // Gravity is turned off so the rigidbody does not fall while it is held in the basket.
            player.GetComponent<Rigidbody>().useGravity = false;

            // Scale and rotation are matched to the basket before parenting, and the zero
            // localPosition then puts the player exactly on the basket point.
            player.transform.localScale = _basketLuckyTransform.lossyScale;
            player.transform.rotation = _basketLuckyTransform.rotation;

            player.transform.parent = _basketLuckyTransform;
            player.transform.localPosition = Vector3.zero;
            player.VisualController.SetLookDirection(player.transform.forward);
            player.MovementEnabled = false;
        }

        private void Update()
        {
            if (_miniGameActive)
            {
                if (_isAlive)
                {
                    // Input is read only while alive, but ApplyMotor runs whatever the value of
                    // _isAlive.
                    _motor.EvaluateInput();
                }

                _motor.ApplyMotor();
            }

            if (_luckyLockedToBasket && PlayerController.Instance != null)
            {
                PlayerController player = PlayerController.Instance;
                player.OverrideLastGroundContactPosition(player.transform.position);
            }
        }
    }
}
