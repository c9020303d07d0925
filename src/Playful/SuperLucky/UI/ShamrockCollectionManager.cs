/*
 * Collects the shamrock values added since the last read in a static, ascending list that all
 * instances share. Instance is whichever instance ran Awake last.
 */
using System;
using System.Collections.Generic;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class ShamrockCollectionManager : MonoBehaviour
    {
        public static ShamrockCollectionManager Instance { get; private set; }

        public float _currentRegionShamrockCount { get; set; } // Keeps a count of the shamrocks in a region - (needed to snap the bar to the right place when the counter reaches an incremental value in the region)

        private static List<int>          _shamrockIdList = new List<int>();
        
        private static bool               _hasNewCollection;

        
        public void AddNewCollection(int shamrockValue)
        {
            // The first add after a read clears the old batch; values read earlier stay in the
            // list until then.
            if (!_hasNewCollection)
            {
                _shamrockIdList.Clear();
            }

            _hasNewCollection = true;
            _shamrockIdList.Add(shamrockValue);
            _shamrockIdList.Sort();
        }
        
        
        public List<int> GetNewShamrockCollections()
        {
            // Returns the live static list, not a copy, and resets the flag, so the next add
            // empties the list the caller holds.
            List<int> ret = GetNewShamrockCollectionsInternal();
            _hasNewCollection = false;
            return ret;
        }

        private List<int> GetNewShamrockCollectionsInternal()
        {
            return _shamrockIdList;
        }

        public bool HasNewCollection()
        {
            return _hasNewCollection;
        }
        
        private void Start()
        {
            
        }

        void Awake()
        {
            Instance = this;
        }

        void Update()
        {
            
        }
    }
}
