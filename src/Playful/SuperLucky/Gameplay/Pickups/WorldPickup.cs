/*
 * Old world pickup, superseded by Trinket. It spins in place, applies its PickupEffect through the
 * static DoEffect when the player, a ball hit or a companion collector reaches it, then plays
 * extra effects and destroys itself. Static helpers spawn HUD flyoffs and shimmer stars. The
 * static _hackLastFlyoff field holds the flyoff made by the most recent CreateCoinFlyoff call, so
 * a caller can adjust that flyoff right afterwards. A CollectPickupOnBurrowInteraction in the
 * children can block the contact routes.
 */
using System;
using System.Collections;
using Playful;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Burrow;
using Playful.SuperLucky.Gameplay.MineCartSystem;
using Playful.SuperLucky.Gameplay.Npc.Companion;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using static Playful.SuperLucky.Records.ObjectTable;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using SuperLucky.Gameplay.Npc.Companion;
using UnityEngine;
using BallHitEvent = Playful.SuperLucky.Gameplay.Physics.BallHitEvent;

namespace Playful.SuperLucky.Gameplay.Pickups
{
    /// <summary>
    /// Event info passed to local object about the fact that it was collected.
    /// </summary>
    public class WorldPickupCollectedEvent
    {
        /// <summary>
        /// Built at the end of DoEffect and sent on the player's event bus, so listeners learn
        /// which effect was applied.
        /// </summary>
        public WorldPickupCollectedEvent(PickupEffect pickupEffect)
        {
            PickupEffect = pickupEffect;
        }

        /// <summary>
        /// The pickup effect that is being applied.
        /// </summary>
        /// <value>The pickup effect.</value>
        public PickupEffect PickupEffect { get; private set; }
    }

    /// <summary>
    /// Contains data that specifies how a special coin is pooled.
    /// </summary>
    public class WorldPickupSpecialCoinData
    {
        /// <summary>
        /// Current count of how many times we've retrieved a key coin.
        /// This is to be determined at runtime.
        /// </summary>
        public int Count;
    }

    // Pickup in the world
    [Obsolete("Use Trinket instead.")]
    [AddComponentMenu("")]
    public class WorldPickup : TriggerOnPlayerTrigger
    {
        public const int ShimmersForNewLife = 100;
        public const int AddHealthScore = 50;
        public const int AddLifeScore = 1000;
        public const int AddCoinScore = 100;
        public const float SpinSpeed = 180;

        /// <summary>
        /// Special coins (keys) are recorded as collected items named the prefix plus an index
        /// below the length; levels hold a single key.
        /// </summary>
        public const string SPECIAL_COIN_ID_PREFIX = "special_coin_";
        public const int SPECIAL_COIN_ITEMS_LENGTH = 1;
        /// <summary>
        /// The size the red coin tally text uses for its "of".
        /// </summary>
        public const int RED_COIN_TYPE = 4;

        /// <summary>
        /// Effect applied by DoPickup; _effectValue is passed along and only AddScore reads it, as
        /// a score amount.
        /// </summary>
        [SerializeField] private PickupEffect _pickupEffect;
        /// <summary>
        /// Seconds between collection and destruction, giving the extra effects time to play.
        /// </summary>
        [SerializeField] private float _destroyDelay;
        [SerializeField] private float _effectValue=1;
        /// <summary>
        /// When set, Update turns _transformToRotate, or this object when that is null, about its
        /// local Y axis.
        /// </summary>
        [SerializeField] private bool _spins = true;
        [SerializeField] private Transform _transformToRotate;
        public bool MakesPlayerHappy;

        /// <summary>
        /// Effect names played by PlayEffects on every pickup, whatever the PickupEffect.
        /// </summary>
        public string ExtraEffect1;
        public string ExtraEffect2;

        /// <summary>
        /// Read and cleared by the AddLife case, so a set value affects a single life grant.
        /// </summary>
        private static bool _addingLifeFromShimmers;
        private float localAngle;

