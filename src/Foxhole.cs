/*
 * Moves the player into a hole and then loads another scene, warps them to a linked transform, or
 * just lets them go; it also plays the reverse exit when a checkpoint says the player arrives at
 * this hole. Collisions (through CheckForEnter) and the jump and burrow events (through
 * OnEntryAttempted) all lead to DoEnter, which sets CurrentAction to Enter and takes control.
 * Update then runs UpdateEnter each frame until OnEnterFinished picks the destination. On the exit
 * side, Start decides whether to call DoExit, which pins the player at Position and starts
 * DoExitRoutine; that routine runs UpdateExit each frame until it sets CurrentAction back to None.
 * CurrentAction, _startTime, _startPosition and the static _lastFoxholeResettableId are shared
 * between these paths, and the last of these is shared across every FoxHole instance.
 */
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Gameplay.Context;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity;
using Playful.Unity.Audio;
using Playful.Unity.Config;
using Playful.SuperLucky._Old.Checkpoint;
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;
using Playful.Unity.Events;
using Playful.Unity.Debug;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.WorldMap;

public class FoxHole : PlayerControlOverride
{
    /// <summary>
    /// DoExit refuses to start unless the state is None, and DoEnter also requires None. Enter and
    /// Exit mark the sequences that drive the player. Destroying covers the wait in
    /// DoDestroySequence.
    /// </summary>
    public enum FoxHoleAction
    {
        None,
        Enter,
        Exit,
        Destroying
    }

    /// <summary>
    /// CheckForEnter uses this as a grace period measured from _startTime, which Start sets. For
    /// example, a player touching the hole 0.1 s after Start is ignored until OnCollisionStay
    /// retries after 0.2 s.
    /// </summary>
    public const float MinimumLifeDurationBeforePlayerCanEnter = 0.2f;
    /// <summary>
    /// Used only by falling foxholes in DoExitRoutine: the player stays hidden until this many
    /// seconds after _startTime, and an active cutscene keeps pushing that start forward.
    /// </summary>
    public const float MinimumDurationSinceStartBeforeFoxholeExit = 1;

    [Header("Camera")]
    [SerializeField] private FlatScreenCameraSettings _destinationFlatScreenCameraSettings;

    public float FadeOutDuration = 0.35f;
    public float FadeInDuration = 0.35f;
    public string CloseEffect = "Foxhole_Close_Effect";
    /// <summary>
    /// UpdateExit waits this long after the exit's _startTime, then fires the ClosedAnimator
    /// "Close" trigger and CloseEffect. It does this once, guarded by _hasTriggeredExitEffects.
    /// </summary>
    public float ExitEffectDelay = 0.5f;
    [Tooltip("Called when we enter a foxhole and begin transitioning to new scene.  Used to turn down sound volumes as we transition.")]
    public string SceneEnterEffect = "Foxhole_Scene_Enter";
    [Tooltip("Called when we exit a foxhole and enter an inside scene.  Used to setup sounds for foxhole/underground scenes.")]
    public string SceneEnterInsideEffect = "Foxhole_Scene_Enter_Inside";
    public string TransportEnterEffect = "FoxholeTransport_Enter";
    public string TransportExitEffect = "FoxholeTransport_Exit";
    /// <summary>
    /// When ExitPlayerAnimation matches this name (case is ignored), DoExitRoutine marks the
    /// player's visual controller as initialized.
    /// </summary>
    private const string _dangleExit = "FoxholeHangingExit";

    [Header("Animations")]
    public string EnterPlayerAnimation;
    public string EnterFinishAnimation;
    public string ExitPlayerAnimation;
    /// <summary>
    /// The self-enter trigger fires in DoEnter, the reset in OnEnterFinished and the exit in
    /// DoExitRoutine. Each is skipped when the name is empty or Animator is null.
    /// </summary>
    public string SelfEnterAnimation, SelfEnterResetAnimation, SelfExitAnimation;
    public Animator Animator, ClosedAnimator;
    /// <summary>
    /// Start shows exactly one of these two objects, based on CanBeEntered (falling foxholes
    /// excepted). DoExit forces the closed object to show.
    /// </summary>
    public GameObject OpenObject, ClosedObject;
    public GameObject[] ToDisableIfClosed;

    [Tooltip("Plays when Enter is triggered (Note: Springboard is actually an Enter")]
    public string EnterEffect;

    [Tooltip("If we transition to falling (bool), this is the effect the player will make after they exit and hit the ground.")]
    public string ExitLandEffect;
    public string ExitStartEffect;

    /// <summary>
    /// This can be cleared in three places: by Start when no destination is set, by DoEnter when
    /// CloseUponEntering is on, and by UpdateExit after an exit unless _reentryAllowed is set.
    /// </summary>
    public bool CanBeEntered = true;
    /// <summary>
    /// UpdateEnter lerps with t = elapsed / EnterMoveDuration. With 1 s and 0.5 s elapsed, the
    /// player is halfway to Position. Zero or negative gives t = 1, which snaps the player there.
    /// </summary>
    public float EnterMoveDuration = 1;
    public Transform PositionOverride;
    public string TargetLevel;
    /// <summary>
    /// After the scene load is requested, this is passed through UniqueTag.ConfigureTag into
    /// CheckpointManager.ExitOverride.
    /// </summary>
    public string TargetAnchorID = null;
    public bool ReturnToHubInstead;
    public Transform TargetTransform;
    /// <summary>
    /// For jump-only foxholes, this is added to _jumpOffset every entry frame. At 10 units/s
    /// upward, the player rises about 5 units over 0.5 s on top of the lerp.
    /// </summary>
    public Vector3 JumpVelocity = Vector3.up * 10;
    /// <summary>
    /// This is compared as a squared distance, so a radius of 2 means a squared distance under 4
    /// for OnEntryAttempted, and at most 4 for IsPlayerNear.
    /// </summary>
    public float MaximumTriggerRadius = 2;

