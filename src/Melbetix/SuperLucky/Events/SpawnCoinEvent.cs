/*
 * Event requesting Count rewards of one type at a source position, taken either from a component
 * or from an explicit point.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    public class SpawnCoinEvent : InteractionEvent
    {
        public SpawnCoinEvent(Component sourceComponent, SpawnCoinReceiver.RewardType rewardType, int count = 1)
            : base(sourceComponent)
        {
            Reward = rewardType;
            // The position is copied at construction, so later movement of the component is not
            // followed.
            SourcePosition = sourceComponent.transform.position;
            Count = count;
        }

        public SpawnCoinEvent(Vector3 sourcePosition, SpawnCoinReceiver.RewardType rewardType, int count = 1)
            : base(null)
        {
            Reward = rewardType;
            SourcePosition = sourcePosition;
            Count = count;
        }

        public SpawnCoinReceiver.RewardType Reward { get; private set; }
        public Vector3 SourcePosition { get; private set; }
        public int Count { get; private set; }
    }
}