        /// <summary>
        /// Guards DoPickup so the effect, extra effects and destroy run once even if several
        /// contact routes fire.
        /// </summary>
        private bool _triggered;
        /// <summary>
        /// Flyoff from the last CreateCoinFlyoff call, or null if that call failed.
        /// </summary>
        private static UICoinCount _hackLastFlyoff;
        private static bool _hackNoFlyoff;
        [SerializeField]
        private CollectPickupOnBurrowInteraction _burrowPickup;

        /// <summary>
        /// Advances the spin angle at SpinSpeed degrees per second and wraps it past 360. For
        /// example, 350 plus 180 × 0.1 gives 368, which wraps to 8. The rotation is set absolutely
        /// each frame rather than accumulated, so no drift builds up.
        /// </summary>
        void Update()
        {
            if (_spins)
            {
                localAngle += SpinSpeed * Time.deltaTime;
                if (localAngle > 360)
                {
                    localAngle -= 360;
                }

                var newRot = Quaternion.AngleAxis(localAngle, Vector3.up);
                if (_transformToRotate != null)
                {
                    _transformToRotate.localRotation = newRot;
                }
                else
                {
                    transform.localRotation = newRot;
                }
            }
        }

        /// <summary>
        /// Handlers go on this object's event bus. The burrow component is looked up in the
        /// children, replacing any serialized value, and may come out null.
        /// </summary>
        protected void Start()
        {
            this.RegisterEventHandler<BallHitEvent>(OnBallHit);
            this.RegisterEventHandler<Player.PlayerCollisionEvent>(OnPlayerCollision);

            _burrowPickup = GetComponentInChildren<CollectPickupOnBurrowInteraction>();
        }

        private void OnPlayerCollision(Player.PlayerCollisionEvent e)
        {
            OnPlayerEnter(e.Controller);
        }

        void PlayEffects()
        {
            EffectUtil.PlayEffect(this, ExtraEffect1, false, false);
            EffectUtil.PlayEffect(this, ExtraEffect2, false, false);
        }

        // do the player pickup action
        protected override void OnPlayerEnter(PlayerController player)
        {
            // A burrow-exclusive pickup ignores direct contact; the same check guards ball hits
            // and companion collection.
            if (_burrowPickup != null && _burrowPickup.BurrowExclusivePickup)
                return;

            DoPickup(player, false);
        }

        private void OnBallHit(BallHitEvent e)
        {
            if (_burrowPickup != null && _burrowPickup.BurrowExclusivePickup)
                return;

            // A ball hit has no player of its own, so the pickup is credited to the singleton
            // player.
            DoPickup(PlayerController.Instance, false);
        }

        /// <summary>
        /// Prefab choice order: the passed object, then the named override, then
        /// "UI/UICoinCountFlyoff". It returns null if the prefab can't be found or the pool yields
        /// nothing; otherwise it scales the pooled object uniformly and returns its UICoinCount.
        /// </summary>
        private static UICoinCount CreateBaseCoinFlyoff(Vector3 position, float scale = 1f,
            string prefabOverride = null, GameObject coinFlyoffPrefab = null)
        {
            if (coinFlyoffPrefab == null)
            {
                coinFlyoffPrefab = GameDB.GetPrefab(string.IsNullOrEmpty(prefabOverride)
                    ? "UI/UICoinCountFlyoff"
                    : prefabOverride);
                if (coinFlyoffPrefab == null)
                {
                    return null;
                }
            }

            GameObject coinMarker =
                LimitedPrefabPool.GetPooledObject(coinFlyoffPrefab, position, Quaternion.identity, true, 3);

            if (coinMarker != null)
            {
                coinMarker.transform.localScale = Vector3.one * scale;
                return coinMarker.GetComponentInChildren<UICoinCount>();
            }

            return null;
        }

        /// <summary>
        /// The text and number overloads differ only in which UICoinCount property they set. Both
        /// overwrite _hackLastFlyoff, with null on failure.
        /// </summary>
        public static void CreateCoinFlyoff(Vector3 position, string text,
            float scale = 1f, string prefabOverride = null, GameObject prefabObjectOverride = null)
        {
            var created = CreateBaseCoinFlyoff(position, scale, prefabOverride, prefabObjectOverride);
            if (created != null)
            {
                _hackLastFlyoff = created;
                created.AssignedText = text;
            }
            else
            {
                _hackLastFlyoff = null;
            }
        }