    /// <summary>
    /// When set, ResetGroundPosition raycasts straight down from Position and tells the player that
    /// the hit point is its last ground contact.
    /// </summary>
    public bool OverrideGroundPosition;

    /// <summary>
    /// This controls the global fade in DoWarp, the camera flag passed to Warp, and the camera warp
    /// after a ground trace.
    /// </summary>
    [SerializeField] private bool _shouldWarpCamera = true;
    [SerializeField] private float _cameraTransitionSpeed = 5f;

    /// <summary>
    /// When false, UpdateExit sends the exit event at the top of every call while the exit runs,
    /// not just once.
    /// </summary>
    [SerializeField] [Tooltip("If false, trigger is sent immediately instead of waiting for player control to resume.")] private bool _waitForPlayerUnlock = true;

    /// <summary>
    /// Start forces this to false for enter-only foxholes and for skippable foxholes, so they never
    /// run the exit.
    /// </summary>
    [SerializeField] [Tooltip("Whether or not we're allowed to play the exit routine from here")] private bool _canPlayExit = true;

    public string DestroyEffect = string.Empty;

    /// <summary>
    /// DoDestroySequence waits this many seconds before DestroyEffect plays. Zero or negative skips
    /// the wait.
    /// </summary>
    public float TimeBeforeDestruction = 0.5f;

    /// <summary>
    /// A falling foxhole plays its exit on a scene-start checkpoint, hides the player briefly and
    /// forces the default state while the player is held. It then sets the landing effect. Start
    /// leaves its open and closed objects alone.
    /// </summary>
    public bool TransitionsToFalling;
    /// <summary>
    /// Jump-only foxholes are entered only through OnPlayerJump. CheckForEnter ignores them, their
    /// landing target is invalid, and entry adds a camera position lock.
    /// </summary>
    public bool OnlyTriggersOnJump;

    [SerializeField] private bool _onlyTriggersOnBurrow;

    [SerializeField] private bool _reentryAllowed;
    /// <summary>
    /// DoEnter persists the closed state through a Resettable and checkpoint reset info, and Start
    /// restores it on later loads.
    /// </summary>
    public bool CloseUponEntering;
    
    /// <summary>
    /// OnEnterFinished sends this after whichever destination branch runs. Start replaces it for
    /// one specific scene path.
    /// </summary>
    [SerializeField]
    [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
    private string _eventToSendAfterEnter = null;

    [SerializeField] 
    [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
    private string _eventToSendAfterExit = null;

    /// <summary>
    /// DoExit uses this to flip the player's 2D movement mode at the exit position.
    /// </summary>
    [SerializeField] private bool _toggle2DInput = false;

    /// <summary>
    /// Start creates this unless dive entry is prevented, and Update recomputes whether it is valid
    /// each frame.
    /// </summary>
    private LandingTarget _landingTarget = null;
    private readonly Vector3 _landingTargetOffset = new Vector3(0f, 0.25f, 0);
    private readonly Vector3 _landingTargetDimensions = new Vector3(0.6f, 0.2f, 0.6f);
    /// <summary>
    /// Start reads this. When the hole is closed on load, its button and the component are
    /// disabled.
    /// </summary>
    private ContextInteractor _contextInteractor = null;

    public bool DestroyOnExit;

    /// <summary>
    /// DoEnter zeroes this, and only jump-only entries grow it.
    /// </summary>
    private Vector3 _jumpOffset;
    /// <summary>
    /// UpdateExit holds the player for at least 1.9 s after DoExit, even if the player's animator
    /// has already left its transitioning state.
    /// </summary>
    private float _exitBegunTime;
    private const float _minTimeFromExitSequenceBeginToReturnControl = 1.9f;

    /// <summary>
    /// All placement, range checks and warps use this point. It is the override transform when one
    /// is set, otherwise the hole's own transform.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            if (PositionOverride != null)
            {
                return PositionOverride.position;
            }
            else
            {
                return transform.position;
            }
        }
    }

    public FoxHoleAction CurrentAction { get; set; }

    /// <summary>
    /// Static, so it is shared by every foxhole. It holds the Resettable ID of the last foxhole
    /// that closed on entry, or an empty string. In skippable scenes, entering any foxhole reopens
    /// that one.
    /// </summary>
    private static string _lastFoxholeResettableId = null;

    private Vector3 _startPosition;
    /// <summary>
    /// This is reset by Start, DoEnter and DoExitRoutine. CheckIfPlayerIsTransitioning reports true
    /// for 0.75 s after it, and the dive entry also waits that long.
    /// </summary>
    private float _startTime;
    private const float _enterDelay = 0.75f;
    private float _spawnTime;
    private bool _started;
    private bool _hasTriggeredExitEffects;

    /// <summary>
    /// DoEnter sets this to face horizontally from the player's start toward Position, and
    /// UpdateEnter applies it every frame.
    /// </summary>
    private Quaternion _targetRotation;
    private Vector3 _groundTracePosition;

    /// <summary>
    /// Compares the current internal level name against a fixed list. It feeds IsSkippableFoxole.
    /// </summary>
    private bool IsSkippableScene()
    {
        switch (GameScenesInterface.InternalLevelName)
        {
            case "GI_SecureTheTalent_FX01":
            case "GI_SunburnMaze_FX02":
            case "VV_GarlicKing_FX01":
            case "HC_Spelunking_FX03":
            case "SP_Carnival_FX01":
                return true; 
            default:
                return false;
        }
    }

