using UnityEngine;

namespace Playful.Unity.Events
{
    /// <summary>
    /// Sends the local shared triggers and signals of its object on to another object's local events,
    /// instead of the nearest ones.
    /// </summary>
    public class RelaySharedTrigger : MonoBehaviour
    {
        [SerializeField, Tooltip("The local events that local triggers sent from this object go to")]
        private LocalEvents _relayTarget;

        /// <summary>
        /// Null when no target is set, so the sender falls back to its nearest local events.
        /// </summary>
        public EventNode GetRelay()
        {
            return _relayTarget != null ? _relayTarget.Events : null;
        }

        /// <summary>
        /// The object of the local events that triggers are relayed to; null when none is set.
        /// </summary>
        public GameObject Target
        {
            get { return _relayTarget != null ? _relayTarget.gameObject : null; }
        }
    }
}
