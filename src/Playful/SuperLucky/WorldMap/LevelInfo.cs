/*
 * Serializable per-level data with lazily cached values derived from it. Art textures are loaded
 * once through ResourceLoader, the name is localized through I2 LocalizationManager, and coin
 * maxima are summed over Scene and LinkedScenes through CoinTally.Instance. Caches are never
 * reset, so changing Art, RightPageArt, LocalizationKey or LinkedScenes after the first read has
 * no effect.
 */
using I2.Loc;
using Playful.SuperLucky.Achievements;
using Playful.Unity.Storage;
using System.Collections.Generic;
using UnityEngine;


namespace Playful.SuperLucky.WorldMap
{
    [System.Serializable]
    public class LevelInfo
    {
        public string Scene;
        public bool OptimizationIsMinorScene = false;
        public string LocalizationKey;
        public Material MenuPreviewMaterial;
        public Material MenuPreviewTitleMaterial;
        public string Preview;
        public string LockedText;
        public string UnlockedText;
        public List<string> StoryText = new List<string>();
        public int Keys;
        public int NumberOfShamrocksInLevel;
        public string Art;
        public string RightPageArt;
        public bool IsMain;
        public bool IsBoss;
        public bool IsStory;
        public bool IsGate;
        public int ShamrockCountRequirement;
        public string SectionEnd;
        public string GateText;
        public string Subtitle;
        public float TitleCardDisplayStartDelay = -1;
        public float TitleCardDurationBeforeFadeOut = -1;

        public enum TitleCardDisplayMode
        {
            None,
            Automatic,
            Manual
        }
        public TitleCardDisplayMode TitleCardMode;
        public List<string> LinkedScenes = new List<string>();
        public AchievementTable.Achievements AchievementToUnlockOnCompletion;

        // Cached data
        private Texture _artAsset = null;
        /// <summary>
        /// The separate flag caches a failed load too, so a missing texture is not looked up on
        /// every access.
        /// </summary>
        private bool _triedForArtAsset = false;
        private Texture _artAssetRight = null;
        private bool _triedForArtAssetRight = false;
        private string _localizedName = null;
        /// <summary>
        /// -1 marks "not yet calculated"; any value of 0 or more is cached.
        /// </summary>
        private int _maximumShimmers = -1;
        private int _maximumSpecials = -1;
   
        /// <summary>
        /// Returns true whatever Keys holds.
        /// </summary>
        public bool HasSingleKey
        {
            get
            {
                // There are no more multi-key levels
                return true;
            }
        }

        // This is for all the art stuff in the pause menu.
        public Texture ArtAsset
        {
            // The first read loads Art and caches it; the result is null if nothing loads or the
            // asset is not a Texture.
            get
            {
                if (!_triedForArtAsset)
                {
                    _triedForArtAsset = true;
                    _artAsset = ResourceLoader.Load(Art) as Texture;
                }

                return _artAsset;
            }
        }

        public Texture ArtAssetRight
        {
            get
            {
                if (!_triedForArtAssetRight)
                {
                    _triedForArtAssetRight = true;
                    _artAssetRight = ResourceLoader.Load(RightPageArt) as Texture;
                }

                return _artAssetRight;
            }
        }

        /// <summary>
        /// Calculated on first read; for example, 10 coins in Scene plus linked scenes with 3 and 5
        /// gives 18.
        /// </summary>
        public int MaximumShimmers
        {
            get
            {
                if (_maximumShimmers < 0)
                {
                    CalculateMaximumShimmers();
                }
                return _maximumShimmers;
            }
        }

        public int MaximumSpecials
        {
            get
            {
                if (_maximumSpecials < 0)
                {
                    CalculateMaximumSpecials();
                }
                return _maximumSpecials;
            }
        }

        // Localized string names (I know this already is localized but it could possibly fail, if it does try again next time)
        public string GetLocalizedName()
        {
            // A failed lookup stores LocalizationKey itself, so later calls return the key without
            // looking again. A new lookup happens only while the cached value is null or empty.
            if (string.IsNullOrEmpty(_localizedName))
            {
                if (!LocalizationManager.TryGetTermTranslation(LocalizationKey, out _localizedName))
                {
                    _localizedName = LocalizationKey;//I believe this is the fallback that localization uses (never fails)
                }
            }
            return _localizedName;
        }

        /// <summary>
        /// Starts from the coin count of Scene and adds the count for each linked scene; this
        /// requires CoinTally.Instance to exist at first read.
        /// </summary>
        private void CalculateMaximumShimmers()
        {
            CoinTally coinTally = CoinTally.Instance;

            _maximumShimmers = coinTally.GetCoinsForScene(Scene);
            for (int i = 0; i < LinkedScenes.Count; i++)
            {
                _maximumShimmers += coinTally.GetCoinsForScene(LinkedScenes[i]);
            }
        }

        /// <summary>
        /// Same summation as CalculateMaximumShimmers, using special coin counts.
        /// </summary>
        private void CalculateMaximumSpecials()
        {
            CoinTally coinTally = CoinTally.Instance;

            _maximumSpecials = coinTally.GetSpecialCoinsForScene(Scene);
            for(int i = 0; i < LinkedScenes.Count; ++i)
            {
                _maximumSpecials += coinTally.GetSpecialCoinsForScene(LinkedScenes[i]);
            }
        }
    }
}
