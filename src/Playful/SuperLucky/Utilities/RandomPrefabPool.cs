/*
 * Chooses a prefab at random, weighted by each entry's Weight, using a total computed once in
 * Start.
 */
using System;
using UnityEngine;

namespace Playful.SuperLucky.Utilities
{
    public class RandomPrefabPool : MonoBehaviour
    {
        [Serializable]
        class PoolItem
        {
            [SerializeField]
            GameObject _prefab;
            [SerializeField]
            float _weight;

            public GameObject Prefab 
            { 
                get { return _prefab; }
            }

            public float Weight 
            { 
                get { return _weight; }
            }
        }

        [SerializeField]
        PoolItem[] _prefabPool;

        float _totalPoolWeight;

        void Start()
        {
            UpdatePoolTotalWeight();
        }

        /// <summary>
        /// Walks the cumulative weights until they reach the roll; with weights {1, 3} the total is
        /// 4, and a roll of 2.5 passes 1 and stops at 4, returning the second prefab. Before Start
        /// the total is 0, so the roll is 0 and the first entry is returned. An empty pool returns
        /// null.
        /// </summary>
        public GameObject GetPrefab()
        {
            GameObject prefab = null;
            float randomNum = UnityEngine.Random.Range(0f, _totalPoolWeight);
            float total = 0f;
            for (int i = 0; i < _prefabPool.Length; ++i)
            {
                total += _prefabPool[i].Weight;
                if(randomNum <= total)
                {
                    prefab = _prefabPool[i].Prefab;
                    break;
                }

            }

            return prefab;
        }

        void UpdatePoolTotalWeight()
        {
            _totalPoolWeight = 0f;
            for (int i = 0; i < _prefabPool.Length; ++i)
            {
                _totalPoolWeight += _prefabPool[i].Weight;                
            }
        }
    }
}
