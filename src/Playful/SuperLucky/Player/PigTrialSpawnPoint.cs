/*
 * Spawns the player with controls held by a control override keyed on this spawn point. It then
 * turns the player to match the point's rotation and releases the override after StartDelay
 * seconds.
 */
namespace Playful.SuperLucky.Player
{
    using System.Collections;
    using Gameplay.Player;
    using UnityEngine;

    /// <summary>
    /// Spawn the player and give the player a few seconds to get their bearings.
    /// </summary>
    public class PigTrialSpawnPoint : PlayerSpawnPoint
    {
        public float StartDelay = 3.0f;

        protected override void Spawn()
        {
            base.Spawn();

            PlayerController player = LastSpawned.GetComponent<PlayerController>();

            if(player != null)
            {
                // The same key, this spawn point, is passed to RemoveControlOverride later, so
                // both calls must use this instance.
                player.AddControlOverride(this);
            }
        }

        protected override void Start()
        {
            base.Start();

            if(LastSpawned != null)
            {
                StartCoroutine(SpawnRoutine());
            }
        }

        private IEnumerator SpawnRoutine()
        {
            PlayerController player = LastSpawned.GetComponent<PlayerController>();

            if(player == null)
            {
                yield break;
            }

            // Align to point
            player.transform.rotation = transform.rotation;

            // WaitForSeconds uses scaled time. The routine runs on this component, so disabling or
            // destroying it before the delay ends stops the routine before the override is
            // removed.
            yield return new WaitForSeconds(StartDelay);

            player.RemoveControlOverride(this);
        }
    }
}
