/*
 * Ends a level or moves to another scene when the player enters this trigger, as long as the
 * active game mode allows continuing. The entry starts the LoadLevel coroutine, which takes
 * control of the player through a control override and turns off input. It then launches the
 * player toward LaunchAnchor, or pushes them sideways if they are airborne. FixedUpdate keeps
 * adjusting the player's velocity while that override holds. Completion loads at once, while other
 * levels wait through a character animation and two delays, and DoLockCheck, run repeatedly from
 * Start, keeps the optional interactable in step with the mode.
 */
using System;
using System.Collections;
using System.Linq;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Audio;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using TMPro;
using UnityEngine;

public class TriggerLoadLevel : MonoBehaviour {

    #region CONSTANTS

    /// <summary>
    /// When LoadLevelNamed equals this exact string, CheckpointManager.PreviousLevel is loaded
    /// instead of a scene with that name.
    /// </summary>
    public const string PreviousLevelVariable = "$previouslevel";

    public const float LaunchSpeed = 6;

    #endregion

    #region INSPECTOR DATA

    public bool LoadCostumeInstead;
    public string LoadLevelNamed = string.Empty;
    public string TriggerCharacterAnimation = string.Empty;
    /// <summary>
    /// These delays are seconds passed to WaitForSeconds on the non-completion path; with the
    /// defaults and an animation set, LoadScene runs 2 + 1 + 2 = 5 s after the player enters.
    /// </summary>
    public float CharacterAnimationTime = 2;
    public float LevelLoadDelay = 2;
    public float CloseDelay = 1;
    /// <summary>
    /// When true, FixedUpdate only cancels falling below LaunchAnchor, and a position lock is added
    /// before loading. When false, horizontal and target velocity are zeroed on every physics step.
    /// </summary>
    public bool MovePlayer = true;
    /// <summary>
    /// When true, the victory path runs, and LoadLevelNamed, the delays and the close animation are
    /// not used.
    /// </summary>
    public bool IsLevelCompletion = true;
    public bool JumpsPlayer = true;
    public TextMeshPro Text;
    public Transform LevelExitAnchor;
    public Transform LaunchAnchor;
    public string TriggerEffect;
    public Animator Animator;
    public string CloseTrigger = "Reset";
    public string CloseCompleteSound = "Door_Stone_Lg_Stop";
    public GameObject ObjectToEnableAfterCloseComplete;
    public GenericAnimEffectInteractable AnimEffectInteractable;
    #endregion

    #region PRIVATE VARIABLES

    private bool _triggered;
    private bool _movingPlayer;
    private Vector3 _targetVelocity;

    #endregion

    #region PUBLIC API

    /// <summary>
    /// Nothing in this class calls this. It turns on the optional object and plays
    /// CloseCompleteSound at this trigger's position.
    /// </summary>
    public void OnCloseComplete() {
        if(ObjectToEnableAfterCloseComplete != null) {
            ObjectToEnableAfterCloseComplete.SetActive(true);
        }

        PlayfulAudio.PostEventAt(CloseCompleteSound, transform.position);
    }

    #endregion

    #region PRIVATE METHODS

    private void FixedUpdate() {

        // Re-applies the in-air push set up by LoadLevel on each physics step.
        if(_movingPlayer) {
            PlayerController.Instance.SetXZVelocity(_targetVelocity);
        }

        var player = PlayerController.Instance;
        // IsControlledBy returns true only after LoadLevel has added this as a control override.
        if(player != null && player.IsControlledBy(this)) {

            if(MovePlayer) {
                // When the player is below the anchor's height and moving down, vertical velocity
                // is zeroed, which holds the player from dropping further.
                if(player.transform.position.y < LaunchAnchor.position.y && player.Velocity.y < 0) {
                    var velocity = player.Velocity;
                    velocity.y = 0;
                    player.Velocity = velocity;
                }
            } else {
                var velocity = player.Velocity;
                velocity.x = velocity.z = 0;
                player.Velocity = velocity;
                player.SetTargetVelocity(Vector3.zero);
            }
        }

    }

    /// <summary>
    /// Turns the interactable on only while the active mode allows continuing; with no active mode
    /// or no interactable, its state is left as it is.
    /// </summary>
    private void DoLockCheck() {

        if(AnimEffectInteractable != null && Game.ActiveMode != null) {
            AnimEffectInteractable.enabled = Game.ActiveMode.CanContinueToNextLevel();
        }

    }

