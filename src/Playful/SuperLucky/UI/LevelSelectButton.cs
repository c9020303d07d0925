/*
 * Shows one level's state on a selection button: a lock-and-key animation, lucky-letter icons,
 * shamrock sockets and a region border. UpdateLayout copies the level's data, loads the saved
 * stats for its scene, and then refreshes the letters, shamrocks, border and lock in that order.
 * The isUnlocked and levelCompleted flags set there decide both the lock animation and which
 * texture UpdateTexture copies. Update pins the button to a fixed rotation every frame.
 */
using UnityEngine;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Utilities;
using Playful.SuperLucky.WorldMap;
using System.Collections.Generic;

namespace Playful.SuperLucky.Ui
{
    public class LevelSelectButton : MonoBehaviour
    {
        /// <summary>
        /// Fetched in UpdateLayout and kept so the Update helpers can read the saved stats.
        /// </summary>
        SuperLuckyRecordManager.LevelInfo levelInfo;
        SuperLuckyLevelStats levelStats;
        /// <summary>
        /// Filled by UpdateShamrock with the children of ShamrockDisplay. Its fixed size of four
        /// caps how many sockets can be cached.
        /// </summary>
        GameObject[] shamrocksCollected = new GameObject[4];
       
        /// <summary>
        /// These three objects only serve as texture sources. UpdateTexture copies the main texture
        /// of their shared material.
        /// </summary>
        [SerializeField] private GameObject lockedLevel;
        [SerializeField] private GameObject uncompletedLevel;
        [SerializeField] private GameObject normalLevel;

        string levelToLoad;
        string levelName;
        string unlockedText;
        string lockedText;

        int shamrocksInLevel;
        int shamrockRequirement;

        Texture levelTexture;

        [SerializeField]
        private GameObject[] luckyLettersCollected;
        [SerializeField]
        private GameObject ShamrockDisplay;

        /// <summary>
        /// Indexed by shamrock count minus one. For example, a level with 3 shamrocks uses element
        /// 2.
        /// </summary>
        [SerializeField] Mesh[] _cloverMeshes;
        /// <summary>
        /// One border per region index. currentBorder records which one is shown, so the next
        /// change can hide it.
        /// </summary>
        [SerializeField] GameObject[] _borders;
        int currentBorder;

        [SerializeField] Animator _lockAndKey;

        [SerializeField] bool _rotateToCamera = true;

        public bool levelCompleted { get; set; }

        public bool isUnlocked { get; set; }

        public bool isHidden { get; set; }
        public bool isGate { get; set; }

        public string LevelToLoad
        {
            get { return levelToLoad; }
            set { levelToLoad = value; }
        }

        public string LevelName
        {
            get { return levelName; }
            set { levelName = value; }
        }

        public string UnlockedText
        {
            get { return unlockedText; }
            set { unlockedText = value; }
        }

        public string LockedText
        {
            get { return lockedText; }
            set { lockedText = value; }
        }

        public int ShamrocksInLevel
        {
            get { return shamrocksInLevel; }
            set { shamrocksInLevel = value; }
        }

        public int ShamrockRequirementToUnlock
        {
            get { return shamrockRequirement; }
            set { shamrockRequirement = value; }
        }

        public Texture LevelTexture
        {
            get { return levelTexture; }
            set { levelTexture = value; }
        }

        /// <summary>
        /// Slots 0 to 4 map to the letters l, u, c, k and y. Each slot is hidden first and shown
        /// again only if the stats record the item. For example, slot 2 checks "lucky_letter_c".
        /// </summary>
        void UpdateLuckyLetters()
        {
            string letter = string.Empty;
            for (int index = 0; index < luckyLettersCollected.Length; ++index)
            {
                luckyLettersCollected[index].SetActive(false);
                switch (index)
                {
                    case 0:
                        letter = "l";
                        break;
                    case 1:
                        letter = "u";
                        break;
                    case 2:
                        letter = "c";
                        break;
                    case 3:
                        letter = "k";
                        break;
                    case 4:
                        letter = "y";
                        break;
                }

                if (levelStats.HasCollectedItem("lucky_letter_" + letter))
                {
                    luckyLettersCollected[index].SetActive(true);
                }
            }
        }

        /// <summary>
        /// Rebuilds the shamrock sockets from the display's children and the saved stats, and picks
        /// the border mesh that matches the level's shamrock count.
        /// </summary>
        void UpdateShamrock()
        {
            System.Array.Clear(shamrocksCollected, 0, shamrocksInLevel);
            // Every socket is hidden first, so only sockets switched on below end up visible.
            for (int index = 0; index < ShamrockDisplay.transform.childCount; ++index)
            {
                shamrocksCollected[index] = ShamrockDisplay.transform.GetChild(index).gameObject;
                shamrocksCollected[index].SetActive(false);
            }

            if (shamrocksInLevel <= 0)
            {
                // Levels without shamrocks get no border mesh at all.
                transform.Find("CloverUIBorder04").gameObject.GetComponent<MeshFilter>().sharedMesh = null;
            }
            else
            {
                GameObject borderChild = transform.Find("CloverUIBorder04").gameObject;
                Mesh mesh = _cloverMeshes[shamrocksInLevel - 1];
                borderChild.GetComponent<MeshFilter>().sharedMesh = mesh;

                // Sockets for new collections reported by the collection manager are shown before
                // the saved stats are checked.
                if (ShamrockCollectionManager.Instance.HasNewCollection())
                {
                    List<int> cloverIndicesToPlayForNewCollection = ShamrockCollectionManager.Instance.GetNewShamrockCollections();

                    foreach(var cloverIndexToPlay in cloverIndicesToPlayForNewCollection)
                    {
                        shamrocksCollected[cloverIndexToPlay].SetActive(true);
                        UnityEngine.Debug.Log("PLAYED EFFECT NEW HSAMROCK WOOO");
                    }
                }

                // Stops at whichever is smaller, the array length or the level's shamrock count.
                // The stat names are one-based, so index 0 reads "shamrock1", and any nonzero
                // value counts as collected.
                for (int index = 0; index < shamrocksCollected.Length; ++index)
                {
                    if(index >= shamrocksInLevel)
                    {
                        break;
                    }

                    if (levelStats.GetPermanentIntStat("shamrock" + (index + 1)) != 0)
                    {             
                        shamrocksCollected[index].SetActive(true);
                    }
                }
                
            }
        }

