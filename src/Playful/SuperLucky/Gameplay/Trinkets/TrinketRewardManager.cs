/*
 * Applies the effects of collecting trinkets: coins, health, lucky letters, clovers (shamrocks),
 * points and bonus lives. All of it runs through one lazily created singleton that persists across
 * scene loads. NotifyTrinketCollected is the main entry point. It posts a stat event, adds any
 * bonus score, then dispatches by trinket type. Some handlers grant extra clovers once the level
 * coin total or the letter set is complete. Those clovers are recorded in the level stats and loop
 * back through the same dispatch. Celebrations and clover UI swooshes run as coroutines on the
 * singleton. A static flag is shared with the look-at-camera routine.
 */
using System;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Records;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using Playful.Unity.Events;
using Playful.Unity.Utility;
using DebugPlayful = Playful.Unity.Debug.DebugPlayful;

namespace Playful.SuperLucky.Gameplay.Trinkets
{
	[AddComponentMenu("")]
	public class TrinketRewardManager : MonoBehaviour
	{
		public const string LuckyLetterPrefixKey			= "lucky_letter_";
		public const string ShamrockKey 					= "shamrock";
		public const string ShamrockUI						= "shamrock_ui";

		public const string CoinCloverCollectTrigger		= "CoinsCloverCollect";
		public const string LuckyLettersCloverCollectTrigger= "LettersCloverCollect";

		public const string LevelCompletionCloverId			= "shamrock1";
		public const string HiddenCloverId					= "shamrock2";
		public const string CoinCloverId					= "shamrock3";	// 300 coins = World coin total
		public const string LuckyLetterCloverId				= "shamrock4";	// All LUCKY letter

		public const int CoinsPerHubSwoosh		= 50;
		public const int HealthOnBonusLife		= 3;

		/// <summary>
		/// Created on first use by GetInstance. HasCollectedOnPreviousRun reads it without creating
		/// it.
		/// </summary>
		private static TrinketRewardManager _instance;
		public static bool StopPlayerLookAtCameraRoutine	= false;

		public static readonly string CloverCollectSwoosh		= "CloverCollectSwooshScreen";

		public const int LifeRewardCoinCount	= 300;
		public const int CloverRewardCoinCount	= 300;

		#region Private Functions

		/// <summary>
		/// A snapshot filled only by RefreshAlreadyCollected. It shows what was collected at
		/// refresh time, not what is collected now.
		/// </summary>
		private HashSet<CollectionStatusType> _alreadyCollected = new HashSet<CollectionStatusType>();