    /// <summary>
    /// Consulted by DoExitRoutine, which clears the exit event and deactivates the object once the
    /// exit ends.
    /// </summary>
    private bool IsAProblematicExitFoxhole()
    {
        switch (GameScenesInterface.InternalLevelName)
        {
            case "GI_SunburnMaze_01":
                // The purpose of this is to NOT use the breaker logic on these fox holes, as they start on hubs but also end on hubs.
                return !CanBeEntered && !TrinketRewardManager.HasCollected(CollectionStatusType.HiddenClover);
            default:
                return false;
        }
    }

    /// <summary>
    /// In that one level, enterable foxholes never play an exit, because Start clears _canPlayExit.
    /// </summary>
    private bool ShouldOnlyEverBeEntered()
    {
        switch (GameScenesInterface.InternalLevelName)
        {
            case "GI_SunburnMaze_01":
                return CanBeEntered;
            default:
                return false;
        }
    }

    /// <summary>
    /// True when the scene is on the skippable list and this hole leads to the level the checkpoint
    /// currently belongs to.
    /// </summary>
    private bool IsSkippableFoxole()
    {
        return IsSkippableScene() && TargetLevel == CheckpointManager.ActiveLevelName;
    }

    /// <summary>
    /// Returns true for the first 0.75 s after _startTime no matter what. After that it checks
    /// whether base layer 0 has the "Transitioning" tag. A missing player, visual controller or
    /// animator gives false, which ends the holding phase of both enter and exit.
    /// </summary>
    private bool CheckIfPlayerIsTransitioning()
    {
        // Prevents race conditions w/checkpoint loading.
        if (Time.time < _startTime + _enterDelay)
        {
            return true;
        }

        var player = PlayerController.Instance;

        if (player == null)
        {
            return false;
        }

        var visual = player.VisualController;

        if (visual == null)
        {
            return false;
        }

        var animator = visual.Animator;

        if (animator == null)
        {
            return false;
        }

        return animator.GetCurrentAnimatorStateInfo(0).IsTag("Transitioning");
    }

    /// <summary>
    /// Returns false and does nothing when the name is empty or any link from the player to its
    /// animator is missing. It returns true only after the trigger is set.
    /// </summary>
    private bool TryAnimationTrigger(string animTrigger)
    {
        if (string.IsNullOrEmpty(animTrigger))
        {
            return false;
        }
        var player = PlayerController.Instance;
        
        if (player == null)
        {
            return false;
        }

        var visual = player.VisualController;

        if (visual == null)
        {
            return false;
        }
        
        var animator = visual.Animator;

        if (animator == null)
        {
            return false;
        }

        animator.SetTrigger(animTrigger);

        return true;
    }

    /// <summary>
    /// Does the same as TryAnimationTrigger but waits frame by frame for each link to appear, so an
    /// exit started before the player's visuals exist still gets its trigger. An empty name ends it
    /// at once.
    /// </summary>
    private IEnumerator TryAnimationTriggerRoutine(string animTrigger)
    {
        if (string.IsNullOrEmpty(animTrigger))
        {
            yield break;
        }
        
        var player = PlayerController.Instance;

        while (player == null)
        {
            player = PlayerController.Instance;
            yield return null;
        }
        
        var visual = player.VisualController;

        while (visual == null)
        {
            visual = player.VisualController;
            yield return null;
        }

        var animator = visual.Animator;

        while (animator == null)
        {
            animator = visual.Animator;
            yield return null;
        }

        animator.SetTrigger(animTrigger);
    }
    
    /// <summary>
    /// A squared threshold of 0.1 means a distance under about 0.316 units. The hole's own
    /// transform is checked first, then PositionOverride.
    /// </summary>
    private bool PointIsCloseToTransformOrHangPosition(Vector3 point, float closeSquareDistance = 0.1f)
    {
        if ((point - transform.position).sqrMagnitude < closeSquareDistance)
        {
            return true;
        }
        else if (PositionOverride != null)
        {
            return (point - PositionOverride.position).sqrMagnitude < closeSquareDistance;
        }

        return false;
    }

    /// <summary>
    /// Start registers this for every jump attempt, but it acts only on jump-only foxholes.
    /// </summary>
    private void OnPlayerJump(PlayerControllerAttemptingJumpEvent e)
    {
        if (!OnlyTriggersOnJump)
            return;

        OnEntryAttempted(e);
    }

    /// <summary>
    /// Burrow entries skip the radius check by passing the burrow context flag.
    /// </summary>
    private void OnBurrow(PlayerControllerAttemptingBurrowEvent e)
    {
        if (!_onlyTriggersOnBurrow)
            return;

        OnEntryAttempted(e, isWithinBurrowContext: true);
    }

    /// <summary>
    /// Once the range check passes, the event is cancelled so the player's own jump or burrow does
    /// not happen. This holds even when DoEnter returns early because an action is already running.
    /// </summary>
    private void OnEntryAttempted(PlayerControllerEvent e, bool isWithinBurrowContext = false)
    {
        if (!CanBeEntered)
            return;

        // In time trials, a foxhole carrying a TimeTrialFlag can be entered only when that flag is
        // the current one.
        if (Game.ActiveMode is TimeTrialModeController && GetComponent<TimeTrialFlag>() != null && TimeTrialFlag.Current != null && TimeTrialFlag.Current.transform != transform)
            return;
        
        if ((e.Controller.transform.position - Position).sqrMagnitude < MaximumTriggerRadius * MaximumTriggerRadius 
            || isWithinBurrowContext)
        {
            DoEnter();
            e.Cancel();
            if (OnlyTriggersOnJump)
                CameraManager.Instance.TrackingTarget.AddPositionLock(this);
        }
    }

    /// <summary>
    /// A foxhole has a destination when it has a target level, a target transform, or the
    /// hub-return flag.
    /// </summary>
    private bool HasDestination()
    {
        return !string.IsNullOrEmpty(TargetLevel) || TargetTransform != null || ReturnToHubInstead;
    }

