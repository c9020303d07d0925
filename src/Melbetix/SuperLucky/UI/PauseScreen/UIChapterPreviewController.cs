/*
 * On enable, hides every chapter preview and shows the one whose id matches the world map's
 * current region. It shows the collectibles panel only for non-hub levels with more than one
 * shamrock. On disable, it hides all previews and the collectibles panel again. If no
 * IWorldMapManager resolves, enabling changes nothing.
 */
using Playful.Unity.Config;
using Playful.SuperLucky.WorldMap;
using UnityEngine;

namespace Playful.SuperLucky.UI.PauseScreen
{
    public class UIChapterPreviewController : MonoBehaviour
    {
        [System.Serializable]
        private class ChapterPreview
        {
            [SerializeField]
            private string _chapterId;
            [SerializeField]
            private GameObject _previewRoot;
            [SerializeField]
            private GameObject _titleImage;

            public bool IsChapter(string chapterId)
            {
                // Ids match ordinally while ignoring case, so "Chapter1" equals "chapter1".
                return string.Compare(_chapterId, chapterId, System.StringComparison.OrdinalIgnoreCase) == 0;
            }

            public void Enable(bool enable)
            {
                _previewRoot.SetActive(enable);
                _titleImage.SetActive(enable);
            }
        }

        [SerializeField]
        private GameObject _previewsRoot;
        [SerializeField]
        private ChapterPreview[] _chapterPreviews;
        [SerializeField]
        private GameObject _collecteablesRoot;

        void OnEnable()
        {
            IWorldMapManager worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            if (worldMapManager != null)
            {
                // Resetting first keeps at most one preview visible.
                ResetAllPreviews();
                ShowPreview(worldMapManager.GetCurrentRegionId());
                
                LevelInfo levelInfo = worldMapManager.GetCurrentLevelInfo();
                // Missing level info counts as zero shamrocks, which hides the collectibles panel
                // after the error below is logged.
                int numShamrocks = levelInfo != null ? levelInfo.NumberOfShamrocksInLevel : 0;

                if (levelInfo == null)
                {
                    Playful.Unity.Debug.DebugPlayful.LogError("UIShamrockCounter - Level Info is NULL for: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene());
                }
                
                // For example, a non-hub level with exactly one shamrock still hides the panel.
                _collecteablesRoot.SetActive(!worldMapManager.IsCurrentLevelRegionHub() && numShamrocks > 1);
            }
        }

        void OnDisable()
        {
            ResetAllPreviews();
            _collecteablesRoot.SetActive(false);
        }

        /// <summary>
        /// An unknown region id leaves the previews root hidden, as ResetAllPreviews left it.
        /// </summary>
        private void ShowPreview(string chapterId)
        {
            ChapterPreview preview = GetChapterPreview(chapterId);
            if (preview != null)
            {
                _previewsRoot.SetActive(true);
                preview.Enable(true);
            }
        }

        private void ResetAllPreviews()
        {
            for (int i = 0; i < _chapterPreviews.Length; i++)
            {
                _chapterPreviews[i].Enable(false);
            }
            _previewsRoot.SetActive(false);
        }

        /// <summary>
        /// Returns the first entry whose id matches, or null if none does.
        /// </summary>
        private ChapterPreview GetChapterPreview(string chapterId)
        {
            for (int i = 0; i < _chapterPreviews.Length; i++)
            {
                if (_chapterPreviews[i].IsChapter(chapterId))
                {
                    return _chapterPreviews[i];
                }
            }
            return null;
        }
    }
}