		/// <summary>
		/// Creates the host object on first call and keeps it alive across scene loads. Every later
		/// call returns the same component.
		/// </summary>
		private static TrinketRewardManager GetInstance()
		{
			if (_instance == null) 
			{
				_instance = new GameObject("_TrinketRewardManager").AddComponent<TrinketRewardManager>();
				
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}

		public static void RefreshAlreadyCollected()
		{
			GetInstance().RefreshAlreadyCollectedInternal();
		}

		private void RefreshAlreadyCollectedInternal()
		{
			_alreadyCollected.Clear();
			// The bound is inclusive, so every enum value from 0 up to and including
			// CoinCountClover is tested.
			for (int collectionStatusTypeInt = 0; collectionStatusTypeInt <= (int)CollectionStatusType.CoinCountClover; collectionStatusTypeInt++)
			{
				CollectionStatusType collectionStatusType = (CollectionStatusType)collectionStatusTypeInt;
				if (HasCollected(collectionStatusType))
				{
					_alreadyCollected.Add(collectionStatusType);
				}
			}
		}

		/// <summary>
		/// Returns false until RefreshAlreadyCollected or another static entry point has created
		/// the instance.
		/// </summary>
		public static bool HasCollectedOnPreviousRun( CollectionStatusType type )
		{
			if (_instance == null)
			{
				return false;
			}
			return GetInstance()._alreadyCollected.Contains(type);
		}

		public static bool HasCollected( CollectionStatusType type )
		{
			if (SuperLuckyRecordManager.Instance == null) 
			{
				return false;
			}

			var levelStats = SuperLuckyRecordManager.Instance.LevelStats;
 
			if (levelStats == null)
			{
				return false;
			}

			switch( type )
			{
				case CollectionStatusType.LevelCompletion:
					return levelStats.HasCollectedItem(LevelCompletionCloverId);
				case CollectionStatusType.HiddenClover:
					return levelStats.HasCollectedItem(HiddenCloverId);
				case CollectionStatusType.CoinCountClover:
					return levelStats.HasCollectedItem(CoinCloverId);
				case CollectionStatusType.AllLettersClover:
					return levelStats.HasCollectedItem(LuckyLetterCloverId);
				case CollectionStatusType.LuckyLetterL:
				case CollectionStatusType.LuckyLetterU:
				case CollectionStatusType.LuckyLetterC:
				case CollectionStatusType.LuckyLetterK:
				case CollectionStatusType.LuckyLetterY:
					// The offset of the type from LuckyLetterL selects the letter through
					// GetTokenLetter. The lookup key is built as LuckyLetterPrefixKey plus that
					// letter.
					return levelStats.HasCollectedItem(LuckyLetterPrefixKey + GetTokenLetter( (int)type - (int)CollectionStatusType.LuckyLetterL));
				case CollectionStatusType.All:
					// Checks each enum value below CoinCountClover by calling HasCollected
					// recursively. It fails on the first value not collected.
					for( int i = 0; i < (int)CollectionStatusType.CoinCountClover; i++)
					{
						if (!HasCollected((CollectionStatusType)i))
						{
							return false;
						}
					}
					return true;
				case CollectionStatusType.Coins:
				case CollectionStatusType.HighScores:
				case CollectionStatusType.LevelsBeat:
					return false;
			}
			return false;
		}

		/// <summary>
		/// Sets the stop flag back to false, so a routine started later keeps turning the player
		/// until something sets the flag again. Here the celebration sets it once its waits are
		/// done.
		/// </summary>
		public static IEnumerator MakePlayerLookAtCameraRoutine()
		{
			StopPlayerLookAtCameraRoutine = false;
			var player = PlayerController.Instance;
			if (player == null)
			{
				yield break;
			}
			Transform camera = CameraMotor.Instance.CenterAnchor;


			var headLook = player.GetComponent<PlayerHeadLookController>();
			if (headLook != null)
			{
				headLook.ForcedLookTarget = camera;
			}

			// The direction is flattened and computed only once. The celebration locks the
			// player's position, so the facing stays valid while the loop runs.
			Vector3 dir = camera.transform.position - player.transform.position;
			dir.y = 0.0f;
			dir.Normalize();

			while (player != null && !StopPlayerLookAtCameraRoutine)
			{
				player.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
				yield return null;
			}

			if (headLook != null)
			{
				// Releases the forced head target once the loop ends, whether the stop flag was
				// set or the player was destroyed.
				headLook.ForcedLookTarget = null;
			}

		}

		/// <summary>
		/// Waits until the player is grounded and not burrowing, or is dead, before celebrating. If
		/// the player is dead or has no health left, both callbacks fire at once and no celebration
		/// plays. Control, position and input locks are keyed on this manager and are released with
		/// the same key at the end. If there is no player or no burrow motor, the routine ends
		/// without calling either callback.
		/// </summary>
		private IEnumerator CharacterCelebrationRoutine(Action celebrationBeginCallback, Action celebrationCompleteCallback)
		{
			var player = PlayerController.Instance;
			if (player == null)
			{
				yield break;
			}
			var burrowMotor = player.GetComponentInChildren<PlayerBurrowMotor>();
			if (burrowMotor == null)
			{
				yield break;
			}
			while (player != null && ((player.MoveState != PlayerMoveState.Grounded || player.IsBurrowing) && !player.IsDead))
			{
				yield return null;
			}
			
			if (player == null || player.Health == null)
			{
				yield break;
			}

			if (player.IsDead || player.Health.CurrentHealth <= 0)
			{
				celebrationBeginCallback?.Invoke();
				celebrationCompleteCallback?.Invoke();
				yield break;
			}
			

			celebrationBeginCallback?.Invoke();
			// turn player to look at camera
			StartCoroutine(MakePlayerLookAtCameraRoutine());
			
			// set player state to look at camera
			player.AddControlOverride(this);
			player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);

			// The invulnerability spans the 0.4 s pause plus the 4 s animation wait, with about a
			// second to spare.
			player.Health.MakeInvulnerable(5.4f);
			
			player.AddPositionLock(this);
			player.AddInputLock(this);
			Rigidbody rb = player.GetComponent<Rigidbody>();
			if (rb != null)
			{
				// Only horizontal velocity is cleared, so vertical motion such as gravity is left
				// alone.
				Vector3 velocity = rb.velocity;
				velocity.x = velocity.z = 0;
				rb.velocity = velocity;
				player.SetTargetXZVelocity(Vector3.zero);
			}

			// wait a bit
			float endWaitTime = Time.time + 0.4f;
			while (Time.time < endWaitTime)
			{
				if (PlayerController.Instance == null)
				{
					// bad things have happened
					yield break;
				}
				yield return null;
			}

			var visualElement = player.GetComponent<PlayerVisualController>();
			if (visualElement != null)
			{
				visualElement.SetAnimTrigger( "Emotion_Happy" );

				endWaitTime = Time.time + 4.0f;

				Effect.Play("TimelineQuestComplete", player.transform, player.transform.position);

				EffectUtil.PlayEffect(visualElement, "vox_celebrate");

				while (Time.time < endWaitTime)
				{
					if (PlayerController.Instance == null)
					{
						// bad things have happened
						yield break;
					}
					yield return null;
				}
			}

			// let player continue
			StopPlayerLookAtCameraRoutine = true;
			// The completion callback runs before the locks are released. The player stays frozen
			// until any partial fade-out has finished.
			celebrationCompleteCallback?.Invoke();

			while (GlobalFadeController.IsPartiallyFadedOut)
			{
				yield return null;
			}

			player.RemoveInputLock(this);
			player.RemoveControlOverride(this);
			player.RemovePositionLock(this);
		}

