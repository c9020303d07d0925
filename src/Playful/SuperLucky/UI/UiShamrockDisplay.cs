/*
 * Shows a shamrock counter that switches between a hub or table display and an in-level display.
 * The most recently started instance becomes the static Instance and deactivates the earlier one.
 * Display mode is re-evaluated on start, after all scenes load, when a swoosh is added, and on the
 * next Update after MarkDirty. Counts come from a registered UiShamrockOverride when present,
 * otherwise from the world map manager.
 */
using System.Collections;
using Playful.SuperLucky.WorldMap;
using TMPro;
using UnityEngine;
using Playful.Unity.Config;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;

namespace Playful.SuperLucky.Ui
{
	public class  UiShamrockDisplay : MonoBehaviour
	{

		[SerializeField] private Animator _animator = null;
		[SerializeField] private ParticleSystem _glowParticle = null;

		[Header("In Hub")]
		[SerializeField] private GameObject _inHubDisplay = null;
		[SerializeField] private TextMeshPro _collectedText = null;
		[SerializeField] private TextMeshPro _totalText = null;

		[Header("In Level")]
		[SerializeField] private GameObject _inLevelDisplay = null;

		// We need the ability to override the Hub Icon for some minigames to show key object count instead of clovers
		[SerializeField] private GameObject _customHubIcon = null;
		[SerializeField] private GameObject _normalHubIcon = null;

		/// <summary>
		/// Static, so it outlives instances; UiShamrockOverride sets and clears it on enable and
		/// disable.
		/// </summary>
		private static UiShamrockDisplay _instance = null;
		private static UiShamrockOverride _customCountOverride = null;
		
		private string _chapterName = null;
		private IWorldMapManager _worldMapManager = null;
		
		private int _pendingSwooshes = 0;
		
		/// <summary>
		/// Static so MarkDirty works without an instance reference; the first Update to see it
		/// clears it.
		/// </summary>
		private static bool _isDirty = false;

		public static UiShamrockDisplay Instance
		{
			get { return _instance; }
		}

		private void Start()
		{
			// The previous instance is only deactivated, not destroyed, so only the newest one is
			// shown and referenced.
			if (_instance != null)
			{
				_instance.gameObject.SetActive(false);
			}

			_instance = this;
			gameObject.SetActive(true);

			_worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
			GameConfiguration.OnAllScenesLoaded += OnLevelChanged;
			
			UpdateDisplayMode();
		}

		private void OnDestroy()
		{
			GameConfiguration.OnAllScenesLoaded -= OnLevelChanged;
		}

		private void Update()
		{
			if (_isDirty)
			{
				_isDirty = false;
				UpdateDisplayMode();
			}
		}

		public void AddPendingSwoosh()
		{
			_pendingSwooshes++;
			UpdateDisplayMode();
		}

		public void NotifySwooshComplete()
		{
			if (_pendingSwooshes > 0)
			{
				_pendingSwooshes--;
			}

			// ShowIfInHub, and ShowIfInTable only when that returns false, also set Paused,
			// visibility and visuals as a side effect; the glow plays only when an animator
			// exists.
			if (ShowIfInHub() || ShowIfInTable())
			{
				if (_animator != null)
				{
					_animator.SetTrigger("PauseBloop");
					if (_glowParticle != null)
					{
						_glowParticle.Play();
					}
				}
			}
		}

		/// <summary>
		/// The mode update may wait for the profile to load; the pending count is reset and visuals
		/// refreshed regardless.
		/// </summary>
		private void OnLevelChanged()
		{
			UpdateDisplayMode();
			_pendingSwooshes = 0;
			UpdateVisual();
		}

		public void ForceRefresh()
		{
			UpdateVisual();
		}

		private void OnScaleOutFinished()
		{
			gameObject.SetActive(false);
		}

		private void DisableVisual()
		{
			if (_animator != null)
			{
				_animator.SetBool("ScaleOut", true);
			}
		}

		/// <summary>
		/// Resolves the world map manager again instead of using the cached field and leaves the
		/// text untouched if it is unavailable; the custom and normal hub icons are toggled to
		/// match the count source.
		/// </summary>
		private void UpdateText()
		{
			var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();

			if (worldMapManager == null)
			{
				return;
			}

			int total;
			int currentRegionCollectedShamrockCount = 0;
			if (_customCountOverride != null)
			{
				total = _customCountOverride.GetTotal();
				currentRegionCollectedShamrockCount = _customCountOverride.GetCollected();

				if (_customHubIcon != null && !_customHubIcon.activeSelf)
				{
					_customHubIcon.SetActive(true);
				}
				
				if (_normalHubIcon != null && _normalHubIcon.activeSelf)
				{
					_normalHubIcon.SetActive(false);
				}
			}
			else
			{
				total = worldMapManager.GetCurrentRegionTotalShamrockCount();
				currentRegionCollectedShamrockCount = worldMapManager.GetCurrentRegionCollectedShamrockCount();
				
				if (_normalHubIcon != null && !_normalHubIcon.activeSelf)
				{
					_normalHubIcon.SetActive(true);
				}
				
				if (_customHubIcon != null && _customHubIcon.activeSelf)
				{
					_customHubIcon.SetActive(false);
				}
			}
			// E.g. 3 collected of 12 shows "3/12".
			_totalText.text = string.Format("{0}/{1}", currentRegionCollectedShamrockCount, total);
		}

