/*
 * A map node that stands for a chapter. Its scene is the hub level of the world-map region named
 * by _chapterName. Every failed lookup logs an error and returns an empty string. OnUseConfirm
 * treats an empty string as a reason not to call the use callback, and otherwise passes the scene
 * name to it.
 */
using System;
using Playful.Unity.Debug;
using Playful.SuperLucky.WorldMap;
using UnityEngine;

namespace Playful.SuperLucky.Ui.MapScreen
{
    public class MapChapterNode : MapNode
    {
        /// <summary>
        /// Must match a key in the world map manager's region lookup, or GetSceneName returns
        /// empty.
        /// </summary>
        [SerializeField]
        [Tooltip("Ex: chapter_a, chapter_b, etc")]
        private string _chapterName;
        public string ChapterName { get { return _chapterName; } }

        public override string GetSceneName()
        {
            // The base result is discarded; the base version returns an empty string.
            base.GetSceneName();

            var worldMapManager = Unity.Config.TypeRegistry.Resolve<IWorldMapManager>();
            if (worldMapManager == null)
            {
                DebugPlayful.LogError("ChapterNode.DeriveSceneName: IWorldMapManager is null!");
                return String.Empty;
            }
            var regionInfoLookup = worldMapManager.GetAllRegionInfos();
            if (regionInfoLookup == null)
            {
                DebugPlayful.LogError("ChapterNode.DeriveSceneName: IWorldMapManager.GetAllRegionInfos is null!");
                return String.Empty;
            }
            RegionInfo regionInfo;
            if (regionInfoLookup.TryGetValue(_chapterName, out regionInfo) == false || regionInfo == null)
            {
                DebugPlayful.LogError("ChapterNode.DeriveSceneName: IWorldMapManager is null!");
                return String.Empty;
            }
            LevelInfo hubLevelInfo = regionInfo.GetRegionHubLevel();
            if (hubLevelInfo == null)
            {
                DebugPlayful.LogError("ChapterNode.DeriveSceneName: No hub level!");
                return String.Empty;
            }
            // The region's hub level scene is what the map loads for this chapter.
            return hubLevelInfo.Scene;
        }

        protected override void OnUseConfirm()
        {
            // A GameHook instance must exist before the node can be used, although the scene name
            // is handed to the callback and not to the hook.
            if( GameHook.Instance == null )
            {
                DebugPlayful.LogError("ChapterNode.UseNode: No GameHook.Instance! Can't load hub!");
                return;
            }

            var sceneName = GetSceneName();
            if( string.IsNullOrEmpty( sceneName ))
            {
                DebugPlayful.LogError("ChapterNode.UseNode: sceneName is null or empty");
                return;
            }

            // The callback was stored by UseNode, either directly or through the confirm dialog,
            // before this runs.
            _usedNodeCallback(sceneName);
        }
    }
}