		private void DoCelebrationInternal(Action celebrationCallback, Action celebrationCompleteCallback)
		{
			StartCoroutine(CharacterCelebrationRoutine(celebrationCallback, celebrationCompleteCallback));
		}

		public static void DoCelebration( Action celebrationCallback, Action celebrationCompleteCallback)
		{
			GetInstance().DoCelebrationInternal(celebrationCallback, celebrationCompleteCallback);
		}

		private bool OnCoinCollected(int count, bool wasPurchase = false)
		{
			RecordStatManager.Stat coinStat = GameConfiguration.IsInHub
				? SuperLuckyRecordManager.Instance.ProfileStats.TotalCoins
				: SuperLuckyRecordManager.Instance.LevelStats.TotalCoins;
			
			// The index of the next 300-coin boundary, taken before the increment. From 250 coins,
			// (250+300)/300 = 1.
			int coinStatsAtStart = (coinStat.GetIntValue() + LifeRewardCoinCount) / Mathf.Max(LifeRewardCoinCount, 1);
			coinStat.Increment(count);
			
			// A life is granted when the new total reaches that boundary. From 250, adding 60
			// gives 310, and 310/300 = 1 ≥ 1 grants a life, while adding 10 gives 260/300 = 0 and
			// grants none. At most one life is granted per call, even if a large count crosses
			// several boundaries.
			bool newLifeAwarded = GameConfiguration.IsInHub && (coinStat.GetIntValue() / Mathf.Max(LifeRewardCoinCount, 1) >= coinStatsAtStart);
			// Outside the hub, reaching 300 coins in the level grants the coin clover once. The
			// collected-item check stops it being granted again.
			bool rewardCloverCoin = !GameConfiguration.IsInHub && coinStat.GetIntValue() >= CloverRewardCoinCount && !SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem(CoinCloverId);

			UiPlayerCoinDisplay.Show(coinStat.GetIntValue(), count, wasPurchase);
				
			if ( newLifeAwarded )
			{
				OnBonusLifeCollected(1);
			}
			if (rewardCloverCoin)
			{
				TryRewardCoinClover();
			}
			
			return true;
		}

		private void TryRewardCoinClover()
		{
			// Uses the record for the active level name rather than the LevelStats property, and
			// returns quietly if no record or stats exist.
			var levelInfo = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(CheckpointManager.ActiveLevelName);
			if (levelInfo == null)
			{
				return;
			}

			var stats = levelInfo.LevelStats;

			if (stats == null)
			{
				return;
			}

			if (stats.HasCollectedItem(CoinCloverId))
			{
				return;
			}

			RewardCoinClover(stats);
		}

