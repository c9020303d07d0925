/*
 * A collectible that is picked up by player contact, a swipe, a timed auto-collect or a bounce
 * object, and every path ends in TriggerCollect. The _triggered flag lets TriggerCollect act once
 * per instance. It reports the reward, plays effects, saves state, then destroys or detaches the
 * object and raises OnCollectCallback. Unless IgnorePermanence is set, Start registers a record
 * element that persists _triggered, and a trinket loaded as already collected destroys itself.
 * Auto-collect goes through TrinketCollectQueue, so trinkets collected together are spaced apart
 * in time.
 */
using Playful.Events;
using Playful.SuperLucky.Debug;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Records;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Gameplay.Trinkets
{
    public class Trinket : MonoBehaviour, ISerializeToObjectTable
    {
        public const RecordPermanence DefaultMaxPermanence = RecordPermanence.Level;

        /// <summary>
        /// Seconds after Start before an auto-collecting trinket is handed to the queue.
        /// </summary>
        private const float AutoCollectDuration = 1.5f;
        
        public    System.Action  OnCollectCallback;
        
        [SerializeField] private TrinketRewardData             _rewardData;
        [SerializeField, FormerlySerializedAs("_effectData")] public  EffectData                    EffectData;
        [SerializeField] private bool                          _destroyOnTrigger;
        [SerializeField] private bool                          _detachOnTrigger;
        [SerializeField, Tooltip("Whether or not to make sure we auto-collect this after a random short timer")] 
        private bool                                           _autoCollectAfterTimer;
        [SerializeField] private bool                          _effectsIgnoreRotation;
        [SerializeField] private RecordPermanence              _initialPermanence;
        [SerializeField, Tooltip("When these are bounced on by player, this is collected.")]
        private GameObject                                     _bounceAndCollect;

        private bool                                           _triggered;
        private float                                          _autoCollectTime;
        private RecordElement                                  _record;
        
        public  bool                                           IgnorePermanence;
        
        public RecordPermanence                                InitialPermanence => _initialPermanence;
        
        public TrinketType GetTrinketType()
        {
            // Without reward data, the type falls back to CustomString.
            return _rewardData != null ? _rewardData.TrinketType : TrinketType.CustomString;
        }

        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            if(IgnorePermanence) return;

            // A ref serialize writes _triggered when saving and overwrites it when loading.
            stream.Serialize(ref _triggered);

            // On load, a trinket already marked collected removes itself instead of staying in the
            // scene.
            if (!stream.IsWriting && _triggered && gameObject != null)
            {
                Destroy(gameObject);
            }
        }

        public void SetRewardData(TrinketRewardData rewardData)
        {
            _rewardData = rewardData;
        }

        public void TriggerCollect()
        {
            // Allows us to specify which things we have collected in Dev Mode. Do this regardless of whether already collected.
            DevModeController.LogTrinketCollection(this);
            
            // The Dev Mode log above runs even on repeat calls; everything below runs only on the
            // first call.
            if (_triggered) return;
            _triggered = true;

            if (_rewardData != null) TrinketRewardManager.NotifyTrinketCollected(_rewardData, gameObject.name);
            if (EffectData != null) EffectData.DoEffects(transform.position, _effectsIgnoreRotation ? Quaternion.identity : transform.rotation, true);

            if (_record != null)
            {
                // The state is saved after _triggered is set, so the stored record shows the
                // trinket as collected.
                _record.SerializeToTable();
            }

            if (_destroyOnTrigger) Destroy(gameObject);
            else if (_detachOnTrigger) transform.parent = null;

            // Unity's Destroy takes effect at the end of the frame, so listeners are still invoked
            // here even when _destroyOnTrigger is set.
            if (OnCollectCallback != null) OnCollectCallback();
        }

        void OnSwipe(Playful.SuperLucky.Interactions.SwipeInteractionEvent e)
        {
            // Swipes on an inactive or disabled trinket are neither accepted nor collected.
            if (isActiveAndEnabled)
            {
                e.Accept();
                TriggerCollect();
            }
        }

		private void Awake()
		{
            DevModeController.LogTrinketCreation(this);
        }

        // Use this for initialization
        void Start()
        {
            // An effect asset named CollectCoinSmallEffect always ignores rotation, whatever the
            // serialized flag says.
            if (EffectData != null && EffectData.name == "CollectCoinSmallEffect") {
                _effectsIgnoreRotation = true;
            }
            
            if (_autoCollectAfterTimer) _autoCollectTime = Time.time + AutoCollectDuration;
            
            if (!IgnorePermanence)
            {
                // The maximum permanence is _initialPermanence when it is above Level and Level
                // otherwise, so an initial permanence at or below Level still gets Level as its
                // maximum.
                _record = RecordRootComponent.RegisterAttachedElement(this, _initialPermanence, _initialPermanence > RecordPermanence.Level ? _initialPermanence : RecordPermanence.Level);
            }
            
            this.RegisterEventHandler<Playful.SuperLucky.Interactions.SwipeInteractionEvent>(OnSwipe, true);

            if (_bounceAndCollect != null)
            {
                // A PlatformBounce is looked for first; a FunBalloon is searched only when no
                // PlatformBounce is found.
                PlatformBounce bouncer = _bounceAndCollect.GetComponentInChildren<PlatformBounce>();
                if (bouncer != null)
                {
                    bouncer.SetBounceOnCollectObjects(this);
                }
                else
                {
                    var funBalloon = _bounceAndCollect.GetComponentInChildren<Gameplay.Interactables.FunBalloon>();
                    if (funBalloon != null)
                    {
                        funBalloon.SetBounceOnCollectObjects(this);
                    }
                }
            }
        }

        void Update()
        {
            if (_autoCollectAfterTimer && Time.time >= _autoCollectTime)
            {
                // The flag is cleared before queuing, so each trinket is queued once, and the
                // queue calls TriggerCollect later.
                _autoCollectAfterTimer = false;
                TrinketCollectQueue.Enqueue(this);
            }
        }
        
        void OnTriggerEnter(Collider hitCollider)
        {
            if (!isActiveAndEnabled) return;
            if (_triggered) return;
            // If no IEntityManager is registered, contact never collects, even from a player
            // trigger.
            var entityManager = Unity.Config.TypeRegistry.Resolve<Unity.Entities.IEntityManager>();
            if (entityManager == null) return;

            var entityType = entityManager.GetEntityType(hitCollider.gameObject);
            // Either a player trigger collider or an object typed as Player collects the trinket.
            if (TriggerOnPlayerTrigger.IsPlayerTrigger(hitCollider) || entityType == Unity.Entities.EntityType.Player)
            {
                TriggerCollect();
            }
        }
    }
}
