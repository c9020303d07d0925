/*
 * A ScriptableObject asset under Resources at Prefabs/LevelMeta/ wraps a LevelInfo with modes,
 * time trial, presents, DLC and LOD settings. Load fetches one asset by scene name, and
 * LoadAllInSubDirectory fetches a whole folder, as RegionInfo does per region.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using UnityEngine;
using Playful.Unity.Debug;

// This is placed in the Resources folder to read/write the data published from game in the "Resources" directory.
namespace Playful.SuperLucky.WorldMap
{
    [CreateAssetMenu(fileName = "LevelMeta", menuName = "Level Meta Asset", order = 1)]
    public class LevelMeta : ScriptableObject
    {
        public const string LevelMetaFolder = "Prefabs/LevelMeta/";
        public const string HadPresentPrefix = "had_book_";

        public LevelType levelType;
        public LevelInfo LevelInfo;
        public bool SupportsTimeTrial;
        public TimeTrialInfo TimeInfo;
        public List<string> Modes = new List<string>();
        public List<string> Presents = new List<string>();
        public DownloadableContentStateManager.DlcPackageId DlcRequirement;
        public Sprite FrontEndSprite;
        public GlobalLodConfiguration GlobalLodOverride;
        public GlobalLodConfiguration GlobalLodOverrideCutscene;

        /// <summary>
        /// Null or empty mode gives false. "normal" in any case is always true, and any other mode
        /// is searched case-insensitively in Modes.
        /// </summary>
        public bool HasMode(string mode)
        {
            bool result = false;

            // Normal exists by default.
            if (!string.IsNullOrEmpty(mode))
            {
                if (string.Equals(mode, "normal", StringComparison.OrdinalIgnoreCase))
                   result = true;
                else
                {
                    int foundIndex = Modes.FindIndex(j => string.Equals(j, mode, StringComparison.OrdinalIgnoreCase));
                    result = foundIndex != -1;
                }
            }

            return result;
        }

        public static LevelMeta Load(string sceneName)
        {
            // A scene named "Example" resolves to "Prefabs/LevelMeta/Example". On a miss an error
            // is logged and null is returned.
            LevelMeta meta = Resources.Load<LevelMeta>(LevelMetaFolder + sceneName);

            if (meta == null)
            {
                DebugPlayful.LogError("No level meta object for " + sceneName);
            }

            return meta;
        }

        public static LevelMeta[] LoadAllInSubDirectory(string subDirectory)
        {
            LevelMeta[] metaArray = Resources.LoadAll<LevelMeta>(LevelMetaFolder + subDirectory);

            if (metaArray == null)
            {
                DebugPlayful.LogError("No level meta for subdirectory "+ subDirectory);
            }

            return metaArray;
        }
    }
}
