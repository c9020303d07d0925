/*
 * Decides each frame whether, and where, the player's head should look, based on speed and
 * animator state tags, and hands the choice to the base class through LookTarget. Targets are
 * tried in priority order: a forced target, a dialogue target, the camera during LookAtCamera
 * states, the nearest point of interest polled on an interval, and the camera when the player
 * faces it. Starting or ending a look flips animator bools through OnBeginLookingAtThing and
 * OnEndLookingAtThing. In AimLook states the LookAt, LookHorz and LookVert parameters are driven
 * toward the target and eased back when it is lost. A static lock, whose callback copies its state
 * into DisableMainCameraInteract, keeps camera-type targets from being chosen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Utilities;

public class PlayerHeadLookController : LookAtTarget
{
    /// <summary>
    /// Compared in squared form against the player's local velocity: with 2.0, any velocity whose
    /// squared length reaches 4 turns head look off.
    /// </summary>
    public float MaxSpeedToHeadLook = 2.0f;
    public Transform ForcedLookTarget = null;
    public Transform ForcedDialogueLookTarget = null;

    public Transform HeadTransformForward = null;

    public float MaximumCameraLookAngle = 30.0f;
    public float HeadLookReleaseDuration = 0.35f;
    public float HeadLookAttractDamping = 0.1f;
    public float HeadLookReleaseDamping = 0.25f;
    /// <summary>
    /// Seconds between searches for the nearest point of interest; between searches the current
    /// target is kept.
    /// </summary>
    public float TargetCheckInterval = 0.5f;
    public float LookAtCameraRotationSpeed = 35.0f;

    public string LookingAtShinyAnimBool;
    public string LookingAtEnemyAnimBool;
    public string LookingAtCameraAnimBool;
    public string LookingAtUICameraAnimBool = "poiUICamera";
    public string LookingAtNPCAnimBool;
    public string LookingAtBossAnimBool;

    public float InteractDelay = 6.0f;
    public float InteractProximity = 4.0f;

    /// <summary>
    /// Layers 1 up to AnimLayers minus 1 are checked for a NoHeadLook tag, while layer 0 is read
    /// separately for the look tags.
    /// </summary>
    public int AnimLayers = 3;

    private PlayerController _player;
    private PlayerVisualController _playerVisualController;
    private bool _targetIsCamera;

    private float _lastInteract;
    private float _nextCheck;
    private float _headLookRelease;

    private PointOfInterestType _lastPointOfInterest = PointOfInterestType.Default;

    /// <summary>
    /// Shared scratch list, cleared before each use in ForceLookAtDialogueTarget.
    /// </summary>
    static List<Transform> _transformGrabList = new List<Transform>();

    private enum HeadLookType
    {
        None,
        HeadLook,
        AimLook,
    }

    private HeadLookType _lastLookType = HeadLookType.None;
    private HeadLookType _currentLookType = HeadLookType.None;

    public bool InteractWithCamera { private get; set; }

    public static bool DisableMainCameraInteract { get; private set; }
    /// <summary>
    /// The callback copies the lock's state into DisableMainCameraInteract, which Update reads to
    /// skip camera targets.
    /// </summary>
    private static ExistenceLock _disableMainCameraInteractLock = new ExistenceLock(OnDisableMainCameraStateChanged);
    static void OnDisableMainCameraStateChanged(bool state)
    {
        DisableMainCameraInteract = state;
    }

    public static void AddDisableMainCameraLock(UnityEngine.Object obj)
    {
        _disableMainCameraInteractLock.AddLock(obj);
    }

    /// <summary>
    /// Sets or clears the dialogue target, which Update uses only while a dialogue is playing and
    /// the player is grounded.
    /// </summary>
    public static void ForceLookAtDialogueTarget(GameObject root)
    {
        if (PlayerController.Instance == null)
            return;
        var playerHead = PlayerController.Instance.GetComponent<PlayerHeadLookController>();
        if (playerHead == null)
            return;

        if (root == null)
        {
            playerHead.ForcedDialogueLookTarget = null;
            return;
        }

        // A point of interest under root takes priority over any bone.
        var poi = root.GetComponentInChildren<PointOfInterest>();
        if (poi != null)
        {
            playerHead.ForcedDialogueLookTarget = poi.transform;
        }
        else
        {
            playerHead.ForcedDialogueLookTarget = null;
            var selfAnimator = root.GetComponentInChildren<Animator>();
            if (selfAnimator != null)
            {
                _transformGrabList.Clear();
                selfAnimator.GetComponentsInChildren<Transform>(_transformGrabList);
                // A head bone ends the search, while an eye bone is only kept until a head turns
                // up. With children ordered eye then head, the head wins; with no match the target
                // stays null.
                for (int i = 0; i < _transformGrabList.Count; ++i)
                {
                    var grab = _transformGrabList[i];
                    if (grab.name == "Bone Head")
                    {
                        playerHead.ForcedDialogueLookTarget = grab;
                        break;
                    }
                    else if (grab.name == "Bone L Eye")
                    {
                        playerHead.ForcedDialogueLookTarget = grab;
                    }
                }
            }
        }
    }

    public static void RemoveDisableMainCameraLock(UnityEngine.Object obj)
    {
        _disableMainCameraInteractLock.RemoveLock(obj);
    }

    void OnBeginLookingAtThing(PointOfInterestType type)
    {
        // The type is recorded even when there is no visual controller.
        _lastPointOfInterest = type;

        if (_playerVisualController == null)
            return;

        // Each case sets its own bool and clears the other four. Default matches no case and
        // leaves the bools untouched.
        switch (_lastPointOfInterest)
        {
            case PointOfInterestType.Shiny:
                {
                    _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, true);
                    _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
                    break;
                }
            case PointOfInterestType.Enemy:
                {
                    _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, true);
                    _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
                    break;
                }
            case PointOfInterestType.Camera:
                {
                    _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, true);
                    _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
                    break;
                }
            case PointOfInterestType.UICamera:
                {
                    _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
                    // This case also sets the UI camera bool, which the other cases do not touch.
                    _playerVisualController.SetAnimBool(LookingAtUICameraAnimBool, true);
                    break;
                }
            case PointOfInterestType.NPC:
                {
                    _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, true);
                    _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
                    break;
                }
            case PointOfInterestType.Boss:
                {
                    _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
                    _playerVisualController.SetAnimBool(LookingAtBossAnimBool, true);
                    break;
                }
        }
    }

    void OnEndLookingAtThing()
    {
        // Clears the shiny, enemy, camera, NPC and boss bools.
        _lastPointOfInterest = PointOfInterestType.Default;

        if (_playerVisualController == null)
            return;

        _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
        _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
        _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
        _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
        _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
    }

    protected void Start()
    {
        _player = GetComponent<PlayerController>();
        _playerVisualController = GetComponent<PlayerVisualController>();

        InteractWithCamera = true;

        base.Start();
    }

    protected void Update()
    {
        // With no animator, head look stays allowed and aim look and camera look stay off.
        bool canHeadLook = true, canAimLook = false, canLookAtCamera = false;
        // Reset every frame; only a RigidLook state turns linked transforms off.
        AllowLinkedTransforms = true;

        if (_animator != null)
        {
            canHeadLook = (_player != null ? _player.LocalVelocity : Vector3.zero).sqrMagnitude < MaxSpeedToHeadLook * MaxSpeedToHeadLook;
            if (canHeadLook)
            {
                // Any upper layer in a NoHeadLook state vetoes head look.
                for (int i = 1; i < AnimLayers; ++i)
                {
                    if (_animator.GetCurrentAnimatorStateInfo(i).IsTag("NoHeadLook"))
                    {
                        canHeadLook = false;
                        break;
                    }
                }

                if (canHeadLook)
                {
                    var stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
                    canHeadLook = stateInfo.IsTag("HeadLook");
                    canAimLook = stateInfo.IsTag("AimLook");
                    canLookAtCamera = stateInfo.IsTag("LookAtCamera");

                    // LookAtCamera allows head look even when the HeadLook tag is absent.
                    if (canLookAtCamera)
                        canHeadLook = true;

                    if (canAimLook || canHeadLook)
                    {
                        // During a transition, head and aim look follow the next state's tags
                        // instead of the current ones. A zero hash means no transition is under
                        // way.
                        stateInfo = _animator.GetNextAnimatorStateInfo(0);

                        if (stateInfo.fullPathHash != 0)
                        {
                            canHeadLook = stateInfo.IsTag("HeadLook");
                            canAimLook = stateInfo.IsTag("AimLook");
                        }
                    }
                    else if (stateInfo.IsTag("RigidLook"))
                    {
                        // RigidLook still allows head look, but without linked transforms.
                        AllowLinkedTransforms = false;
                        canHeadLook = true;
                    }
                }
            }
        }

        // Leaving the ground drops the dialogue target for good; it has to be set again through
        // ForceLookAtDialogueTarget.
        if (ForcedDialogueLookTarget != null && _player.MoveState != PlayerMoveState.Grounded)
        {
            ForcedDialogueLookTarget = null;
        }

        if (canHeadLook || canAimLook)
        {
            if (HeadTransformForward != null)
            {
                // The forced target comes first, then the dialogue target while a dialogue plays.
                // A LookAtCamera state overrides both with the camera anchor.
                Transform intendedTarget = ForcedLookTarget;

                if (intendedTarget == null && ForcedDialogueLookTarget != null && DialogueManager.Instance != null && DialogueManager.Instance.IsPlaying() )
                {
                    intendedTarget = ForcedDialogueLookTarget;
                }

                if (canLookAtCamera)
                {
                    intendedTarget = CameraMotor.Instance.CenterAnchor;
                    _targetIsCamera = intendedTarget != null;
                }

                if (intendedTarget == null)
                {
                    Transform currentTarget = LookTarget;

                    // The search runs only when the interval has elapsed, and it starts one unit
                    // ahead of the head along the body's forward.
                    if (Time.time > _nextCheck)
                    {
                        _nextCheck = Time.time + TargetCheckInterval;

                        PointOfInterest newTarget = PointOfInterest.CalculateNearest(HeadTransformForward.position + base.transform.forward, base.transform.forward);

                        // If the search finds nothing, intendedTarget stays null and the current
                        // target is dropped below.
                        if (newTarget != null)
                        {
                            // Camera-type points are skipped while DisableMainCameraInteract is
                            // set.
                            if (!DisableMainCameraInteract || newTarget.Type != PointOfInterestType.Camera)
                            {
                                intendedTarget = newTarget.transform;

                                // Begin events and the look effect fire only when the target
                                // actually changes, after the previous look has been ended.
                                if (intendedTarget != LookTarget)
                                {
                                    if (LookTarget != null)
                                        OnEndLookingAtThing();

                                    OnBeginLookingAtThing(newTarget.Type);

                                    if (!string.IsNullOrEmpty(newTarget.PlayerLookEffect))
                                    {
                                        EffectUtil.PlayEffect(this, newTarget.PlayerLookEffect);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        intendedTarget = currentTarget;
                    }

                    if (!DisableMainCameraInteract)
                    {
                        // Falls back to the camera when nothing else is targeted and the player
                        // faces it. A dot product below -0.25 means the two forward vectors are
                        // more than about 104 degrees apart.
                        if (intendedTarget == null && CameraMotor.Instance != null && Vector3.Dot(transform.forward, CameraMotor.Instance.transform.forward) < -0.25f)
                        {
                            intendedTarget = CameraMotor.Instance.CenterAnchor;

                            if (intendedTarget != LookTarget)
                            {
                                OnBeginLookingAtThing(PointOfInterestType.Camera);
                            }
                        }
                    }

                    // Whether the target belongs to the camera is recomputed only when the target
                    // changes, by searching up its hierarchy for a CameraMotor.
                    if (intendedTarget != currentTarget)
                    {
                        if (intendedTarget != null)
                        {
                            _targetIsCamera = HelperFunctions.FindComponentUpwards<Playful.SuperLucky.Camera.CameraMotor>(intendedTarget) != null;
                        }
                        else
                        {
                            _targetIsCamera = false;
                        }
                    }
                }
                else
                {
                    _targetIsCamera = false;
                }

                // Losing the target ends the look before LookTarget is cleared.
                if (intendedTarget == null && LookTarget != null)
                    OnEndLookingAtThing();

                LookTarget = intendedTarget;
            }
            else
            {
                if (LookTarget != null)
                    OnEndLookingAtThing();

                LookTarget = null;
                _targetIsCamera = false;
            }
        }
        else
        {
            if (LookTarget != null)
                OnEndLookingAtThing();

            LookTarget = null;
            _targetIsCamera = false;
        }

        // The animator parameters below are driven only when both a player and a camera manager
        // exist.
        if (_player == null || CameraManager.Instance == null)
            return;

        if (canAimLook && LookTarget != null)
        {
            // The release timer is refilled on every aiming frame, so the head eases back only
            // after the target is lost.
            _headLookRelease = HeadLookReleaseDuration;
            _animator.SetBool("LookAt", true);

            // Direction to the target in the head's local space, normalized and then doubled, so
            // LookHorz and LookVert range from -2 to 2. A target straight to the head's right
            // gives LookHorz 2 and LookVert 0.
            Vector3 lookDirection = HeadTransformForward.InverseTransformPoint(LookTarget.position);
            lookDirection.Normalize();
            lookDirection *= 2.0f;
            _animator.SetFloat("LookHorz", lookDirection.x, HeadLookAttractDamping, Time.deltaTime);
            _animator.SetFloat("LookVert", lookDirection.y, HeadLookAttractDamping, Time.deltaTime);
        }
        else
        {
            // Counts down in seconds. With 0.35, the parameters damp toward zero for 0.35 seconds,
            // then LookAt is switched off and they snap to zero.
            _headLookRelease = Mathf.MoveTowards(_headLookRelease, 0, Time.deltaTime);

            if (_headLookRelease == 0)
            {
                _animator.SetBool("LookAt", false);
                _animator.SetFloat("LookHorz", 0.0f);
                _animator.SetFloat("LookVert", 0.0f);
            }
            else
            {
                _animator.SetFloat("LookHorz", 0.0f, HeadLookReleaseDamping, Time.deltaTime);
                _animator.SetFloat("LookVert", 0.0f, HeadLookReleaseDamping, Time.deltaTime);
            }
        }
    }
}
