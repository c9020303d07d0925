/*
 * A world-map region button. At Start it reads the region's total shamrocks, and whether the
 * region is unlocked from the profile stat that matches its region id, then adds a MouseCollider
 * that makes this component the click receiver. Clicks go through OnClicked to the WorldSwapping
 * parent, either to select a region or, on an unlocked region that is already selected, to load
 * its hub scene. Update pins its world rotation every frame.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Playful.SuperLucky.Ui
{
    public class RegionSelectButton : MonoBehaviour, IMouseClickable
    {
        public bool isUnlocked;

        [SerializeField] private GameObject    _playButton;
        [SerializeField] private Transform     _warpPosition;

        [SerializeField] private string _regionName;
        /// <summary>
        /// Not serialized, so RegionId has to be set before Start for the unlock lookup and the
        /// shamrock count to use it.
        /// </summary>
        private string _regionID;
        [SerializeField] private string _regionHubScene;

        private float _regionShamrocksCollected;
        private int   _regionShamrocksTotal;

        public string RegionId
        {
            get { return _regionID; }
            set { _regionID = value; }
        }
        public string RegionName
        {
            get { return _regionName; }
            set { _regionName = value; }
        }

        public string RegionHubScene
        {
            get { return _regionHubScene; }
            set { _regionHubScene = value; }
        }

        public void WarpPlayerToPosition()
        {
            PlayerController.Instance.Warp(_warpPosition, true);
        }

        public void LoadRegionHubWorld()
        {
            Game.LoadLevel(_regionHubScene);
        }

        void Start()
        {
            RegionName = _regionName;

            IStatTracker statTracker = TypeRegistry.Resolve<IStatTracker>();
            IWorldMapManager worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            _regionShamrocksTotal = worldMapManager.GetRegionTotalShamrockCount(_regionID);

            int unlockedValue = 0;
            // An id with no case here, or a null id, leaves unlockedValue at 0, so the region
            // counts as locked.
            switch (_regionID)
            {
                case "chapter_a":
                    unlockedValue = SuperLuckyRecordManager.Instance.ProfileStats.SkyWorldUnlocked.GetIntValue();
                    break;
                case "chapter_b":
                    unlockedValue = SuperLuckyRecordManager.Instance.ProfileStats.VeggieVillageUnlocked.GetIntValue();
                    break;
                case "chapter_c":
                    unlockedValue = SuperLuckyRecordManager.Instance.ProfileStats.HolidayCanyonUnlocked.GetIntValue();
                    break;
                case "chapter_d":
                    unlockedValue = SuperLuckyRecordManager.Instance.ProfileStats.GillyIslandUnlocked.GetIntValue();
                    break;
                case "chapter_e":
                    unlockedValue = SuperLuckyRecordManager.Instance.ProfileStats.MostlyGhostlyUnlocked.GetIntValue();
                    break;
                case "chapter_f":
                    unlockedValue = SuperLuckyRecordManager.Instance.ProfileStats.FoxingtonUnlocked.GetIntValue();
                    break;                    
            }

            isUnlocked = unlockedValue > 0;

            // Added last, once isUnlocked is known; the MouseCollider's own Start then falls back
            // to this object and picks the first IMouseClickable the helper returns there as its
            // receiver.
            gameObject.AddComponent<MouseCollider>();
        }

        public void OnClicked(Vector3 mousePosition)
        {
            int buttonIndex = -1;
            WorldSwapping regionMap = gameObject.GetComponentInParent<WorldSwapping>();
            
            // buttonIndex counts this button's place in RegionButtons. The first click on a region
            // selects and opens it; a click on the region already selected closes the map and
            // loads the hub, but only when isUnlocked is set.
            foreach (GameObject go in regionMap.RegionButtons)
            {
                // Example: with buttons A, B, C, clicking C gives index 2; if _regionIndex is 0 it
                // becomes 2 and the map opens on C, and a second click on C loads the hub if the
                // region is unlocked.
                buttonIndex++;
                if (go.GetComponent<RegionSelectButton>() == this)
                {         
                    if (regionMap._regionIndex != buttonIndex)
                    {                       
                        regionMap._regionIndex = buttonIndex;
                        regionMap.Open();
                    }
                    else if (isUnlocked)
                    {
                        regionMap.Close();
                        LoadRegionHubWorld();
                    }
                }               
            }
        }

        /// <summary>
        /// Hover has no effect on region buttons; these members exist to satisfy IMouseClickable.
        /// </summary>
        public void OnMouseEntered(GameObject enteredObj)
        {
            
        }

        public void OnMouseExited(GameObject exitedObj)
        {
            
        }

        void Update()
        {
            // Sets the world rotation, so the button faces 180 degrees about Y whatever its
            // parent's rotation.
            transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        }
    }
}