    private IEnumerator Start()
    {
        // These overrides run first so that the exit decision below already sees them.
        if (ShouldOnlyEverBeEntered())
        {
            _canPlayExit = false;
        }
        
        if (IsSkippableFoxole())
        {
            CloseUponEntering = false;
            _reentryAllowed = true;
            _canPlayExit = false;
        }
        
        // _startTime here opens both the 0.2 s entry grace and the 0.75 s transitioning window.
        _started = true;
        _startTime = Time.time;

        _contextInteractor = GetComponent<ContextInteractor>();
        // Context dive entry applies only when the interactor targets this object, uses the Burrow
        // type, and the hole is burrow-only.
        if (_contextInteractor != null && _contextInteractor._contextInteractionObject != null &&
            _contextInteractor._contextInteractionObject.Equals(gameObject) &&
            _contextInteractor.InteractionType == ContextInteractor.ContextInteractionType.Burrow &&
            _onlyTriggersOnBurrow)
            _canDiveEnterThroughContext = true;

        // If the player starts inside the radius, the near latch blocks collision entry until
        // Update sees them leave.
        if (IsPlayerNear())
        {
            _wasPlayerNear = true;
        }

        if (CanBeEntered && !HasDestination())
        {
            CanBeEntered = false;

            DebugPlayful.LogErrorFormat("Foxhole [{0}] does not have an destination set, but is marked as can be entered.", gameObject.name);
        }

        if (!TransitionsToFalling)
        {
            if (ClosedObject != null)
            {
                ClosedObject.SetActive(!CanBeEntered);
            }

            if (OpenObject != null)
            {
                OpenObject.SetActive(CanBeEntered);
            }
        }

        Events.RegisterEventHandler<PlayerControllerAttemptingJumpEvent>(OnPlayerJump);

        Events.RegisterEventHandler<PlayerControllerAttemptingBurrowEvent>(OnBurrow);

        // For one named path in one scene, dive entry is disabled and the enter event is swapped.
        if (SceneManager.GetActiveScene().name.Contains("GI_PiratesAbound") && string.Compare(SceneUtility.GetTransformPath(gameObject), _pathToPreventDiveEntry, StringComparison.OrdinalIgnoreCase) == 0)
        {
            _preventDiveEntry = true;
            _eventToSendAfterEnter = CinemachineCameraZone.PiratesPriorityHackTrigger;
        }
        if (!_preventDiveEntry)
        {
            _landingTarget = this.EnsureComponent<LandingTarget>();
            _landingTarget.Shape = LandingTarget.LandingShape.Box;
            _landingTarget.LandingOffset = _landingTargetOffset;
            _landingTarget.LandingSize = _landingTargetDimensions;
        }

        // The loop ends as soon as either a player exists or the checkpoint has an active level
        // name.
        while (PlayerController.Instance == null && string.IsNullOrEmpty(CheckpointManager.ActiveLevelName))
        {
            yield return null;
        }
        
        bool shouldDoExit = false;

        // An exit plays for a falling foxhole on a scene-start checkpoint, or when the stored exit
        // position lies within 0.1 squared units of this hole.
        if (_canPlayExit)
        {
            if (TransitionsToFalling && CheckpointManager.IsCheckpointStartOfScene)
            {
                shouldDoExit = true;
            }
            else if (CheckpointManager.TryGetExitPosition(out var exitPosition) && PointIsCloseToTransformOrHangPosition(exitPosition))
            {
                shouldDoExit = true;
            }
        }

        if (shouldDoExit)
        {
            ResetGroundPosition();
            TakeControl();
            DoExit();
        }
        else
        {
            // A hole that cannot be entered, does not fall, and is not playing an exit has no use
            // here, so it deactivates itself.
            if (!CanBeEntered && !TransitionsToFalling)
            {
                gameObject.SetActive(false);
            }
        }

        // If the checkpoint already marks this hole's Resettable as set, the hole is shown closed:
        // the closed animator gets "Action", the extra objects and the context interactor are
        // disabled, and entry stays off.
        if (CloseUponEntering)
        {
            var resettable = this.EnsureComponent<Resettable>();

            if (resettable != null)
            {
                bool alreadySet = false;

                CheckpointManager.TryGetResetInfo(resettable, out alreadySet);

                if (alreadySet)
                {
                    CanBeEntered = false;

                    if (ClosedObject != null)
                    {
                        ClosedObject.SetActive(!CanBeEntered);

                        if (ClosedAnimator != null)
                        {
                            ClosedAnimator.SetTrigger("Action");
                        }
                    }

                    if (OpenObject != null)
                    {
                        OpenObject.SetActive(CanBeEntered);
                    }

                    if (ToDisableIfClosed != null)
                    {
                        for (int i = 0; i < ToDisableIfClosed.Length; ++i)
                        {
                            var currentObj = ToDisableIfClosed[i];

                            if (currentObj == null)
                            {
                                continue;
                            }

                            currentObj.SetActive(false);
                        }
                    }

                    if (_contextInteractor != null)
                    {
                        _contextInteractor.enabled = false;
                        _contextInteractor.DisableButton();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A near latch, set by Start, DoEnter and DoExit. It stops collision entry until the player
    /// has left the radius, so a player who has just exited cannot be pulled straight back in.
    /// </summary>
    private bool _wasPlayerNear;
    /// <summary>
    /// Captured in DoEnter. It selects the dive branch of UpdateEnter.
    /// </summary>
    private bool _wasBurrowDiving;
    /// <summary>
    /// Makes the dive setup in UpdateEnter happen only once per entry. OnEnterFinished clears it.
    /// </summary>
    private bool _begunDiveEntry = false;
    private bool _preventDiveEntry = false;

    /// <summary>
    /// This keeps the landing target valid even when CanBeEntered is false.
    /// </summary>
    private bool _canDiveEnterThroughContext = false;
    private const string _pathToPreventDiveEntry = "_Scene/SECRET_AREA_A_BACKGROUND/BurrowTeleportPair (2)/FoxholeA";

    /// <summary>
    /// The latch is set before the guards, so even an ignored attempt blocks collision entry until
    /// the player leaves.
    /// </summary>
    public void DoEnter()
    {
        _wasPlayerNear = true;
        if (CurrentAction != FoxHoleAction.None || IsControllingPlayer)
        {
            return;
        }
        
        var player = PlayerController.Instance;
        if (player == null)
        {
            return;
        }

        // Burrow dives post four audio events here instead of relying on the player's enter
        // animation.
        _wasBurrowDiving = player.IsBurrowDiving;
        if (_wasBurrowDiving)
        {
            PlayfulAudio.PostEvent("foxhole_enter_dig");
            PlayfulAudio.PostEvent("Foxhole_Enter");
            PlayfulAudio.PostEvent("Foxhole_Teleport_Enter_Door");
            PlayfulAudio.PostEvent("UI_Foxhole_Enter");
        }

        // The achievement is unlocked on every entry, passing its enum value as a number string.
        var achieveProvider = TypeRegistry.Resolve<IAchievementHandler>();
        achieveProvider.UnlockAchievement(((int) Achievement.ThisIsNotTheCarDealer).ToString());

        _jumpOffset.Set(0, 0, 0);

        if (Animator != null && !string.IsNullOrEmpty(SelfEnterAnimation))
        {
            Animator.SetTrigger(SelfEnterAnimation);
        }

        player.StopCrouching();
        player.VisualController.DrawBehindDisabler.AddLock(this);

        if (player.PickupController != null)
        {
            player.PickupController.DropAndDelayNextPickupTime();
        }

        CurrentAction = FoxHoleAction.Enter;
        TakeControl();
        // Burrow dives skip the player enter animation, unless the foxhole is jump-only.
        if (!_wasBurrowDiving || OnlyTriggersOnJump)
        {
            TryAnimationTrigger(EnterPlayerAnimation);
        }

        // These are the start point and start time of the entry lerp. Resetting _startTime also
        // reopens the 0.75 s transitioning window.
        _startPosition = PlayerController.Instance.transform.position;
        _startTime = Time.time;

        Vector3 relPos = Position - _startPosition;
        relPos.y = 0;
        _targetRotation = Quaternion.LookRotation(relPos);

        EffectUtil.PlayEffectAt(this, EnterEffect, player.transform.position);
        
        // The effect follows the same priority as OnEnterFinished: a scene load wins over a
        // transform warp.
        if (!string.IsNullOrEmpty(TargetLevel) || ReturnToHubInstead)
        {
            EffectUtil.PlayEffect(this, SceneEnterEffect);
        }
        else if (TargetTransform != null)
        {
            EffectUtil.PlayEffect(this, TransportEnterEffect);
        }

        if (Game.ActiveMode is TimeTrialModeController)
        {
            var timeTrialFlag = GetComponent<TimeTrialFlag>();
            if (timeTrialFlag != null)
            {
                timeTrialFlag.TriggerCollect();
            }
        }

        // In skippable scenes, the hole closed by the previous entry is reopened through its reset
        // info.
        if (IsSkippableFoxole() && !string.IsNullOrEmpty(_lastFoxholeResettableId))
        {
            CheckpointManager.SetResetInfo(_lastFoxholeResettableId, false);
        }

        // The ID recorded here lets a later skippable entry reopen this hole. An empty string
        // means there is nothing to reopen.
        if (CloseUponEntering)
        {
            CanBeEntered = false;

            var res = this.EnsureComponent<Resettable>();

            if (res != null)
            {
                _lastFoxholeResettableId = res.ID;
                CheckpointManager.SetResetInfo(res, true);
            }
            else
            {
                _lastFoxholeResettableId = string.Empty;
            }
        }
        else
        {
            _lastFoxholeResettableId = string.Empty;
        }
    }

    /// <summary>
    /// This runs straight through in the frame it starts. It fades, ends this entry, warps the
    /// player, and either chains the destination foxhole's DoExit or plays EnterFinishAnimation. It
    /// then updates the camera and releases the fade. Control is released before the destination's
    /// DoExit takes it.
    /// </summary>
    private IEnumerator DoWarp()
    {
        if (_shouldWarpCamera)
        {
            GlobalFadeController.RequestFadeOut(this);
        }

        PlayerController player = PlayerController.Instance;
        CurrentAction = FoxHoleAction.None;
        ReleaseControl();

        PlayerController.Instance.Warp(TargetTransform.position, _shouldWarpCamera);

        var foxHole = TargetTransform.GetComponent<FoxHole>();
        if (foxHole != null)
        {
            foxHole.DoExit();
            EffectUtil.PlayEffect(foxHole, foxHole.TransportExitEffect);
        }
        else
        {
            TryAnimationTrigger(EnterFinishAnimation);
        }

        if (_shouldWarpCamera)
        {
            if (_destinationFlatScreenCameraSettings != null && !GameConfiguration.InVrCameraMode())
            {
                CameraManager.Instance.GetFlatScreenCamera().ChangeFlatScreenCameraSettings(_destinationFlatScreenCameraSettings);
            }

            CameraMotor.WarpToTrack();
            GlobalFadeController.ReleaseFadeOutFireAndForget(this);
        }

        yield return null;
    }

    /// <summary>
    /// The raycast has no length limit. On a miss, the player's current position is stored instead
    /// of a ground point.
    /// </summary>
    public void ResetGroundPosition()
    {
        if (!OverrideGroundPosition)
        {
            return;
        }

        PlayerController player = PlayerController.Instance;
        if (player == null)
        {
            return;
        }

        RaycastHit hit;
        if (Physics.Raycast(Position, Vector3.down, out hit))
        {
            _groundTracePosition = hit.point;
            player.OverrideLastGroundContactPosition(hit.point);

            if (_shouldWarpCamera)
            {
                CameraMotor.Instance.Warp(true);
            }
        }
        else
        {
            _groundTracePosition = player.transform.position;
        }
    }

    /// <summary>
    /// Gives the foxhole respawn event only after a life-lost load of a falling foxhole. Otherwise
    /// it returns an empty string, which replaces any earlier override value.
    /// </summary>
    private string GetRespawnEvent()
    {
        var IsRespawning = (GameHook.Instance.LastLoadType == GameHook.LoadType.LifeLost);

        if (IsRespawning && TransitionsToFalling)
            return "Lucky_Respawn_Foxhole";

        return string.Empty;
    }

    private IEnumerator DoExitRoutine()
    {
        // Runs the exit: the optional hidden wait for falling foxholes, the facing, triggers and
        // effects, then one UpdateExit call per frame while CurrentAction is Exit.
        PlayerController player = PlayerController.Instance;

        if (TransitionsToFalling)
        {
            player.VisualController.AddVisualHideLock(this);

            while (Time.time < _startTime + MinimumDurationSinceStartBeforeFoxholeExit)
            {
                if (CutsceneSequence.HasActiveCutscene)
                {
                    _startTime = Time.time;                    
                }

                yield return null;
            }

            player.VisualController.RemoveVisualHideLock(this);
        }

        // The player faces world back before the exit animation starts. UpdateExit then turns them
        // toward the camera.
        player.transform.rotation = Quaternion.LookRotation(Vector3.back);

        if (Animator != null && !string.IsNullOrEmpty(SelfExitAnimation))
        {
            Animator.SetTrigger(SelfExitAnimation);
        }

        StartCoroutine(TryAnimationTriggerRoutine(ExitPlayerAnimation));

        if (String.Compare(ExitPlayerAnimation, _dangleExit, StringComparison.OrdinalIgnoreCase) == 0)
            PlayerController.Instance.VisualController.IsInitialized = true;

        // These values restart for the exit, and _startTime is the base for ExitEffectDelay and
        // the transitioning window.
        _startPosition = PlayerController.Instance.transform.position;
        _startTime = Time.time;
        _hasTriggeredExitEffects = false;
        EffectUtil.PlayEffect(this, ExitStartEffect);

        EffectUtil.PlayEffect(this, SceneEnterInsideEffect);
        
        bool ohHeckGottaDisableMyself = IsAProblematicExitFoxhole();

        if (ohHeckGottaDisableMyself)
        {
            _eventToSendAfterExit = string.Empty;
        }

        // UpdateExit sets CurrentAction to None when it releases the player, and that ends this
        // loop.
        while (CurrentAction == FoxHoleAction.Exit)
        {
            UpdateExit();
            yield return null;
        }

        if (ohHeckGottaDisableMyself)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called from Start, and also by another foxhole's DoWarp when that foxhole targets this one.
    /// It refuses to run unless CurrentAction is None.
    /// </summary>
    public void DoExit()
    {
        if (CurrentAction != FoxHoleAction.None)
        {
            return;
        }

        PlayerController.OverrideRespawnEvent = GetRespawnEvent();

        _wasPlayerNear = true;

        if (OpenObject != null)
        {
            OpenObject.SetActive(false);
        }

        if (ClosedObject != null)
        {
            ClosedObject.SetActive(true);
        }

        if (ClosedAnimator != null)
        {
            ClosedAnimator.SetTrigger("Reset");
        }

        // The object must be active before StartCoroutine below, because Unity cannot start a
        // coroutine on an inactive GameObject.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        CurrentAction = FoxHoleAction.Exit;
        ResetGroundPosition();
        TakeControl();

        // Together with the 1.9 s minimum, this sets how long UpdateExit keeps the player pinned.
        _exitBegunTime = Time.time;

        PlayerController player = PlayerController.Instance;
        player.Warp(Position, _shouldWarpCamera);

        // Both locks are removed by UpdateExit when it releases the player.
        player.AddPositionLock(this);
        PlayerController.Instance.VisualController.DrawBehindDisabler.AddLock(this);

        // A player already in 2D movement has its temporary locks cleared. Otherwise a lock is
        // added at the exit point.
        if (_toggle2DInput)
        {
            if (player.Use2DMovement())
                player.ClearTemporary2DMovementLocks();
            else
                player.AddTemporary2DMovementLock(this, Position);
        }

        StartCoroutine(DoExitRoutine());
    }

    /// <summary>
    /// Picks one of three outcomes. With a target level or the hub flag, it records the checkpoint
    /// and loads a scene. With a TargetTransform, it runs DoWarp. With neither, it only drops the
    /// locks.
    /// </summary>
    private void OnEnterFinished()
    {
        CurrentAction = FoxHoleAction.None;
        _begunDiveEntry = false;
        var warpToAnotherScene = false;

        if (!string.IsNullOrEmpty(TargetLevel) || ReturnToHubInstead)
        {
            // Storing the exit position is what later lets Start, on a return load, find this hole
            // and play its exit.
            CheckpointManager.SetExitPosition(Position);
            CheckpointManager.MarkCheckpoint(Position, true, false, false);

            PlayerController.OverrideRespawnEvent = GetRespawnEvent();

            if (OnlyTriggersOnJump)
                GameConfiguration.Instance.SendLevelEnd("FoxHole Exit");
            else
                GameConfiguration.Instance.SendLevelEnd("FoxHole Enter");

            var target = TargetLevel;
            if (ReturnToHubInstead)
            {
                // The load target falls back to the first hub. If a region hub is found, the
                // load uses that hub's scene instead.
                target = "Chapter01_Hub_Skyworld";
                var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();

                if (worldMapManager != null)
                {
                    var hubLevelInfo = worldMapManager.GetCurrentRegionHubLevelInfo();

                    if (hubLevelInfo != null)
                    {
                        target = hubLevelInfo.Scene;
                    }
                }
            }
            else if (target.Contains("{0}"))
            {
                // For example, a target of "Level_{0}" with the configured suffix "B" loads
                // "Level_B".
                target = string.Format(target, GameScenesInterface.GetConfiguredSceneSuffix(GameScenesInterface.PersistentLevelName));
            }

            // A DoorInfo makes the hub doors manager record this door and forces a Start load.
            // Without one, hub targets load as hub transitions.
            var dest = GetComponent<DoorInfo>();
            if (dest != null)
            {
                if(HubDoorsManager.Instance != null)
                    HubDoorsManager.Instance.SetLastDoor(gameObject);
                warpToAnotherScene = true;
                GameHook.Instance.LoadScene(target, GameHook.LoadType.Start);
            }
            else
            {
                warpToAnotherScene = true;
                GameHook.Instance.LoadScene(target, GameConfiguration.IsHubScene(target) ? 
                                                        GameHook.LoadType.HubTransition : 
                                                        GameHook.LoadType.Start);
            }

            CheckpointManager.ExitOverride = UniqueTag.ConfigureTag(TargetAnchorID);
        }
        else if (TargetTransform != null)
        {
            StartCoroutine(DoWarp());

            PlayerController.Instance.RemovePositionLock(this);
            PlayerController.Instance.VisualController.DrawBehindDisabler.RemoveLock(this);
        }
        else
        {
            PlayerController.Instance.RemovePositionLock(this);
            PlayerController.Instance.VisualController.DrawBehindDisabler.RemoveLock(this);
        }

        // The hide lock from a dive entry stays on only when another scene is loading.
        if (!warpToAnotherScene)
        {
            PlayerController.Instance.VisualController.RemoveVisualHideLock(this);
        }

        if (Animator != null && !string.IsNullOrEmpty(SelfEnterResetAnimation))
        {
            Animator.SetTrigger(SelfEnterResetAnimation);
        }

        if (GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.SideScrolling)
        {
            CameraManager.Instance.GetFlatScreenCamera().ResetLeadOffset(false);
            // In side-scrolling levels the camera moves to TargetTransform when one is set.
            if (TargetTransform != null)
                CameraTrackingTargetPositioner.Instance.SmoothMoveTo(TargetTransform.position, _cameraTransitionSpeed, true);
        }
        // The enter event is sent whichever destination branch ran.
        if (!string.IsNullOrEmpty(_eventToSendAfterEnter))
            SharedTrigger.Send(this, _eventToSendAfterEnter, gameObject, ClockworkTriggerType.Manual);
    }

    /// <summary>
    /// The check uses squared distance, and a player exactly on the radius still counts as near.
    /// </summary>
    private bool IsPlayerNear()
    {
        PlayerController player = PlayerController.Instance;
        if (player == null)
        {
            return false;
        }

        if ((player.transform.position - Position).sqrMagnitude > MaximumTriggerRadius * MaximumTriggerRadius)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Every gate must pass: the hole is enterable, it is not jump-only or burrow-only, the near
    /// latch is clear, the 0.2 s grace has passed, and the time trial flag matches. Only then does
    /// proximity trigger DoEnter.
    /// </summary>
    private void CheckForEnter()
    {
        if (!CanBeEntered)
        {
            return;
        }
        
        // Jump-triggered or Burrow-triggered foxholes are handled by the trigger events OnPlayerJump and OnBurrow.
        if (OnlyTriggersOnJump || _onlyTriggersOnBurrow)
        {
            return;
        }

        if (_wasPlayerNear)
        {
            return;
        }

        if (_started && Time.time < _startTime + MinimumLifeDurationBeforePlayerCanEnter)
        {
            return;
        }

        if (Game.ActiveMode is TimeTrialModeController && GetComponent<TimeTrialFlag>() != null && TimeTrialFlag.Current != null && TimeTrialFlag.Current.transform != transform)
            return;

        if (IsPlayerNear())
        {
            DoEnter();
        }
    }

    /// <summary>
    /// Only colliders tagged "Player" count. Stay events retry each frame, so contact that began
    /// during the grace period can still lead to an entry.
    /// </summary>
    private void HandleCollision(Collision collision)
    {
        var c = collision.collider;

        if (c.CompareTag("Player"))
        {
            CheckForEnter();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        HandleCollision(collision);
    }

    private void OnCollisionStay(Collision collision)
    {
        HandleCollision(collision);
    }

    /// <summary>
    /// Uses three branches. A non-diving player who is still transitioning is lerped into the hole.
    /// A dive entry hides and locks the player once, then finishes after 0.75 s. Anything else
    /// finishes at once.
    /// </summary>
    private void UpdateEnter()
    {
        PlayerController player = PlayerController.Instance;

        if (!player.IsBurrowDiving && CheckIfPlayerIsTransitioning())
        {
            player.AddPositionLock(this);
            // With EnterMoveDuration 1 and 0.25 s elapsed, t is 0.25. Lerp clamps t above 1, but
            // _jumpOffset keeps growing.
            float t = EnterMoveDuration > 0 ? (Time.time - _startTime) / EnterMoveDuration : 1;

            if (OnlyTriggersOnJump)
                _jumpOffset += JumpVelocity * Time.deltaTime;

            player.transform.position = Vector3.Lerp(_startPosition, Position, t) + _jumpOffset;
            player.transform.rotation = _targetRotation;
            player.ClearVelocity();
        }
        else if (_wasBurrowDiving)
        {
            if (!_begunDiveEntry)
            {
                player.VisualController.AddVisualHideLock(this);
                player.AddPositionLock(this);
                // When an Animator is assigned, it needs a "DoorSpin01" state for dive entries.
                if (Animator != null)
                    Animator.Play("DoorSpin01", 0, 0);
                EffectUtil.PlayEffectAt(this, CloseEffect, Position);
                _begunDiveEntry = true;
            }
            // Counts more than 0.75 s from DoEnter's _startTime.
            if(Time.time - _startTime >  _enterDelay)
                OnEnterFinished();
        }
        else
        {
            OnEnterFinished();
        }
    }

    private void UpdateExit()
    {
        // This needs to happen asap!
        if (!string.IsNullOrEmpty(_eventToSendAfterExit) && !_waitForPlayerUnlock)
            SharedTrigger.Send(this, _eventToSendAfterExit, gameObject, ClockworkTriggerType.Manual);

        PlayerController player = PlayerController.Instance;

        // These close effects play once per exit, after ExitEffectDelay.
        if (!_hasTriggeredExitEffects && Time.time > _startTime + ExitEffectDelay)
        {
            _hasTriggeredExitEffects = true;

            if (ClosedAnimator != null)
            {
                ClosedAnimator.SetTrigger("Close");
            }
            EffectUtil.PlayEffectAt(this, CloseEffect, Position);
        }

        // The player is held while the animator is transitioning or within 1.9 s of DoExit. For
        // example, if the animation ends at 1.2 s, the player is still held until 1.9 s.
        if (CheckIfPlayerIsTransitioning() || Time.time < _exitBegunTime + _minTimeFromExitSequenceBeginToReturnControl)
        {
            Vector3 lookDelta;

            // The player turns to face the camera in the horizontal plane, or faces world back
            // when there is no main camera.
            var mainCamera = UnityEngine.Camera.main;

            if (mainCamera != null)
            {
                lookDelta = mainCamera.transform.position - Position;
                lookDelta.y = 0; // rotate in plane.
            }
            else
            {
                lookDelta = Vector3.back;
            }


            player.transform.SetPositionAndRotation(Position, Quaternion.LookRotation(lookDelta));
            player.VisualController.SetLookForward(player.transform.forward);
            player.ClearVelocity();
            if (TransitionsToFalling)
            {
                player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            }
        }
        else
        {
            if (Game.ActiveMode is TimeTrialModeController)
            {
                var timeTrialFlag = GetComponent<TimeTrialFlag>();
                if (timeTrialFlag != null)
                {
                    timeTrialFlag.TriggerCollect();
                }
            }
            // Setting None here ends the DoExitRoutine loop, and the locks taken by DoExit are
            // released.
            CurrentAction = FoxHoleAction.None;
            ReleaseControl();
            player.RemovePositionLock(this);
            player.VisualController.DrawBehindDisabler.RemoveLock(this);

            if (TransitionsToFalling)
            {
                var visualController = player.VisualController;
                
                if (visualController != null)
                {
                    visualController.NextLandEffect = ExitLandEffect;
                }
            }

            // Unless re-entry is allowed, the hole closes for good after one exit.
            if (!_reentryAllowed)
            {
                CanBeEntered = false;
            }

            // A non-falling hole that has just become unenterable runs the destroy sequence too,
            // as does any hole with DestroyOnExit.
            if (DestroyOnExit || (!TransitionsToFalling && !CanBeEntered))
            {
                StartCoroutine(DoDestroySequence());
            }

            if (GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.SideScrolling)
            {
                // This cancels any smooth camera move that a side-scrolling entry began.
                CameraTrackingTargetPositioner.Instance.CancelSmoothMove();
            }
            
            // In the deferred case, the exit event is sent once, at the moment the player is
            // released.
            if (!string.IsNullOrEmpty(_eventToSendAfterExit) && _waitForPlayerUnlock)
                SharedTrigger.Send(this, _eventToSendAfterExit, gameObject, ClockworkTriggerType.Manual);
        }
    }

	/// <summary>
	/// Holds CurrentAction at Destroying for TimeBeforeDestruction, which blocks DoEnter and
	/// DoExit. It then plays DestroyEffect at the transform and returns to None.
	/// </summary>
	private IEnumerator DoDestroySequence()
	{
        CurrentAction = FoxHoleAction.Destroying;

		if (TimeBeforeDestruction > 0)
		{
			yield return new WaitForSeconds(TimeBeforeDestruction);
		}

		if (!string.IsNullOrEmpty(DestroyEffect))
		{
			Effect.Play(DestroyEffect, null, transform.position, false, false);
		}

		CurrentAction = FoxHoleAction.None;
	}

    /// <summary>
    /// The landing target is valid for holes that are not jump-only and are either enterable or
    /// allow context dives. The near latch clears only while idle. Entry advances only while this
    /// component controls the player, and exits are driven by DoExitRoutine instead.
    /// </summary>
    private void Update()
    {
        if (_landingTarget != null)
            _landingTarget.IsValid = !OnlyTriggersOnJump && (CanBeEntered || _canDiveEnterThroughContext);

        if (CurrentAction == FoxHoleAction.None)
        {
            if (_wasPlayerNear && !IsPlayerNear())
            {
                _wasPlayerNear = false;
            }

            return;
        }

        if (!IsControllingPlayer)
        {
            return;
        }

        if (CurrentAction == FoxHoleAction.Enter)
        {
            UpdateEnter();
        }
    }

    public bool PreventDiveEntry { get { return _preventDiveEntry; } }

    /// <summary>
    /// In the editor, draws a cyan line to the destination foxhole's Position, or to the raw target
    /// transform when it has no FoxHole.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (TargetTransform != null)
        {
            Gizmos.color = Color.cyan;
            var dest = TargetTransform.GetComponent<FoxHole>();
            Vector3 destPos;
            if (dest != null)
            {
                destPos = dest.Position;
            }
            else
            {
                destPos = TargetTransform.position;
            }
            Gizmos.DrawLine(Position, destPos);
        }
    }
}