		/// <summary>
		/// Records the chapter but reads counts through the cached manager; an active override
		/// still takes precedence over the chapter's counts.
		/// </summary>
		public void UpdateTextForChapter(string chapterName)
		{
			_chapterName = chapterName;

			int total;
			int collectedCount = 0;
			if (_customCountOverride != null)
			{
				total = _customCountOverride.GetTotal();
				collectedCount = _customCountOverride.GetCollected();
			}
			else
			{
				total = _worldMapManager.GetRegionTotalShamrockCount(chapterName);
				collectedCount = _worldMapManager.GetRegionCollectedShamrockCount(chapterName);
			}
			_totalText.text = string.Format("{0}/{1}", collectedCount, total);
		}

		private bool ShowIfInHub()
		{
			bool inHub = GameConfiguration.IsInHub;
			
			if (_animator != null)
			{
				_animator.SetBool("Paused", inHub);
			}

			gameObject.SetActive(inHub);

			UpdateVisual();

			if (inHub)
			{
				UpdateText();
			}

			return inHub;
		}
		/// <summary>
		/// Same as ShowIfInHub but keyed on the table, with no text refresh.
		/// </summary>
		private bool ShowIfInTable()
		{
			bool inHub = GameConfiguration.IsInTable;
			
			if (_animator != null)
			{
				_animator.SetBool("Paused", inHub);
			}

			gameObject.SetActive(inHub);

			UpdateVisual();

			return inHub;
		}

		private void UpdateDisplayMode()
		{
			StartCoroutine(UpdateDisplayModeCoroutine());
		}
		
		private IEnumerator UpdateDisplayModeCoroutine()
		{
			// Wait until records are loaded before deciding which display mode to show.
			while (!SuperLuckyRecordManager.IsProfileLoaded)
			{
				yield return null;
			}

			// Each ShowIf call runs only when its matching flag is set; outside both modes the
			// in-level display is shown.
			bool inHub = (GameConfiguration.IsInHub && ShowIfInHub());
			bool inTable = (GameConfiguration.IsInTable && ShowIfInTable());

			_inHubDisplay.SetActive(inHub || inTable);
			_inLevelDisplay.SetActive(!inHub && !inTable);
		}

		/// <summary>
		/// Forces the object active, refreshes each UiCollectedItem under the in-level display,
		/// then fires Changed on the animator.
		/// </summary>
		private void UpdateVisual()
		{
			gameObject.SetActive(true);

			for (int i = 0; i < _inLevelDisplay.GetComponentsInChildren<UiCollectedItem>().Length; ++i)
			{
				UiCollectedItem uiCollectedItem = _inLevelDisplay.GetComponentsInChildren<UiCollectedItem>()[i];
				uiCollectedItem.UpdateVisual();
			}

			if (_animator != null && gameObject.activeSelf)
			{
				_animator.SetTrigger("Changed");
			}
		}

		private void ShowInternal(bool show)
		{
			if (show)
			{
				UpdateVisual();
			}
		}
		
		private void ShowPauseInternal(bool show)
		{
			// Ignore pause requests while in the hub or at the table.
			if (ShowIfInHub() || ShowIfInTable())
			{
				return;
			}

			// Unpausing only clears Paused and fires Unpaused; the object is not deactivated here.
			if (show)
			{
				gameObject.SetActive(true);
			}
			
			if (_animator != null)
			{
				_animator.SetBool("Paused", show);
				if (!show)
				{
					_animator.SetTrigger("Unpaused");
				}
			}
		}
		
		public static void Show(bool show)
		{
			if (_instance != null)
			{
				_instance.ShowInternal(show);
			}
		}
		
		public static void ShowPause(bool show)
		{
			if (_instance != null)
			{
				_instance.ShowPauseInternal(show);
			}
		}

		/// <summary>
		/// Passing null returns counting to the world map manager.
		/// </summary>
		public static void SetCustomOverride(UiShamrockOverride custom)
		{
			_customCountOverride = custom;
		}

		public static void MarkDirty()
		{
			_isDirty = true;
		}
	}
}