		private void RewardCoinClover(SuperLuckyLevelStats levelStats)
		{
			var map = TypeRegistry.Resolve<IWorldMapManager>();
			if (map == null)
			{
				return;
			}
			LevelInfo info = map.GetCurrentLevelInfo();
			if (info == null)
			{
				return;
			}

			// Only levels that declare four shamrocks award the coin clover, so in other levels
			// reaching 300 coins gives nothing.
			if (info.NumberOfShamrocksInLevel != 4)
			{
				// this level does not have a coin clover!
				return;
			}

			if (levelStats != null)
			{
				levelStats.CollectItem( CoinCloverId );
			}
			
				
			// The value 3 matches the digit in CoinCloverId, and the lucky-letters clover below
			// uses 4 the same way.
			var statEvent = new CollectiblePickedUpStatEvent(
				CollectiblePickedUpStatEvent.CollectibleType.Shamrock,
				map.GetCurrentLevelId(),
				map.GetCurrentRegionId(),
				3
			);
			var statEventAsset = ScriptableObject.CreateInstance<CollectiblePickedUpStatEventAsset>();
			statEventAsset.Init( statEvent );

			var trinketData = ScriptableObject.CreateInstance<TrinketRewardData>();
			trinketData.Init(TrinketType.Shamrock, 3, null, statEventAsset, 10000);
			
			// An empty id is passed, since this reward does not come from a placed world object.
			NotifyTrinketCollectedInternal(trinketData, String.Empty);

			SharedTrigger.Send( CoinCloverCollectTrigger, gameObject, ClockworkTriggerType.Manual);
			TriggerCloverCollectSwoosh(2.8f);
		}

		private void TryRewardLuckyLettersClover()
		{
			var levelInfo = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(CheckpointManager.ActiveLevelName);
			if (levelInfo == null)
			{
				return;
			}

			var stats = levelInfo.LevelStats;

			if (stats == null)
			{
				return;
			}

			if (stats.HasCollectedItem(LuckyLetterCloverId))
			{
				return;
			}

			RewardLuckyLettersClover(stats);
		}

		private void RewardLuckyLettersClover(SuperLuckyLevelStats levelStats)
		{
			if (levelStats != null)
			{
				levelStats.CollectItem( LuckyLetterCloverId );
			}
			
			var map = TypeRegistry.Resolve<IWorldMapManager>();
				
			var statEvent = new CollectiblePickedUpStatEvent(
				CollectiblePickedUpStatEvent.CollectibleType.Shamrock,
				map.GetCurrentLevelId(),
				map.GetCurrentRegionId(),
				4
			);
			var statEventAsset = ScriptableObject.CreateInstance<CollectiblePickedUpStatEventAsset>();
			statEventAsset.Init( statEvent );

			var trinketData = ScriptableObject.CreateInstance<TrinketRewardData>();
			trinketData.Init(TrinketType.Shamrock, 4, null, statEventAsset, 10000);
			
			NotifyTrinketCollectedInternal(trinketData, String.Empty);
				
			SharedTrigger.Send( LuckyLettersCloverCollectTrigger, gameObject, ClockworkTriggerType.Manual);


			IAchievementHandler achievements = TypeRegistry.Resolve<IAchievementHandler>();
			achievements.UnlockAchievement(AchievementKeys.CollectCloverLucky.ToString());

			UiLuckyLetterPopupDisplay.ShowReward();
			TriggerCloverCollectSwoosh(7.8f);
		}

		private bool AddHealth(int howMuch)
		{
			if (PlayerController.Instance == null)
			{
				return false;
			}
			
			var player = PlayerController.Instance.GetComponent<CharacterHealth>();
			if (player == null)
			{
				return false;
			}
			
			return player.AddHealth(howMuch);
		}
		
		private bool OnHealthCollected(TrinketRewardData rewardData)
		{
			return AddHealth(rewardData.TrinketValue);
		}
		