        /// <summary>
        /// Priority order: a completed level gets the normal texture even if it is locked, then a
        /// locked level gets the locked texture, and otherwise the uncompleted texture is used.
        /// </summary>
        void UpdateTexture()
        {
            var instancedMaterial = MaterialInstanceController.RequestFirstInstancedMaterial(this, this);

            if (levelCompleted)
            {
                instancedMaterial.mainTexture = normalLevel.GetComponent<Renderer>().sharedMaterial.mainTexture;
                return;
            }

            if (!isUnlocked)
            {
                instancedMaterial.mainTexture = lockedLevel.GetComponent<Renderer>().sharedMaterial.mainTexture;
                return;
            }

            if (!levelCompleted && isUnlocked)
            {
                instancedMaterial.mainTexture = uncompletedLevel.GetComponent<Renderer>().sharedMaterial.mainTexture;
                return;
            }
        }
    	
        /// <summary>
        /// Plays the shake animation. For gate levels it also replaces the locked text with the
        /// clover message.
        /// </summary>
        public void ShakeLock()
        {
            _lockAndKey.SetTrigger("Shake");

            if (isGate)
                lockedText = "You need more clovers to unlock this level!";  
        }

        /// <summary>
        /// Sets the flag and replays the lock state, which runs the open and scale-out triggers for
        /// an uncompleted level.
        /// </summary>
        public void UnlockLevel()
        {
            isUnlocked = true;
            UpdateLock();
        }

        /// <summary>
        /// Hides the current border and shows the new one. When the index is unchanged, the border
        /// is hidden and shown again, so it ends up visible.
        /// </summary>
        void UpdateBorder(int regionIndex)
        {      
            _borders[currentBorder].SetActive(false);
            _borders[regionIndex].SetActive(true);
            currentBorder = regionIndex;
        }
    	
        /// <summary>
        /// Three states: completed hides the lock, locked resets it, and unlocked but uncompleted
        /// queues reset, open and scale-out together. Triggers are cleared first so a leftover
        /// trigger, such as an unused Shake, cannot fire afterwards.
        /// </summary>
        void UpdateLock()
        {
            if (levelCompleted)
            {
                ResetLockTriggers();
                _lockAndKey.gameObject.SetActive(false);
            }
            else if (!isUnlocked)
            {
                _lockAndKey.gameObject.SetActive(true);
                ResetLockTriggers();
                _lockAndKey.SetTrigger("Reset");
            }
            else if (!levelCompleted && isUnlocked)
            {
                _lockAndKey.gameObject.SetActive(true);
                ResetLockTriggers();
                _lockAndKey.SetTrigger("Reset");
                _lockAndKey.SetTrigger("Open");
                _lockAndKey.SetTrigger("LockScaleOut");
            }
        }

        void ResetLockTriggers()
        {
            _lockAndKey.ResetTrigger("Reset");
            _lockAndKey.ResetTrigger("Open");
            _lockAndKey.ResetTrigger("Shake");
            _lockAndKey.ResetTrigger("LockScaleOut");
            _lockAndKey.ResetTrigger("LockScaleIn");
        }

        public void UpdateLayout(LevelInfo buttonData, int regionIndex)
        {
            this.levelToLoad = buttonData.Scene;
            this.levelName = buttonData.GetLocalizedName();
            this.isGate = buttonData.IsGate;
            this.unlockedText = buttonData.UnlockedText;
            this.lockedText = buttonData.LockedText;
            this.shamrocksInLevel = buttonData.NumberOfShamrocksInLevel;
            this.shamrockRequirement = buttonData.ShamrockCountRequirement;

            // Keyed by scene name, and the record is created if missing, so a level that was never
            // played still gets stats, which are then read for locked and completed.
            levelInfo = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(this.levelToLoad);
            levelStats = levelInfo.LevelStats;

            isUnlocked = levelStats.IsLevelUnlocked();
            levelCompleted = levelStats.WasLevelComplete();

            UpdateLuckyLetters();

            UpdateShamrock();
    		
            UpdateBorder(regionIndex);

            UpdateLock();
        }

        public void HideSockets()
        {
            ShamrockDisplay.SetActive(false);
        }

        public void ShowSockets()
        {
            ShamrockDisplay.SetActive(true);
        }

        /// <summary>
        /// Re-applies the lock state on every enable, using the flags as they were last set. Before
        /// any UpdateLayout both flags are false, so the button shows as locked.
        /// </summary>
        void OnEnable()
        {
            UpdateLock();
        }

        void Awake()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Sets a fixed world rotation of 180 degrees about Y, not a rotation that depends on
            // the camera.
            if (_rotateToCamera)
                this.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        }
    }
}
