/*
 * Shows a region's collected and total shamrock counts, labelled as clovers, when UpdateCounter is
 * called with a region id, and copies the collected count into the shamrock collection manager.
 * The world map manager is resolved from the type registry in Awake, so UpdateCounter depends on
 * Awake having run.
 */
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    // Counter for the number of shamrocks collected in current region
    public class UiRegionShamrockCounter : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _regionShamrockCount;

        private float _numCollectedShamrocks = 0;
        private int _totalShamrocksToCollect;
        private IWorldMapManager _worldMapManager;
        private IStatTracker _statTracker;
        private void Awake()
        {
            if (_regionShamrockCount != null)
            {
                _regionShamrockCount.gameObject.SetActive(true);
            }
            _worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            _statTracker = TypeRegistry.Resolve<IStatTracker>();

            _numCollectedShamrocks = 0;
        }

        public void UpdateCounter(string regionID)
        {
            _totalShamrocksToCollect = _worldMapManager.GetRegionTotalShamrockCount(regionID);
            _numCollectedShamrocks = _worldMapManager.GetRegionCollectedShamrockCount(regionID);
            // The collected count is held as a float and rounded for display, giving text such as
            // "7 / 12 Clovers".
            _regionShamrockCount.text =  (Mathf.RoundToInt(_numCollectedShamrocks) + " / " + _totalShamrocksToCollect + " Clovers");
            ShamrockCollectionManager.Instance._currentRegionShamrockCount = _numCollectedShamrocks;
        }
    }
}