        public static void CreateCoinFlyoff(Vector3 position, int number,
            float scale = 1f, string prefabOverride = null, GameObject prefabObjectOverride = null)
        {
            var created = CreateBaseCoinFlyoff(position, scale, prefabOverride, prefabObjectOverride);
            if (created != null)
            {
                _hackLastFlyoff = created;
                created.AssignedNumber = number;
            }
            else
            {
                _hackLastFlyoff = null;
            }
        }

        private static IEnumerator RepeatCoinEffect(Transform origin, int howManyTimes, bool destroyOrigin,
            bool special, GameObject countOverride)
        {
            DoEffect(special ? PickupEffect.AddSpecialCoin : PickupEffect.AddCoin, origin, countOverride: countOverride);
            var flyoff = _hackLastFlyoff;
            var scaleIn = flyoff.GetComponent<Effects.ScaleTo>();
            yield return new WaitForSeconds(0.1f);
            for (int i = 1; i < howManyTimes; i++)
            {
                _hackNoFlyoff = true;
                DoEffect(special ? PickupEffect.AddSpecialCoin : PickupEffect.AddCoin, origin,
                    countOverride: countOverride);
                if (flyoff != null)
                {
                    if (special)
                    {
                    flyoff.AssignedNumber = 0;
                    flyoff.AssignedText = CalculateSpecialCoinTallyText();
                    }
                    else {
                        flyoff.AssignedNumber = SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.GetIntValue();
                    }
                    flyoff.UpdateText(false);
                    if (scaleIn != null)
                    {
                        float scalerFactor = 1.0f + (i * 0.1f);
                        scaleIn.DoScale(scalerFactor, scalerFactor * 1.1f);
                    }
                }

                yield return new WaitForSeconds(0.1f);
            }

            if (destroyOrigin)
            {
                Destroy(origin.gameObject);
            }
        }

        /// <summary>
        /// Spawns a collectable star and, 0.01 seconds later, sends it OnTriggerEnter with the
        /// player's body collider, as if the player had touched it. DontRequireReceiver keeps a
        /// missing handler from raising an error.
        /// </summary>
        public static void CreateShimmerFlyoff(Vector3 position)
        {
            var shimmer = PrefabManager.Instance.CreateObject(PrefabManager.PrefabType.CollectableStar, position);
            StaticCoroutine.Do(() =>
                    shimmer.SendMessage("OnTriggerEnter", PlayerController.Instance.BodyCollider, SendMessageOptions.DontRequireReceiver)
                , .01f); 
        }

        static string CalculatePlaythroughName()
        {
            return GameScenesInterface.PersistentLevelName + "_last_playthrough";
        }

        static string CalculateTallyName()
        {
            return GameScenesInterface.PersistentLevelName + "_special_count";
        }

        public static int CalculateSpecialTally()
        {
            throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }

        public static int CalculateSpecialCoinsRemaining()
        {
            var tally = CalculateSpecialTally();
            var ofTheMax = CoinTally.Instance.GetSpecialCoinsForScene(GameScenesInterface.PersistentLevelName);
            return Mathf.Max(ofTheMax - tally, 0);
        }

        public static string CalculateSpecialCoinTallyText(int ofSize = 4)
        {
            var tally = CalculateSpecialTally();
            var ofTheMax = CoinTally.Instance.GetSpecialCoinsForScene(GameScenesInterface.PersistentLevelName);
            return tally + "<size=" + ofSize.ToString() + "><sup>of</sup></size>" + ofTheMax;
        }

