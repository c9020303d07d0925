/*
 * Collects queued trinkets one at a time and waits CollectionDelay seconds between each. Enqueue
 * is static and creates a singleton GameObject on first use. Update counts down while trinkets
 * wait and pops and triggers one trinket each time the countdown runs out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Trinkets
{
    public class TrinketCollectQueue : MonoBehaviour
    {
        public const float CollectionDelay = 0.1f;

        private Queue<Trinket>  _trinkets = new Queue<Trinket>();

        private static TrinketCollectQueue      _instance;
        
        private float _timeRemaining;

        private static TrinketCollectQueue EnsureInstance()
        {
            if (_instance == null)
            {
                // The instance is created only on demand, so no scene setup is needed before the
                // first Enqueue.
                _instance = new GameObject("_TrinketCollectQueue").AddComponent<TrinketCollectQueue>();
            }

            return _instance;
        }
        
        /// <summary>
        /// Add a trinket to collection queue.
        /// </summary>
        public static void Enqueue(Trinket trinket)
        {
            if (trinket == null) return;
            EnsureInstance()._trinkets.Enqueue(trinket);
        }

        private void Update()
        {
            if (_trinkets.Count == 0) return;

            // The timer runs only while trinkets wait and is not reset after the last one. The
            // first trinket added to an empty queue is therefore collected on the next Update, and
            // with three queued at once the rest follow at 0.1 second gaps.
            _timeRemaining -= Time.deltaTime;
            if (_timeRemaining > 0) return;

            var trinket = _trinkets.Dequeue();
            // A destroyed trinket is dropped without resetting the delay, so the next one is tried
            // on the following frame.
            if (trinket == null) return;
            trinket.TriggerCollect();

            if (_trinkets.Count > 0) _timeRemaining = CollectionDelay;
        }
    }
}
