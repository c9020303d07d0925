/*
 * Two-step skip: the first progress key press shows the prompt, the second starts loading the
 * configured level, once.
 */
using UnityEngine;
using Playful.SuperLucky.Input;

namespace Playful.SuperLucky.Ui
{
	public class UiShowSkipButton : MonoBehaviour
	{
		[SerializeField] private GameObject _buttonPrompt = null;
		[SerializeField] private string _levelToLoadTo = null;

		private int _timesPressed = 0; 
		private bool _loadingLevel = false;

		private void Start()
		{
			_timesPressed = 0;
			_loadingLevel = false;
		}

		private void Update()
		{
			if (GlobalInputManager.IsProgressKeyDown && !_loadingLevel)
			{
				if (_timesPressed >= 1 && !_loadingLevel)
				{
					// The flag is set even when the level name is empty, so nothing loads and
					// later presses have no effect.
					_loadingLevel = true;
					if(!string.IsNullOrEmpty(_levelToLoadTo))
						StartCoroutine(Game.LoadLevelAsync(_levelToLoadTo));
				}
				_timesPressed++;
				_buttonPrompt.SetActive(true);
			}		
		}


	}
}