    private IEnumerator LoadLevel(GameObject triggeringGameObject) {

        EffectUtil.PlayEffect(this, TriggerEffect);

        //Notify the game that the scene is complete.
        Game.NotifySceneComplete();

        //Freeze targeting
        CameraMotor.FreezeTargetPosition(10);

        var player = PlayerController.Instance;
        if(player != null) {
            if(player.PickupController != null) {
                player.PickupController.DropAndDelayNextPickupTime();
            }

            player.AddControlOverride(this);

            player.Input.InputEnabled = false;

            // The new anchor is placed opposite this trigger's forward direction; for example, a
            // trigger at the origin facing +Z gets an anchor at (0,0,-4).
            if(LaunchAnchor == null) {
                
                var anchor = new GameObject("_LaunchAnchor");
                anchor.transform.position = transform.position - (transform.forward * 4);

                LaunchAnchor = anchor.transform;
            }

            // Horizontal velocity is cleared before either branch, so earlier running speed does
            // not add to the launch.
            player.SetXZVelocity(Vector3.zero);

            if(JumpsPlayer) {
                // When grounded or on a slope, one computed velocity toward the anchor is used
                // both as the target XZ velocity and as the forced jump. Other move states get
                // neither branch.
                if(player.MoveState == PlayerMoveState.Grounded || player.MoveState == PlayerMoveState.OnSlope) {
                    var point = LaunchAnchor.position;

                    var velocity = HelperFunctions.CalculateLaunchVelocity(player, point, true);

                    player.SetTargetXZVelocity(velocity);
                    player.ForceJumpWithVelocity(velocity, PlayerJumpType.ForcedJump);
                } else if(player.MoveState == PlayerMoveState.InAir) {
                    //just start moving the player
                    _movingPlayer = true;
                    // The direction runs from the trigger to the anchor, not from the player; it
                    // is flattened and scaled by LaunchSpeed, so an anchor at (0,0,-4) with the
                    // trigger at the origin gives (0,0,-6).
                    _targetVelocity = LaunchAnchor.transform.position - transform.position;
                    _targetVelocity.y = 0;
                    _targetVelocity.Normalize();
                    _targetVelocity *= LaunchSpeed;

                    player.SetTargetXZVelocity(_targetVelocity);

                    player.SetXZVelocity(_targetVelocity);
                }
            }
        }

        LevelInfo activeLevelInfo = CheckpointManager.GetActiveLevelInfo();

        // A set reloadLevelAtEnd flag reloads the level; otherwise a persistent level name
        // containing LuckyHall loads the metamap, and anything else loads the score screen. The
        // coroutine ends at once either way.
        if(IsLevelCompletion) {
            GameConfiguration.Instance.SendLevelEnd("Victory");
            if(ConfigUtility.IsBoolSet("reloadLevelAtEnd")) {
                GameHook.Instance.LoadScene(CheckpointManager.ActiveLevelName, GameHook.LoadType.Reload);
            } else if(GameScenesInterface.PersistentLevelName.Contains("LuckyHall")) {
                GameHook.Instance.LoadMetamap();
            } else {
                GameHook.Instance.LoadScoreScreen();
            }
            yield break;
        } else {
            GameConfiguration.Instance.SendLevelEnd("Trigger Load Level");
            string actualLevel;
            if(LoadLevelNamed == PreviousLevelVariable) {
                //load previous
                actualLevel = CheckpointManager.PreviousLevel;
            } else {
                actualLevel = LoadLevelNamed;
            }
             
            // A null or empty name, including an empty PreviousLevel, logs an error and loads
            // nothing.
            if(string.IsNullOrEmpty(actualLevel)) {
                DebugPlayful.LogError("Empty level name on TriggerLoadLevel!");
            } else {

                // The exit position is stored before any waiting and falls back to the player's
                // current position.
                Vector3 position = LevelExitAnchor != null ? LevelExitAnchor.position : PlayerController.Instance.transform.position;

                CheckpointManager.SetExitPosition(position);

                if(!string.IsNullOrEmpty(TriggerCharacterAnimation)) {
                    // The wait happens whenever an animation name is set, even if no visual
                    // controller is found on the triggering object.
                    var visualController = HelperFunctions.FindComponent<PlayerVisualController>(triggeringGameObject);
                    if(visualController != null) {
                        visualController.Events.SendEvent(new TriggerAnimationEvent(TriggerCharacterAnimation));
                    }

                    yield return new WaitForSeconds(CharacterAnimationTime);
                }

                var playerCollider = player.Collider;
                if(playerCollider != null && JumpsPlayer) {
                    playerCollider.enabled = false;
                }

                yield return new WaitForSeconds(CloseDelay);

                // The door closes after CloseDelay, and the position lock that follows holds the
                // player through LevelLoadDelay.
                if(Animator != null && !string.IsNullOrEmpty(CloseTrigger)) {
                    Animator.SetTrigger(CloseTrigger);
                }

                if(MovePlayer) {
                    player.AddPositionLock(this);
                }

                yield return new WaitForSeconds(LevelLoadDelay);

                //play this effect.
                EffectUtil.PlayEffect(this, "Level_Transition");

                GameHook.Instance.LoadScene(actualLevel, GameHook.LoadType.Progress);
            }
        }
        yield return null;
    }

    private void OnTriggerEnter(Collider collider) {
        if(_triggered) {
            return;
        }

        if(collider.CompareTag("Player")) {
            // _triggered is set only when continuing is allowed, so a blocked entry can succeed on
            // a later entry; a missing active mode always allows it.
            if(Game.ActiveMode == null || Game.ActiveMode.CanContinueToNextLevel()) {
                _triggered = true;
                StartCoroutine(LoadLevel(PlayerController.Instance.gameObject));
            }
        }
    }

    private void Start() {

        DelayedWork.AddRepeated(new DelayedWorkAction(this, DoLockCheck), 10);

    }

    #endregion


}
