/*
 * Teleports the player when they enter the trigger. A second entry does nothing until the current
 * run resets. OnPlayerEnter sets Game.Teleporting and starts TeleportRoutine, which may hand the
 * player to a TakeOverAndWalkPlayer and collect a time-trial flag. The routine then takes one of
 * three paths. In checkpoint mode it marks a checkpoint here and loads the persistent level at
 * once. In load-level mode it stores exit data, waits, plays the out effect and loads LevelToLoad.
 * Otherwise it waits, fades out and warps the player to TeleportTarget with the in effect and new
 * camera settings, then releases the fade and clears the flags.
 */
using System.Collections;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.Unity.Debug;
using UnityEngine;

public class TeleportPlatform : TriggerOnPlayerTrigger
{
    /// <summary>
    /// Blocks re-entry while a routine runs; it is cleared after a finished warp, when no target is
    /// set, and in OnDisable.
    /// </summary>
    private bool _triggered;

    public TakeOverAndWalkPlayer ToTrigger;
    public Transform TeleportTarget;

    public float TeleportDelay = 0.5f;
    public string TeleportOutEffect = "Teleport_Out";

    public float TeleportOutDelay = 0.5f;
    public string TeleportInEffect = "Teleport_In";
    public bool TeleportToCheckpointInstead;
    public bool LoadLevelInsteadOfTeleport;
    public string LevelToLoad;
    public Transform ExitPosition;

    [SerializeField]
    private FlatScreenCameraSettings _flatScreenCameraSettingsAfterTeleport;

    private void OnDisable()
    {
        _triggered = false;
    }

    private IEnumerator TeleportRoutine()
    {
        if (ToTrigger != null)
        {
            // A held pickup is dropped before the walk takeover starts.
            if (PlayerController.Instance.PickupController != null)
            {
                PlayerController.Instance.PickupController.DropAndDelayNextPickupTime();
            }

            ToTrigger.TakeControl();
        }

        // In time-trial mode the flag on this platform is collected on departure; the flag on the
        // target is collected on arrival further down.
        if (Game.ActiveMode is TimeTrialModeController)
        {
            TimeTrialFlag timeTrialFlag = GetComponent<TimeTrialFlag>();
            if (timeTrialFlag != null)
            {
                timeTrialFlag.TriggerCollect(false);
            }
        }


        Vector3 pos = Vector3.zero;
        if (LoadLevelInsteadOfTeleport)
        {
            // Hack to pass the exit position to the destination scene's data.
            ExitData exitData = StaticData.Get<ExitData>();
            // Exit data is written only when ExitPosition is set, and ExitLevel is then always the
            // persistent level name.
            if (ExitPosition != null)
            {
                exitData.ExitPosition = ExitPosition.position;
                exitData.ExitLevel = GameScenesInterface.PersistentLevelName;
            }
        }
        else if (TeleportToCheckpointInstead)
        {
            // Destination priority is a spawn point in the scene, then the stored checkpoint, then
            // this platform's own position with an error logged.
            PlayerSpawnPoint spawnPoint = FindObjectOfType<PlayerSpawnPoint>();
            if (spawnPoint != null)
            {
                pos = spawnPoint.transform.position;
            }
            else if (CheckpointManager.HasCheckpoint)
            {
                pos = CheckpointManager.CheckpointPosition;
            }
            else
            {
                pos = transform.position;

                DebugPlayful.LogError("No checkpoint or spawn position!");
            }
            // This branch then records a checkpoint at the platform itself and loads the
            // persistent level at once, skipping the delays, the fade and the warp.
            CheckpointManager.MarkCheckpoint(transform.position, true, false, false);

            if (Game.ActiveMode is RedCoinModeController rcmc && rcmc)
            {
                rcmc.HACKCheckpointFilter();
            }

            EffectUtil.PlayEffect(this, TeleportOutEffect, false, false);
            GameConfiguration.Instance.SendLevelEnd("Teleport Platform");
            GameHook.Instance.LoadScene(GameScenesInterface.PersistentLevelName, GameHook.LoadType.Progress);

            yield break;
        }

        // Load-level mode and plain teleport both wait TeleportDelay before the out effect.
        yield return new WaitForSeconds(TeleportDelay);

        EffectUtil.PlayEffect(this, TeleportOutEffect, false, false);

        if (LoadLevelInsteadOfTeleport)
        {
            GameConfiguration.Instance.SendLevelEnd("Teleport Platform");
            GameHook.Instance.LoadScene(LevelToLoad, GameHook.LoadType.Reload);
            yield break;
        }

        yield return new WaitForSeconds(TeleportOutDelay);
        // The fade-out is awaited so the warp below happens while the screen is covered.
        yield return GlobalFadeController.RequestFadeOut(this);

        if (ToTrigger != null)
        {
            ToTrigger.ReleaseControl();
        }

        // In this branch pos must come from TeleportTarget. Without a target the routine leaves
        // early, after releasing the fade-out and clearing Game.Teleporting.
        if (!TeleportToCheckpointInstead)
        {
            if (TeleportTarget != null)
            {
                pos = TeleportTarget.position;
                TimeTrialFlag timeTrialFlag = TeleportTarget.GetComponent<TimeTrialFlag>();
                if (timeTrialFlag != null)
                {
                    timeTrialFlag.TriggerCollect(false);
                }
            }
            else
            {
                yield return GlobalFadeController.ReleaseFadeOut(this);
                _triggered = false;
                Game.Teleporting = false;
                yield break;
            }
        }

        EffectUtil.PlayEffectAt(this, TeleportInEffect, pos, false, false);

        // Camera settings change only outside VR camera mode.
        if (!GameConfiguration.InVrCameraMode())
        {
            CameraManager.Instance.GetFlatScreenCamera().ChangeFlatScreenCameraSettings(
                _flatScreenCameraSettingsAfterTeleport);
        }

        PlayerController.Instance.Warp(pos, true, false);
        yield return GlobalFadeController.ReleaseFadeOut(this);
        _triggered = false;

        Game.Teleporting = false;
    }

    /// <summary>
    /// Only the first entry counts until _triggered is cleared.
    /// </summary>
    protected override void OnPlayerEnter(PlayerController player)
    {
        if (_triggered == false)
        {
            // This stays true until the routine finishes a warp or finds no target, which lets
            // other code see that a teleport is under way.
            Game.Teleporting = true;
            _triggered = true;
            StartCoroutine(TeleportRoutine());
        }
    }

    private void OnDrawGizmos()
    {
        if (TeleportTarget != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, TeleportTarget.position);
        }
    }

    /// <summary>
    /// Holder fetched through StaticData.Get and filled in by the load-level branch.
    /// </summary>
    public class ExitData
    {
        public Vector3 ExitPosition;
        public string ExitLevel;
    }
}
