/*
 * A checkpoint flag that fires once when the player touches it or a ball hits it. When it fires it
 * plays a sound, grants score, opens the flag, swaps objects, saves its own record and marks a
 * checkpoint in CheckpointManager at its position. Its triggered flag is written to and read from
 * the object table, so a reloaded flag stays triggered and replays its opening animation.
 */
using System;
using UnityEngine;

using Playful.SuperLucky;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Spawners;
using Playful.SuperLucky.Records;
using static Playful.SuperLucky.Records.ObjectTable;
using Playful.SuperLucky.Global;
using Playful.Unity;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using Playful.Unity.Events;

public class CheckpointTrigger : TriggerOnPlayerTrigger, ISerializeToObjectTable
{
    public SpawnPrefabsOnTrigger HeartSpawner;

    private bool _triggered;
    public bool Triggered { get { return _triggered; } }

    [SerializeField]
    private GameObject _destroyObject;

    [SerializeField]
    private GameObject _activateObject;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Transform _checkpointPosition;

    private RecordElement _record;

    private void Awake()
    {
        // When the scene flag is set, a checkpoint whose parent name contains zonec and whose own
        // name contains (1) gets its CheckpointPosition child's z set to 0. This reads
        // transform.parent, so such checkpoints need a parent.
        if (Game.IsSceneForMoveCheckpointPositionHack && transform.parent.name.ToLower().Contains("zonec") && name.ToLower().Contains("(1)"))
        {
            Transform tm = transform.Find("CheckpointPosition");
            if (tm != null)
            {
                tm.position = new Vector3( tm.position.x, tm.position.y, 0 );
            }
        }
    }

    private void Start()
    {
        _record = RecordRootComponent.RegisterAttachedElement(this);

        Events.RegisterEventHandler<BallHitEvent>(OnBallHit);
    }

    private void OnBallHit(BallHitEvent e)
    {
        // A ball hit counts as the player arriving and uses the global player instance.
        OnPlayerEnter(PlayerController.Instance);
    }

    protected override void OnPlayerEnter(PlayerController player)
    {
        if (!Triggered)
        {
            // Set before the record is serialized, so the saved table holds true and the
            // checkpoint cannot fire again after a reload.
            _triggered = true;

            // Sound
            PlayfulAudio.PostEvent("Checkpoint", null);

            // Score pop-up
            Score.Grant(1000, PlayerController.Instance.transform.position);

            // Open the flag
            if (_animator != null)
                _animator.SetTrigger("Action");

            if (_destroyObject != null)
                Destroy(_destroyObject);

            if (_activateObject != null)
                _activateObject.SetActive(true);

            // Refresh our record data
            _record.SerializeToTable();

            // Checkpoint!
            Transform posTransform = _checkpointPosition != null ? _checkpointPosition : transform;

            // The checkpoint ID is the parent name of the position transform, which is the
            // trigger's own parent when no position is assigned. MarkCheckpoint uses its defaults,
            // so any exit override is cleared.
            CheckpointManager.SetCheckpointID(posTransform.parent.name);
            CheckpointManager.MarkCheckpoint(posTransform.position);

            // Check if character is damaged, if so - show the hearts
            if (HeartSpawner != null && player.Health.IsDamaged())
            {
                HeartSpawner.enabled = true;
            }
        }
    }

    public void SerializeToObjectTable(AccessStream stream)
    {
        // The same call writes or reads depending on the stream direction. On read, only the
        // animation is replayed.
        stream.Serialize(ref _triggered);

        // If we are waking up from a saved state, runs the animation
        if (!stream.IsWriting && _triggered && _animator != null)
        {
            _animator.SetTrigger("Action");
        }
    }
}
