/*
 * Listens for SpawnCoinEvent on its element's events and accepts every one. For each event it
 * instantiates the matching reward prefab Count times at the event's source position, using this
 * receiver's rotation. A missing prefab or RewardType.None spawns nothing.
 */
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    public class SpawnCoinReceiver : Element
    {
        public enum RewardType
        {
            None,
            Small,
            Large,
            SmallGem,
            LargeGem,
        }

        [SerializeField] private GameObject _smallReward;
        [SerializeField] private GameObject _largeReward;
        [SerializeField] private GameObject _smallGemReward;
        [SerializeField] private GameObject _largeGemReward;

        private void Start()
        {
            Events.RegisterEventHandler<SpawnCoinEvent>(OnSpawnCoin);
        }

        private void OnSpawnCoin(SpawnCoinEvent e)
        {
            // The event is accepted before spawning, even when the type or a missing prefab
            // produces nothing.
            e.Accept();
            SpawnCoins(e);
        }
        
        /// <summary>
        /// Maps each reward type to its serialized prefab. Only a non-null prefab is instantiated.
        /// </summary>
        private void SpawnReward(RewardType rewardType, Vector3 position, Quaternion rotation)
        {
            switch (rewardType)
            {
                case RewardType.Small:
                    if (_smallReward != null)
                    {
                        Instantiate(_smallReward, position, rotation);
                    }
                    break;
                case RewardType.Large:
                    if (_largeReward != null)
                    {
                        Instantiate(_largeReward, position, rotation);
                    }
                    break;
                case RewardType.SmallGem:
                    if (_smallGemReward != null)
                    {
                        Instantiate(_smallGemReward, position, rotation);
                    }
                    break;
                case RewardType.LargeGem:
                    if (_largeGemReward != null)
                    {
                        Instantiate(_largeGemReward, position, rotation);
                    }
                    break;
                case RewardType.None:
                    break;
            }
        }

        private void SpawnCoins(SpawnCoinEvent e)
        {
            // A Count of 0 or less spawns nothing. For example, Count 3 with Small creates three
            // copies stacked at the same position.
            for (int i = 0; i < e.Count; i++)
            {
                SpawnReward(e.Reward, e.SourcePosition, transform.rotation);
            }
        }
    }
}
