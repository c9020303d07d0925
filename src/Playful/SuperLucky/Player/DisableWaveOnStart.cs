namespace Playful.SuperLucky.Player
{
    using Unity.Events;
    using Gameplay.Player;
    using UnityEngine;

    /// <summary>
    /// Vetoes the player's wave for as long as this component's handler stays registered.
    /// </summary>
    public class DisableWaveOnStart : MonoBehaviour
    {
        private bool _dontLetPlayerWave;

        private void Awake()
        {
            _dontLetPlayerWave = true;

            // Registered in Awake so the veto is in place before any Start-time wave question is
            // raised.
            GlobalEvents.Node.RegisterEventHandler<PlayerVisualController.ShouldThePlayerReallyWave>(OnWaveQuestion);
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
