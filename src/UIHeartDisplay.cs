/*
 * Health display that shows one heart per point of the player's maximum health, keeps a single
 * active board through the static Instance, and scales itself out after a deadline. LateUpdate
 * waits until the scene is ready and one second has passed since level load, then finds the
 * player, builds the hearts once, polls the current health every frame and starts LoseHeartRoutine
 * when it changes. Show and ShowPause move the shared _hideTime deadline; RefreshHearts lays the
 * hearts out and sets ScaleOut once that deadline has passed. During a fall respawn, the routine
 * pins the heart anchor above the player through the screen fade and then eases it back.
 * OnAllScenesLoaded turns heart images off in hub regions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Minigames.Marble;
using Playful.SuperLucky.UI;
using Playful.SuperLucky.WorldMap;
using Playful.Unity;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.UI;

public class UIHeartDisplay : MonoBehaviour
{
    /// <summary>
    /// Seconds used to ease the heart anchor back to its rest position after a respawn.
    /// </summary>
    private const float LerpBackToIdlePositionTime = 0.2f;

    /// <summary>
    /// When set, LateUpdate stops positioning the hearts once the deadline has passed.
    /// </summary>
    public bool _hiding = true;

    [SerializeField]
    private bool _rotateFaceCamera = true;

    /// <summary>
    /// Local x gap between hearts, so heart i sits at 0.25 * i (heart 2 at 0.5); it is also the
    /// screen-space offset used when following the player.
    /// </summary>
    [SerializeField]
    private float _heartSpacing = 0.25f;

    /// <summary>
    /// Units per second that hearts move toward their slots when not placed instantly; a heart 0.25
    /// away takes 0.25 s at the default speed.
    /// </summary>
    [SerializeField]
    private float _heartMoveSpeed = 1.0f;

	[SerializeField]
	private float _durationBeforeHidingAtMaxHealth = 2f;

    [SerializeField]
    private bool _overrideExistingInstance = false;

    [SerializeField]
    private Animator _animator;

	[SerializeField]
	private bool _inheritScaleFromParent;

	[SerializeField]
	private bool _resetRotationAfterSpawn;
	[SerializeField]
	private GameObject _heartPrefab;
	[SerializeField]
	private GameObject _heartBoard;
	[SerializeField]
	private RectTransform _parentRectTransform;
	[SerializeField]
	private Transform _anchorToMoveHeartContainer;

	public static UIHeartDisplay Instance { get; private set; }

	public PlayerController Player { get; private set; }

	public int LastHealthValue { get; private set; }

    public bool Setup { get; private set; }

	private List<UIObjectContainer> _hearts = new List<UIObjectContainer>();

	/// <summary>
	/// Static deadline shared by every board; the starting value of -100 means it has already
	/// passed, so the board starts hidden until Show is called.
	/// </summary>
	public static float _hideTime = -100f;

	private int _previousHealth = -1;

	/// <summary>
	/// Static flag that keeps ScaleOut from being set while paused.
	/// </summary>
	private static bool _isPaused = false;


	/// <summary>
	/// Does nothing once Player is set. It takes the given player or PlayerController.Instance,
	/// records its health, resets the anchor, and runs the health-change handler, which shows the
	/// hearts unless health is 0.
	/// </summary>
	void FindPlayer(PlayerController existingPlayer = null)
	{
		if (Player == null)
		{
			if (existingPlayer == null)
			{
				existingPlayer = PlayerController.Instance;
			}

			Player = existingPlayer;

			if (Player != null)
			{
				LastHealthValue = Player.Health.CurrentHealth;
			}

			_anchorToMoveHeartContainer.localPosition = Vector3.zero;

			OnHealthStateChanged();
		}
	}

	/// <summary>
	/// Creates MaxHealth hearts, all starting full. A prefab with no UIObjectContainer is destroyed
	/// and stops the loop, so fewer hearts may exist than MaxHealth.
	/// </summary>
	void InitializeHearts()
	{
		if (_heartPrefab != null)
		{
			if (Player != null && Player.Health != null)
			{
				for (int i = 0; i < Player.Health.MaxHealth; i++)
				{
					GameObject newHeart = Instantiate(_heartPrefab);
					UIObjectContainer container = HelperFunctions.FindComponent<UIObjectContainer>(newHeart);

					if (container != null)
					{
						Vector3 originalScale = newHeart.transform.localScale;

						// Setting parent this way keeps the world scale, which changes the local
						// scale; restoring originalScale below makes the heart scale with this
						// board instead.
						newHeart.transform.parent = transform;

						if (_inheritScaleFromParent)
						{
							newHeart.transform.localScale = originalScale;
						}

						newHeart.transform.localPosition = Vector3.zero;

						container.On = true;

						UIHeartContainer subContainer = container.GetComponentInChildren<UIHeartContainer>();

						if (subContainer != null)
						{
							subContainer.InheritScaleFromParent = _inheritScaleFromParent;
						}

						//If we're not rotating hearts anymore (because they're locked to the hud board), destroy their facecamera
						if(!_rotateFaceCamera)
						{
							FaceCameraPosition faceCamera = newHeart.GetComponentInChildren<FaceCameraPosition>();
							
							if(faceCamera != null)
							{
								Destroy(faceCamera);
							}
						}

						if(_resetRotationAfterSpawn)
						{
							newHeart.transform.localRotation = Quaternion.identity;
						}

						_hearts.Add(container);
					}
					else
					{
						Destroy(newHeart);
						break;
					}
				}

				RefreshHearts();
			}
		}
		else
		{
			DebugPlayful.LogError("No player!");
		}
	}

	/// <summary>
	/// Setup becomes true only once a player is found, so LateUpdate keeps retrying every frame
	/// until then, and the hearts are built only once.
	/// </summary>
	void InitializeEverything()
	{
		if(!Setup)
		{
			FindPlayer();

			if (Player != null)
			{
				InitializeHearts();

				OnAllScenesLoaded();

				Setup = true;
			}
		}
	}

	/// <summary>
	/// Only one board stays active: a newer board either steps aside and deactivates itself before
	/// it subscribes to anything, or, when it is set to override, deactivates the old board and its
	/// heart board and takes over.
	/// </summary>
	void Start()
	{
		//If the game already has a heart board, just deactivate this board
		if (Instance != null)
		{
			if (_overrideExistingInstance)
			{
				Instance.gameObject.SetActive(false);

				if(Instance._heartBoard != null)
				{
					Instance._heartBoard.SetActive(false);
				}
			}
			else
			{
				gameObject.SetActive(false);
				return;
			}
		}

		Instance = this;

		InitializeEverything();

		GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
	}

	void OnDestroy()
	{
		GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
	}
		
	/// <summary>
	/// A negative overrideTimeToShow uses the default duration; the deadline can only be extended.
	/// </summary>
	public static void Show(float overrideTimeToShow = -1f)
    {
        if(Instance != null)
        {
            Instance.ShowInternal(overrideTimeToShow);
            Instance.RefreshHearts();
        }
    }

    /// <summary>
    /// Setting _hideTime to now first makes ShowInternal with 0 leave the deadline at exactly now,
    /// which cancels any longer pending show: a deadline of now+2 becomes now. With show false, the
    /// fade-in is skipped and the hearts are not moved.
    /// </summary>
    public static void ShowPause(bool show = true)
    {
        if (Instance != null)
        {
            _isPaused = show;
			_hideTime = Time.time;
			Instance.ShowInternal(0f, show);
			Instance.RefreshHearts(show);
        }
    }

	/// <summary>
	/// With instant false, hearts move step by step with MoveTowards. Zeroing y turns the board
	/// only around the vertical axis toward the camera.
	/// </summary>
	private void RefreshHearts(bool visible = true, bool instant = true)
	{
		if (_rotateFaceCamera && visible && UnityEngine.Camera.main != null)
		{
			//Face camera while the board is shown
			Vector3 lookAt = UnityEngine.Camera.main.transform.position - transform.position;
			lookAt.y = 0;
			transform.rotation = Quaternion.LookRotation(lookAt);
		}

		//Move hearts into position; should be shown or not
		for (int i = 0; i < _hearts.Count; i++)
		{
			UIObjectContainer heart = _hearts[i];

			if (visible)
			{
			    Vector3 destination = Vector3.right * (_heartSpacing * i);

                if (instant)
				{
					heart.transform.localPosition = destination;
				}
				else if (heart.transform.localPosition != destination)
				{
					heart.transform.localPosition = Vector3.MoveTowards(heart.transform.localPosition, destination, _heartMoveSpeed * Time.deltaTime);
				}
			}
		}

		//Do fade out if we need to
		if (Time.time > _hideTime && _animator != null)
		{
			if (!_isPaused)
			{
				_animator.SetBool("ScaleOut", true);
			}
		}
	}
    
	private void ShowInternal(float overrideTimeToShow = -1f, bool show = true)
	{
		//Assume we were cleared out from level change
		if (Player == null)
		{
			FindPlayer();
		}

		//Do fade in if we need to
		if (_animator != null && show)
		{
			_animator.SetTrigger("Action");
			_animator.SetBool("ScaleOut", false);
		}

		// Mathf.Max keeps a short request from cutting a longer one: at time 10 with a deadline of
		// 13, a 1 s request gives 11, so the deadline stays 13.
		float desiredHideTime = Time.time + (overrideTimeToShow >= 0f ? overrideTimeToShow : _durationBeforeHidingAtMaxHealth);
		_hideTime = Mathf.Max(desiredHideTime, _hideTime);
	}

	/// <summary>
	/// At zero health the hearts are left untouched.
	/// </summary>
	private void OnHealthStateChanged()
	{
		if (LastHealthValue == 0)
		{
			//Don't do anything after damaging into a loss state.
			return;
		}

		StartCoroutine(LoseHeartRoutine());
	}

	/// <summary>
	/// Checked once at the start: only a fall respawn on a player without a MarbleController moves
	/// the anchor. The routine waits out the fade, follows the player while faded out and for 0.6 s
	/// more, shows the board and animates the hearts. It then waits for the fade to clear, waits
	/// another 0.6 s, and eases the anchor home.
	/// </summary>
	private IEnumerator LoseHeartRoutine()
	{
		if (Player == null || CameraManager.Instance == null)
		{
			yield break;
		}

		bool shouldMoveHeartContainer = Player.IsDoingFallRespawnSequence && Player.GetComponent<MarbleController>() == null;
		
		//Store camera references
		UnityEngine.Camera hudCam = CameraManager.Instance.HudCamera.GetComponentInChildren<UnityEngine.Camera>();
		UnityEngine.Camera mainCam = CameraManager.Instance.GetCameraComponent();
		
		//Wait for screen fade-out to reset hearts. Their position change depends on player falling further off-screen
		while (GlobalFadeController.IsPartiallyFadedOut && !GlobalFadeController.IsFadedOut)
		{
			yield return null;
		}

		if (shouldMoveHeartContainer)
		{
			MoveHeartContainerToPlayerPosition(mainCam, hudCam);
		}
		
		while (GlobalFadeController.IsFadedOut)
		{
			if (shouldMoveHeartContainer)
			{
				MoveHeartContainerToPlayerPosition(mainCam, hudCam);
			}
			yield return null;
		}

		float trackingTime = 0.6f;
		while (shouldMoveHeartContainer && trackingTime > 0f)
		{
			trackingTime -= Time.deltaTime;
			MoveHeartContainerToPlayerPosition(mainCam, hudCam);
			yield return null;
		}
		
		ShowInternal();

		for (int i = 0; i < _hearts.Count; i++)
		{
			var container = _hearts[i];

			var animator = container.Animator;
			if (animator)
			{
				// Heart i counts as full when health is at least i + 1: with 2 health out of 3,
				// hearts 0 and 1 get Gained and heart 2 gets Lost. Every heart is triggered, not
				// only the one that changed.
				if (Player.Health.CurrentHealth >= i + 1)
				{
					animator.SetTrigger("Gained");
				}
				else
				{
					animator.SetTrigger("Lost");
				}
			}
		}
		
		while(GlobalFadeController.IsPartiallyFadedOut)
		{
			if (shouldMoveHeartContainer)
			{
				MoveHeartContainerToPlayerPosition(mainCam, hudCam);
			}
			yield return null;
		}
		
		yield return new WaitForSeconds(0.6f);
		
		if (shouldMoveHeartContainer)
		{
			//Lerp back to zero
			float lerpBackTimer = LerpBackToIdlePositionTime;
			Vector3 startPosition = _anchorToMoveHeartContainer.localPosition;
			// A constant speed that covers the starting distance in 0.2 s: an anchor 100 units
			// away moves at 500 units per second.
			float lerpSpeed = startPosition.magnitude / LerpBackToIdlePositionTime;
			
			while (lerpBackTimer > 0f)
			{
				_anchorToMoveHeartContainer.localPosition = Vector3.MoveTowards(_anchorToMoveHeartContainer.localPosition, Vector3.zero, Time.deltaTime * lerpSpeed);
				lerpBackTimer -= Time.deltaTime;
				yield return null;
			}
		}
	}

	/// <summary>
	/// Takes a point 4 units above PlayerController.Instance, projects it with the main camera,
	/// shifts it left by _heartSpacing pixels, and maps it into _parentRectTransform through the
	/// HUD camera.
	/// </summary>
	void MoveHeartContainerToPlayerPosition(UnityEngine.Camera mainCamera, UnityEngine.Camera hudCamera)
	{
		//First get the world position above the player
		Vector3 worldPosition = PlayerController.Instance.transform.position + Vector3.up * 4f;
		
		//Then convert it to screen space
		Vector3 screenPosition = mainCamera.WorldToScreenPoint(worldPosition);
		
		//Apply UI offset
		screenPosition += Vector3.left * _heartSpacing;
		
		//Then convert screen position to local point in hud rect
		Vector2 hudLocalPosition;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRectTransform,
			screenPosition,
			hudCamera,
			out hudLocalPosition);
		
		//Apply the final movement
		_anchorToMoveHeartContainer.localPosition = new Vector3(hudLocalPosition.x,
			hudLocalPosition.y,
			0f);
	}
    
	/// <summary>
	/// Runs nothing until the scene is ready and at least 1 s has passed since level load. Hearts
	/// are refreshed without snapping, so they glide to their slots.
	/// </summary>
	private void LateUpdate()
	{
		var gameConfiguration = GameConfiguration.Instance;
		if (gameConfiguration == null || !gameConfiguration.IsSceneActiveAndReady)
		return;

		//Pause before turning on in new levels. Keep scene ready check as safety in case this time is too short
		if (Time.timeSinceLevelLoad < 1.0f)
		{
			return;
		}

		//Find stuff when level changes (or when we're initialized)
		if (!Setup)
		{
			InitializeEverything();
		}

		//Redundant function in case the player changed
		if (Player == null)
		{
			FindPlayer();
		}

		if (Player != null)
		{
			bool active = true;

			if (_hiding && Time.time > _hideTime)
			{
				active = false;
			}

			// The health value is stored before the handler runs, so each change starts
			// LoseHeartRoutine only once.
			if (Player.Health.CurrentHealth != LastHealthValue)
			{
				LastHealthValue = Player.Health.CurrentHealth;
				OnHealthStateChanged();
			}

			RefreshHearts(active, false);
		}
	}

	/// <summary>
	/// Hearts are hidden in hub regions and shown everywhere else; this runs at setup and on every
	/// scene-load event.
	/// </summary>
	void OnAllScenesLoaded()
	{
		IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
		
		if(worldMap != null)
		{
			EnableHeartRenderingForHub(!worldMap.IsCurrentLevelRegionHub());
		}
	}

	/// <summary>
	/// Toggles only Image components, including those on inactive children; other renderers and the
	/// board itself are left as they are.
	/// </summary>
	void EnableHeartRenderingForHub(bool enable)
	{
		if(_hearts == null || _hearts.Count == 0)
		{
			return;
		}
		
		for(int i = 0; i < _hearts.Count; i++)
        {
            Image[] heartImages = _hearts[i].GetComponentsInChildren<Image>(true);
            for (int j = 0; j < heartImages.Length; j++)
            {
                heartImages[j].enabled = enable;
            }
        }
	}
}