        /// <summary>
        /// Perform the effect associated with a pickup.
        /// </summary>
        /// <param name="effect">Effect.</param>
        /// <param name="origin">Origin.</param>
        /// <param name="effectValue"></param>
        /// <param name="countOverride"></param>
        public static void DoEffect(PickupEffect effect, Transform origin, float effectValue = 1, GameObject countOverride = null)
        {
            // May be null. The health, voice and event steps below check it, but AddScore and
            // AddEnergy run regardless.
            PlayerController player = PlayerController.Instance;
            switch (effect)
            {
                case PickupEffect.AddCoin:
                case PickupEffect.AddSpecialCoin:
                    throw new NotImplementedException("This method is no longer used, and this class is deprecated. If needed, re-implement with the new system.");
                case PickupEffect.AddEnergy:
                    EffectUtil.PlayCenteredEffect(origin, "Collect Purple Coin", false);
                    break;
                case PickupEffect.CompleteLevelObjective:
                    EffectUtil.PlayEffect(origin, "Collect Key", false, false);
                    break;

                case PickupEffect.AddHealth:
                    // Score is granted even when the player is absent or already at full health.
                    // The sound and the HUD flyoff only follow a heart that was actually added.
                    bool addedHealth = false;
                    if (player != null)
                    {
                        addedHealth = player.Health.AddHealth();
                        if (addedHealth)
                        {
                            EffectUtil.PlayCenteredEffect(origin, "Collect Health", false);
                        }
                    }

                    Score.Grant(WorldPickup.AddHealthScore, origin.position);

                    //show HUD flyoff if we gained an actual heart
                    if (addedHealth && countOverride != null)
                    {
                        // The flyoff shows the number 1 one unit above the pickup, using the
                        // caller's prefab object.
                        WorldPickup.CreateCoinFlyoff(origin.position + Vector3.up, 1, prefabObjectOverride:countOverride);
                    }
                    break;

                case PickupEffect.AddLife:
                    var addingFromShimmers = false;
                    if (_addingLifeFromShimmers)
                    {
                        _addingLifeFromShimmers = false;
                        addingFromShimmers = true;
                    }

                    // The life is added to profile stats unconditionally. The voice line, the
                    // lives-UI particle and the hover display are each skipped when their target
                    // is missing.
                    SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.Increment();
                    PlayfulAudio.PostEventAt("LifePickup", origin.position, null);

                    if(player != null)
                        EffectUtil.PlayEffect(player, "Vox_1upCollect");

                    // PlayParticle
                    Transform livesUi = UniqueTag.GetTransform("ui_lives");
                    if (livesUi != null)
                        Effect.Play("Player/Level_Up_03", null, livesUi.position);
                    if (UIPlayerHover.Instance != null)
                        UIPlayerHover.Instance.ShowNewLife(addingFromShimmers);
                    break;
                case PickupEffect.CollectVRPower:
                    DebugPlayful.LogError("TODO: Implement this if we're going to use it.");
                    break;
                case PickupEffect.FoxBerry:
                    EffectUtil.PlayEffect(player, "Vox_foxberry_pickup");
                    break;
                case PickupEffect.AddScore:
                    // The float value is rounded to whole points, so 49.6 grants 50.
                    Score.Grant(Mathf.RoundToInt(effectValue), origin.position);
                    break;
                case PickupEffect.AddCompanion:
                    break;
                case PickupEffect.MineCartBoost:
                    var cartBoost = HelperFunctions.FindComponent<MineCartBoostTrigger>(origin.gameObject);
                    break;
            }

            // inform effect was collected
            if (player)
            {
                player.Events.SendEvent(new WorldPickupCollectedEvent(effect));
            }
        }

        /// <summary>
        /// Do the pickup
        /// </summary>
        public void DoPickup(PlayerController player, bool fromBlock)
        {
            if (!_triggered)
            {
                // With no player the effect is skipped, but the pickup is still consumed, plays
                // its extras and is destroyed.
                if (player != null)
                {
                    DoEffect(_pickupEffect, transform, _effectValue);
                }

                _triggered = true;
                PlayEffects();
                Destroy(gameObject, _destroyDelay);
            }
        }

        protected override void OnCompanionEnter(PlayerController player, Collider companionCollider)
        {
            // Only companion colliders carrying a CompanionCollectorElement collect the pickup.
            // Both the companion and the player are then told that collection finished.
            if (companionCollider.gameObject.GetComponent<CompanionCollectorElement>() != null)
            {
                if (_burrowPickup != null && _burrowPickup.BurrowExclusivePickup)
                    return;

                DoPickup(player, false);
                companionCollider.SendEvent(new PlayerCompanionCollectionCompletedEvent(this));
                PlayerController.Instance.SendEvent(new PlayerCompanionCollectionCompletedEvent(this));
            }
        }
    } // class
} // namespace