		/// <summary>
		/// Falls back first to a point 10 units in front of the main camera, then to the world
		/// origin, so the score popup always has a position.
		/// </summary>
		private bool OnPointsCollected(TrinketRewardData rewardData)
		{
			Vector3 popupPosition;
			if( PlayerController.Instance != null )
			{
				popupPosition = PlayerController.Instance.Position + Vector3.up;
			}
			else
			{
				var cam = UnityEngine.Camera.main;
				if( cam != null )
				{
					popupPosition = cam.transform.position + cam.transform.forward * 10;
				}
				else
				{
					popupPosition = Vector3.zero;
				}
			}

			Score.Grant(rewardData.TrinketValue, popupPosition);
			return true;
		}
		
		public static void ShowShamrockSlotIn()
		{
			GameObject showing = UniqueTag.GetObject(ShamrockUI);
			if (showing == null)
			{
				return;
			}

			UiSocketSlotInPopup slotIn = showing.GetComponent<UiSocketSlotInPopup>();
			if (slotIn != null)
			{
				slotIn.Show();
			}
		}

		private bool OnShamrockCollected(TrinketRewardData rewardData)
		{
			// For example, a TrinketValue of 2 gives "shamrock2", which equals HiddenCloverId.
			string shamrockName = ShamrockKey + (rewardData.TrinketValue);
			if (!SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem(shamrockName))
			{
				SuperLuckyRecordManager.Instance.LevelStats.CollectItem(shamrockName);
				SuperLuckyRecordManager.Instance.LevelStats.SetPermanentStat(shamrockName, 1);		// mark collected, do not clear out in a fresh attempt.
				// Shamrock values start at 1, while collection slots start at 0, hence the minus
				// one.
				ShamrockCollectionManager.Instance.AddNewCollection(rewardData.TrinketValue - 1);
				TriggerCloverCollectSwoosh(3.5f, 2.95f);
			}
			// Returns true even for a repeat pickup. Only the first pickup records the shamrock
			// and plays the swoosh.
			return true;
		}

		private void TriggerCloverCollectSwoosh(float delay, float cutsceneDelay = 0)
		{
			// With the HUD hidden, no swoosh plays. The shamrock display just refreshes after the
			// delay so it shows the new count.
			if (!FlatscreenHUDCamera.IsHudVisible())
			{
				if (UiShamrockDisplay.Instance != null)
				{
					HelperFunctions.DelayAction(this, () =>
					{
						UiShamrockDisplay.Instance.ForceRefresh();
					}, delay);
				}
				return;
			}
			StartCoroutine(CloverCollectSwooshRoutine(delay, cutsceneDelay));
		}

		private IEnumerator CloverCollectSwooshRoutine(float delay, float cutsceneDelay)
		{
			// Waits one frame before reading the cutscene state, then swaps in the shorter
			// cutscene delay if a cutscene is active.
			yield return null;
			if (Sequences.CutsceneSequence.HasActiveCutscene)
			{
				delay = cutsceneDelay;
			}
			yield return new WaitForSeconds(delay);
			// The HUD is checked again after the wait, since it may have been hidden meanwhile.
			if (!FlatscreenHUDCamera.IsHudVisible())
			{
				UiShamrockDisplay.Instance.ForceRefresh();
				yield break;
			}
			if (Sequences.CutsceneSequence.HasActiveCutscene)
			{
				UiShamrockDisplay.Show(true);
			}
			else
			{
				EffectUtil.PlayEffectAt(this, CloverCollectSwoosh, PlayerController.Instance.Position );
			}
		}

		/// <summary>
		/// The same four ids as the clover constants above, in ascending order.
		/// </summary>
		public static string[] ShamrockKeys = { "shamrock1", "shamrock2", "shamrock3", "shamrock4" };

		public static string GetTokenLetter(int value)
		{
			switch(value)
			{
				case 0:	return "l";
				case 1: return "u";
				case 2: return "c";
				case 3: return "k";
				case 4: return "y";
			}
			return "what";
		}

		/// <summary>
		/// Letters 0 to 4 map to the five lucky letters. One missing letter makes this false.
		/// </summary>
		private bool IsEveryLuckCoinCollectedInLevel()
		{
			for (int i = 0; i < 5; i++)
			{
				string itemName = LuckyLetterPrefixKey + GetTokenLetter(i);
				if (!SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem(itemName))
				{
					return false;
				}
			}
			return true;
		}

