/*
 * Shows either a one-clover or a four-clover level display based on the current level's shamrock
 * count from the world map manager, re-evaluating at start and on every after_load_level event.
 */
using Playful.SuperLucky.WorldMap;
using UnityEngine;
using UnityEngine.SceneManagement;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.SuperLucky.Global;
public class UIShamrockCounter : MonoBehaviour
{
	[SerializeField] private GameObject _oneCloverLevelDisplay = null;
	[SerializeField] private GameObject _fourCloverLevelDisplay = null;
	
	private IWorldMapManager _worldMapManager = null;
	
	private void Start()
	{
		_worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
		ApplicationEvents.Node.RegisterEventHandler("after_load_level", OnLevelChanged);
		OnLevelChanged();
	}

	private void OnDestroy()
	{
		// Skips unregistering when ApplicationEvents has no instance.
		if (ApplicationEvents.HasInstance)
		{
			ApplicationEvents.Node.RemoveEventHandler("after_load_level", OnLevelChanged);
		}
	}

	private void OnLevelChanged()
	{
		// Without a manager both displays are hidden.
		if (_worldMapManager == null)
		{
			DebugPlayful.LogError("World map manager is null: UIShamrockCounter - " +this.gameObject.name);
			_oneCloverLevelDisplay.SetActive(false);
			_fourCloverLevelDisplay.SetActive(false);
			return;
		}
		
		LevelInfo li = _worldMapManager.GetCurrentLevelInfo();
		// Missing level info counts as zero clovers, which hides both displays after an error is
		// logged.
		int numClovers = li != null ? li.NumberOfShamrocksInLevel : 0;
		
		if(li == null)
			DebugPlayful.LogError("UIShamrockCounter - Level Info is NULL for: "+SceneManager.GetActiveScene());
		
		// Only exactly 1 or 4 shows a display; e.g. 3 clovers hides both.
		if (numClovers == 1)
		{
			_oneCloverLevelDisplay.SetActive(true);
			_fourCloverLevelDisplay.SetActive(false);
		}
		else if (numClovers == 4)
		{
			_oneCloverLevelDisplay.SetActive(false);
			_fourCloverLevelDisplay.SetActive(true);
		}
		else
		{
			_oneCloverLevelDisplay.SetActive(false);
			_fourCloverLevelDisplay.SetActive(false);
		}
	}
}
