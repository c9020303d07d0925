/*
 * Builds one region's level lookup from all LevelMeta assets in the region's subfolder. The list
 * keeps load order and includes entries with an empty Scene. The case-insensitive dictionary skips
 * those, and a later duplicate Scene overwrites an earlier one.
 */
using Playful.SuperLucky.Global;
using System.Collections.Generic;
using UnityEngine;


namespace Playful.SuperLucky.WorldMap
{
    

    public class RegionInfo
    {
        private const string RegionHubPostfix = "_hub";

        string _region;

        Dictionary<string, LevelInfo> _levelInfo = new Dictionary<string, LevelInfo>(System.StringComparer.OrdinalIgnoreCase);
        List<LevelInfo> _levelInfoList = new List<LevelInfo>();

        public RegionInfo(string region)
        {
            _region = region;

            LevelMeta[] metaArray = LevelMeta.LoadAllInSubDirectory(_region);
            for (int i = 0; i < metaArray.Length; ++i)
            {
                if(metaArray[i] != null)
                {
                    _levelInfoList.Add(metaArray[i].LevelInfo);
                }
            }

            foreach (LevelInfo info in _levelInfoList)
            {
                if (string.IsNullOrEmpty(info.Scene))
                    continue;

                _levelInfo[info.Scene] = info;
            }
        }

        public int LevelInfoCount
        {
            get { return _levelInfoList.Count; }
        }

        public string Region
        {
            get { return _region; }
        }

        public LevelInfo GetLevelInfoAt(int index)
        {
            // The List indexer throws for an index outside 0 to LevelInfoCount - 1.
            return _levelInfoList[index];
        }

        public LevelInfo GetLevelInfo(string levelName)
        {
            if (string.IsNullOrEmpty(levelName))
                return null;

            // A scene path is reduced to its scene name first, so a full path and a bare name find
            // the same entry; a miss returns null.
            string levelNameOnly = GameScenesInterface.GetSceneNameFromScenePath(levelName);

            LevelInfo info = null;
            _levelInfo.TryGetValue(levelNameOnly, out info);
            return info;
        }

        public LevelInfo GetRegionHubLevel()
        {
            // Returns the first level in load order whose Scene contains "_hub" anywhere, in any
            // case, or null if none does.
            foreach (LevelInfo levelInfo in _levelInfoList)
            {
                int index = levelInfo.Scene.IndexOf(RegionHubPostfix, System.StringComparison.OrdinalIgnoreCase);

                if(index>=0)
                {
                    return levelInfo;
                }
            }
            return null;
        }
    }
}
