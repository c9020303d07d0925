/*
 * Shows the current hub's chapter title card as an image, reusing the sprites already placed in
 * the pause menu prefab. Once all scenes are loaded it reads one sprite per chapter from a fixed
 * transform path in that prefab, then enables the image only when the current scene is a hub and
 * positions and sizes it from per-chapter tables. The three tables are parallel arrays indexed by
 * chapter index and hold six entries each.
 */
using UnityEngine;
using UnityEngine.UI;
using Playful.SuperLucky.WorldMap;
using Playful.SuperLucky.Global;
using Playful.Unity.Config;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Ui
{
  public class UIHubTitleCard : MonoBehaviour
  {
    private const string kCommonPathToTitleCardLocation = "Visual/Book/Book_Control/transform1/bone_spine/bone_pages_back01/bone_pages_back02/bone_pages_back03/RightPage/ChapterSelectPreview/";

    [SerializeField] private Image _targetImage;

    private Sprite[] _hubTitleCardSprites;

    /// <summary>
    /// Appended to kCommonPathToTitleCardLocation to find each chapter's preview title inside the
    /// pause menu prefab.
    /// </summary>
    private string[] HubTitleCardPauseMenuLocationPath =
    {
      "SkyCastle_Preview/PreviewTitle",
      "VeggieVillage_Preview/PreviewTitle",
      "HolidayCanyon_Preview/PreviewTitle",
      "Spookington_Preview/PreviewTitle",
      "GillyIsland_Preview/PreviewTitle",
      "Foxington_Preview/PreviewTitle"
    };

    /// <summary>
    /// Side length of the square image per chapter.
    /// </summary>
    private float[] HubTitleCardSize =
    {
      300.0f,
      300.0f,
      300.0f,
      256.0f,
      300.0f,
      300.0f
    };

    private Vector2[] HubTitleCardPositions =
    {
      new Vector2(-5, 42),
      new Vector2(10, 42),
      new Vector2(30, 42),
      new Vector2(30, 42),
      new Vector2(5, 42),
      new Vector2(-10, 42)
    };

    private void Awake()
    {
      // The handler is removed in OnDestroy so a destroyed card is not called back.
      GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
    }

    private void OnDestroy()
    {
      GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
    }

    private void OnAllScenesLoaded()
    {
      InitTitleCardSprites();
      UpdateTitleCard();
    }

    private void InitTitleCardSprites()
    {
      // Sprites are loaded once and reused on later scene loads.
      if (_hubTitleCardSprites != null && _hubTitleCardSprites.Length > 0)
        return;

      _hubTitleCardSprites = new Sprite[HubTitleCardPauseMenuLocationPath.Length];

      // Load pause menu
      GameObject pawsMenu = GameDB.GetPrefab("UI/UIPawsMenu");
      if (pawsMenu == null)
      {
        DebugPlayful.LogError("UIHubTitleCard: Failed to load PawsMenu prefab");
        return;
      }

      // Figure out the path to the card sprites
      for (int i = 0; i < HubTitleCardPauseMenuLocationPath.Length; ++i)
      {
        Transform trCard = pawsMenu.transform.Find(kCommonPathToTitleCardLocation + HubTitleCardPauseMenuLocationPath[i]);
        // A missing path is logged and leaves that chapter's sprite null.
        if (trCard == null)
        {
          DebugPlayful.LogErrorFormat("UIHubTitleCard: Failed to find Hub Title Card at path <{0}>", kCommonPathToTitleCardLocation + HubTitleCardPauseMenuLocationPath[i]);
          continue;
        }

        // Get the sprite from the card
        _hubTitleCardSprites[i] = trCard.GetComponent<Image>().sprite;
      }
    }

    private void UpdateTitleCard()
    {
      IWorldMapManager wmm = TypeRegistry.Resolve<IWorldMapManager>();
      // Returns without touching the image if no world map manager is registered.
      if (wmm == null)
      {
        DebugPlayful.LogError("UIHubTitleCard: Failed to find world map manager");
        return;
      }

      int chapterIndex;
      var sceneType = GameScenesInterface.GetSceneTypeAndChapterIndex(GameScenesInterface.InternalLevelName, out chapterIndex);

      // Outside hubs the image is simply disabled; chapter index picks the row of each table only
      // for hubs.
      _targetImage.enabled = (sceneType == GameScenesInterface.SceneType.Hub);
      if (_targetImage.enabled)
      {
        _targetImage.sprite = _hubTitleCardSprites[chapterIndex];
        _targetImage.rectTransform.anchoredPosition = HubTitleCardPositions[chapterIndex];
        // Example: chapter 3 gets a 256 by 256 card anchored at (30, 42).
        _targetImage.rectTransform.sizeDelta = Vector2.one * HubTitleCardSize[chapterIndex];
      }
    }
  }
}