		private bool OnLuckCollected(TrinketRewardData rewardData)
		{
			var tokenLetter = GetTokenLetter(rewardData.TrinketValue);
			string itemName = LuckyLetterPrefixKey + tokenLetter;

			SuperLuckyRecordManager.Instance.LevelStats.CollectItem( itemName );
			
			// Slows time briefly as feedback for the pickup.
			TimeController.SlowTime(0.25f, 0.25f, 0);

			UiLuckyLetterPopupDisplay.Show();

			// Collecting the fifth letter grants the letters clover. TryRewardLuckyLettersClover
			// ignores it if the clover was already granted.
			if (IsEveryLuckCoinCollectedInLevel())
			{
				TryRewardLuckyLettersClover();
			}

			return true;
		}
		
		/// <summary>
		/// Lives are stored on the profile, not the level, so they persist between levels. Every
		/// bonus life also restores HealthOnBonusLife health.
		/// </summary>
		private bool OnBonusLifeCollected(int count = 1)
		{
			SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.Increment(count);

			var player = PlayerController.Instance;
			if (player != null)
			{
				EffectUtil.PlayEffect(player, "Vox_1upCollect");
			}

			var livesElement = UniqueTag.GetTransform("ui_lives");
			if (livesElement != null)
			{
				Effect.Play("Player/Level_Up_03", null, livesElement.position);
			}

			if (UIPlayerHover.Instance != null)
			{
				UIPlayerHover.Instance.ShowNewLife();
			}

			AddHealth(HealthOnBonusLife);
			
			return true;
		}

		private bool OnBonusLifeCollected(TrinketRewardData rewardData)
		{
			return OnBonusLifeCollected(rewardData.TrinketValue);
		}

		private bool OnCustomCollected(TrinketRewardData rewardData)
		{
			return false;
		}
		#endregion
		
		#region Public Functions
		
		/// <summary>
		/// Returns false for null data, for unhandled types, for CustomString and for any thrown
		/// exception. Exceptions are logged and never propagate to the caller.
		/// </summary>
		private bool NotifyTrinketCollectedInternal(TrinketRewardData rewardData, string id)
		{
			if( rewardData == null )
				return false;

			try
			{
				bool success = false;
				
				// Notify Stats
				if( rewardData.StatEventOnCollect != null )
				{
					IStatTracker statTracker = TypeRegistry.Resolve<IStatTracker>();
					// Coin pickups skip the stat event even when one is set.
					if( rewardData.TrinketType != TrinketType.Coin )
					{
						statTracker.ForcePostStatEvent(rewardData.StatEventOnCollect.GetCopyOfStatEvent(), id);
					}
				}

				// Notify Stat Bonuses
				if( rewardData.BonusPoints > 0 )
				{
					// Bonus score is added before the type handler runs, whatever type the trinket
					// is.
					Score.IncrementScore(rewardData.BonusPoints);
				}
				
				switch( rewardData.TrinketType )
				{
					case TrinketType.Coin:
						success = OnCoinCollected(rewardData.TrinketValue);
						break;
					case TrinketType.Health:
						success = OnHealthCollected(rewardData);
						break;
					case TrinketType.LuckLetter:
						success = OnLuckCollected(rewardData);
						break;
					case TrinketType.Shamrock:
						success = OnShamrockCollected(rewardData);
						break;
					case TrinketType.Points:
						success = OnPointsCollected(rewardData);
						break;
					case TrinketType.BonusLife:
						success = OnBonusLifeCollected(rewardData);
						break;
					case TrinketType.CustomString:
						success = OnCustomCollected(rewardData);
						break;
				}

				return success;
			}
			catch( Exception e )
			{
				DebugPlayful.LogException( e );
			}

			return false;
		}
		
		public static bool NotifyTrinketCollected(TrinketRewardData rewardData, string id)
		{
			return GetInstance().NotifyTrinketCollectedInternal(rewardData, id);
		}

		public static void CollectPendingCoins(int count, bool wasPurchase = false)
		{		
			// Credits coins directly without a TrinketRewardData. This is the path that passes a
			// purchase flag to the coin display.
			GetInstance().OnCoinCollected(count, wasPurchase);
		}

		#endregion
		
	}
}
