using UnityEngine;
using Playful.Unity.Debug;
using Playful.Events;
using Playful.SuperLucky.Interactions;

namespace Playful.SuperLucky.Gameplay.Minigames.HockeyPuck
{
    /// <summary>
    /// Puck knocked out after one swipe per hit indicator, then destroyed.
    /// </summary>
    public class PuckController : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _hitIndicators;
        private int _numHitIndicatorsLeft;

        [SerializeField]
        private float _delayBeforeDestroy = 2.0f;

        private void Start()
        {
            // Without indicators no swipe handler is registered, so the puck can never be knocked
            // out.
            if(_hitIndicators == null || _hitIndicators.Length == 0)
            {
                DebugPlayful.LogError($"[PuckController] Missing REQUIRED 'Hit Indicators' for '{name}'");

                return;
            }

            _numHitIndicatorsLeft = _hitIndicators.Length;

            this.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
        }

        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            // Swipes are accepted even after knock-out so they still count as handled while
            // waiting for destruction.
            e.Accept();

            // already knocked out, waiting to be destroyed
            if(_numHitIndicatorsLeft <= 0)
            {
                return;
            }

            // decrement the counter to get the last one left
            _numHitIndicatorsLeft--;

            // disable the object this counter now points to
            _hitIndicators[_numHitIndicatorsLeft].SetActive(false);

            // after the last one is hit, destroy self after a delay
            if(_numHitIndicatorsLeft == 0)
            {
                Destroy(gameObject, _delayBeforeDestroy);
            }
        }
    }
}
