/*
 * Loads LevelToLoad with _LoadType when the player's action button is pressed, polling each frame
 * until a player controller with input exists.
 */
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
	public class UILoadLevelOnButtonPress : MonoBehaviour
	{
		public string			LevelToLoad;
		[SerializeField]
		public GameHook.LoadType _LoadType = GameHook.LoadType.Reload;
		
		/// <summary>
		/// Once set, later presses start no second load.
		/// </summary>
		bool _startedLoad = false;

		void Update()
		{
			if (_startedLoad)
				return;
		
			if (Playful.SuperLucky.Gameplay.Player.PlayerController.Instance == null || Playful.SuperLucky.Gameplay.Player.PlayerController.Instance.Input == null)
				return;

			if (Playful.SuperLucky.Gameplay.Player.PlayerController.Instance.Input.ActionButtonDown)
			{
				_startedLoad = true;
				GameHook.Instance.LoadScene(LevelToLoad, _LoadType);
			}
		}
	}
}
