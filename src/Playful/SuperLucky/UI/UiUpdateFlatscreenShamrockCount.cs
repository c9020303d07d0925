/*
 * Shows the current level's collected and total shamrock counts on two text fields; Start sets
 * both, and the public update methods refresh them while the current level is the active scene.
 */
using Playful.SuperLucky.Records;
using Playful.SuperLucky.WorldMap;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Playful.SuperLucky.Ui
{
  public class UiUpdateFlatscreenShamrockCount : MonoBehaviour
  {
    [SerializeField] private TextMeshPro _collectedText;
    [SerializeField] private TextMeshPro _totalText;

    IWorldMapManager _worldMapManager;
    LevelInfo _levelInfo;

    int _shamrocksCollected = 0;

    private string NumberOfShamrocksCollected()
    {
      _shamrocksCollected = 0;

      // Checks the item ids shamrock1 to shamrockN; example: with N=3 and only shamrock2
      // collected, the text is "1".
      for(int i = 0; i < _levelInfo.NumberOfShamrocksInLevel; i++)
      {
        if (SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem("shamrock" +(i+1)))
          _shamrocksCollected++;
      }

      return _shamrocksCollected.ToString();
    }
    
    private string NumberOfShamrocksInLevel()
    {
      if (_levelInfo != null)
        return _levelInfo.NumberOfShamrocksInLevel.ToString();

      // Without level info the total falls back to "1".
      return "1";
    }

    public void Start()
    {
      _worldMapManager = Unity.Config.TypeRegistry.Resolve<IWorldMapManager>();
      _levelInfo = _worldMapManager.GetCurrentLevelInfo();

      _shamrocksCollected = 0;

      if(_collectedText != null)
        _collectedText.text = NumberOfShamrocksCollected();

      if(_totalText != null)
        _totalText.text = _levelInfo.NumberOfShamrocksInLevel.ToString();
    }

    public void UpdateTotalShamrockCount()
    {
      // Updates only when the current level id matches the active scene name, ignoring case.
      if (_worldMapManager.GetCurrentLevelId().Equals(SceneManager.GetActiveScene().name, System.StringComparison.OrdinalIgnoreCase))
        _totalText.text = NumberOfShamrocksInLevel();
    }

    public void UpdateCollectedShamrockCount()
    {
      if (_worldMapManager.GetCurrentLevelId().Equals(SceneManager.GetActiveScene().name, System.StringComparison.OrdinalIgnoreCase))
        _collectedText.text = NumberOfShamrocksCollected();
    }
  }
}
