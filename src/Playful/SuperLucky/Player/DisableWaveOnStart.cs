/*
 * Vetoes the player's wave for this component's lifetime by answering the global
 * ShouldThePlayerReallyWave query with DoNotWave. The handler is registered in Awake and removed
 * in OnDestroy, so it does not outlive the object.
 */
namespace Playful.SuperLucky.Player
{
    using Unity.Events;
    using Gameplay.Player;
    using UnityEngine;

    /// <summary>
    /// Vetoes the player's wave for as long as this component exists.
    /// </summary>
    public class DisableWaveOnStart : MonoBehaviour
    {
        /// <summary>
        /// Set true in Awake and never cleared, so every query seen while registered is vetoed.
        /// </summary>
        private bool _dontLetPlayerWave;

        private void Awake()
        {
            _dontLetPlayerWave = true;

            GlobalEvents.Node.RegisterEventHandler<PlayerVisualController.ShouldThePlayerReallyWave>(OnWaveQuestion);
        }

        private void OnDestroy()
        {
            GlobalEvents.Node.RemoveEventHandler<PlayerVisualController.ShouldThePlayerReallyWave>(OnWaveQuestion);
        }

        private void OnWaveQuestion(PlayerVisualController.ShouldThePlayerReallyWave shouldWave)
        {
            if(_dontLetPlayerWave)
            {
                shouldWave.DoNotWave();
            }
        }
    }
}
